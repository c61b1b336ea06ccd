namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// What the simulation tells a unit's visual about the unit.
    /// </summary>
    public interface IUnitVisualizer
    {
        void Init(Unit unit);
        /// <summary>
        /// Binds the visualizer to an object already placed in the scene (a destructible).
        /// </summary>
        void EstablishExistingVisualizerConnection(int objectNumber);
        void HandleDamage();
        void HandleDeath();
        void HandleUnspawn();
        void HandleHealthChange();
        void HandleTeamChange(int newTeamIndex);
        void HandleForcedMovement(long duration);
        void HandleAttackSpeedChange(long multiplier);
        void PlayCelebration(bool winner);
        void SetAnimationMode(int mode);
    }
}
