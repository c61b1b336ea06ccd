namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This effect is used to freeze units for a certain period of time, and permanently for titans.
	/// </summary>
	public class StunEffect : TimeLimitedEffect
	{
		public GameConstants.UnitEffectId effectId = GameConstants.UnitEffectId.Stun;
		public IUnitEffectVisualizer visualizer;
		
		public StunEffect() { }
		
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}
		
		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
			// Attacks are interrupted before immobilizing so the stunned unit stops acting at
			// once.
			unit.unitAttack.InterruptAttacks(unit);
			unit.unitMovement.SetImmobilized(unit);
		}
		
		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			
			// Effects are looked up after this one is gone, so immobilization is lifted only when
			// no other stun remains.
			StunEffect existingStunEffect = unit.GetUnitEffect<StunEffect>(); // If a stun is added, the existing stun is removed.  If there is still a stun then don't cancel immobilized.
			if (existingStunEffect == null)
			{
				unit.unitMovement.CancelImmobilized(unit);
			}
		}
	}
}
