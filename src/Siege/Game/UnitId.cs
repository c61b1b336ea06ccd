namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unit ids that the game code picks out by name. The values are the indexes of the same
    /// units in Names.UnitNames, which also index the unit prefab paths.
    /// </summary>
    public enum UnitId
    {
        KINGDOM_TOWER = 20,
        KINGDOM_CASTLE = 21,
        SNIPER = 36,
        RIFLEMAN = 49,
        BAZOOKA = 50,
        TANK = 52,
        HOWITZER = 53,
        SMUGGLER_TANK = 56,
        MORTAR_SOLDIER = 67,
        KING_TANK = 68,
        SUPERSOLDIER = 71,
        SUICIDE_BOMBER = 72,
        ANTI_TANK_INFANTRY = 73,
        OFFICER = 74,
        HOLOBUNKER = 76,
        SUPER_HEAVY_TANK = 77,
        BUNKER = 78
    }
}
