using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ProjectileFactory
    {
        private GameSimulationContext gameSimulationContext;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;
        }

        /// <summary>
        /// Launches a shot from startPosition at targetUnit. An untracked shot aims at a point up
        /// to offsetRadius from where the target stands now.
        /// </summary>
        public void SpawnProjectile(int damageIndex, Unit sourceUnit, Unit targetUnit, long velocity, Vector2Fixed startPosition, bool trackTargetUnit = true, long offsetRadius = 0)
        {
            Projectile projectile = new Projectile();
            projectile.Initialize(gameSimulationContext, damageIndex, sourceUnit, targetUnit, velocity, startPosition, trackTargetUnit, offsetRadius);
        }
    }
}
