namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Attack indices the combat engineer's attack reports to its visualizer: the tool swing
    /// (AttackType.Base) and the rifle shot (AttackType.Projectile).
    /// </summary>
    public enum CombatEngineerAttackMode
    {
        PrimaryAttack = 0,
        RepairAttack = 1
    }
}
