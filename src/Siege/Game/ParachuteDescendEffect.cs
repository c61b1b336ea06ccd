
/*
 * Holds a unit out of play while it parachutes in: Alive is false, it sits on the wisp layer,
 * stands still and cannot attack. Removal sets Alive back to true, returns the unit to the default
 * layer and reverts its attack verb.
 */
namespace Dalvodor.Siege.Game
{
	public class ParachuteDescendEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		protected IUnitAttack parachuteDescendAttack;

		public override void EffectAdded(Unit unit)
		{
			unit.Alive = false;
			unit.MoveToWispLayer();
			unit.unitAttack.InterruptAttacks(unit);
			parachuteDescendAttack = new NoAttack();
			unit.OverwriteAttackVerb(parachuteDescendAttack);
			unit.unitMovement.Stop(unit);
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Parachute, unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.Alive = true;
			unit.MoveToDefaultLayer();
			unit.StopSeeking();
			unit.unitMovement.overrideDeceleration = false;
			unit.RevertAttackVerb(parachuteDescendAttack);
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
