namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Attack indices the commando's attack reports to its visualizer (AttackType Base, Projectile
    /// and Special).
    /// </summary>
    public enum CommandoAttackMode
    {
        Shotgun = 0,
        Explosive = 1,
        StealthAttack = 2
    }
}
