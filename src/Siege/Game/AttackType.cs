namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The attack index passed to the attack visualizer by units with several kinds of attack.
    /// </summary>
    public enum AttackType
    {
        Base,
        Projectile,
        Special
    }
}
