namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Card ids of the spells, as plain ints so that they can label the cases of a switch on a
    /// card id. The values are the indexes of the same cards in Names.CardNames.
    /// </summary>
    public static class CardId
    {
        public const int Landmines = 67;
        public const int BombingRun = 75;
        public const int StrafingRun = 76;
        public const int Paratroopers = 77;
        public const int BarbedWire = 78;
        public const int FireBomb = 82;
        public const int ArtilleryBarage = 83;
        public const int TankTraps = 89;
        public const int AntiTankMines = 90;
        public const int RadioTower = 96;
        public const int Charge = 101;
        public const int Fortify = 102;
        public const int RocketStrike = 105;
        public const int CarpetBombing = 106;
        public const int LastStand = 107;
        public const int DiveBomb = 110;
        public const int BunkerRockets = 113;
        public const int PropagandaRaid = 116;
    }
}
