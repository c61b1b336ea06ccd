/*
 * Stuns a unit while the effect lasts: it stops seeking and moving, its attacks are interrupted,
 * and NoAttack and NoFacing verbs replace its own. Removal stops it again and reverts those same
 * two verb instances.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class ShotgunStunEffect : TimeLimitedEffect
	{
		protected IUnitAttack stunAttack;
		protected IUnitFacing stunFacing;

		public IUnitEffectVisualizer visualizer;


		public override void EffectAdded(Unit unit)
		{
			unit.StopSeeking();
			unit.unitMovement.Stop(unit);
			unit.unitAttack.InterruptAttacks(unit);
			stunAttack = new NoAttack();
			unit.OverwriteAttackVerb(stunAttack);
			stunFacing = new NoFacing();
			unit.OverwriteFacingVerb(stunFacing);
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Stun, unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.StopSeeking();
			unit.unitMovement.Stop(unit);
			unit.RevertAttackVerb(stunAttack);
			unit.RevertFacingVerb(stunFacing);
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
