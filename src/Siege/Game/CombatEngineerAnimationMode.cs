namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Values of the combat engineer animator's AnimMode blend parameter.
    /// </summary>
    public enum CombatEngineerAnimationMode
    {
        Attack = 0,
        Repair = 1
    }
}
