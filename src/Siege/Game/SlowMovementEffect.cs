namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This is a movement speed decreasing effect
	/// Intended for ability spell effects.  Unit must add this effect if it decides to copy spells for itself.
	/// </summary>
	public class SlowMovementEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		/// <summary>
		/// The amount of movement speed decrease (Percent: 1000 = 100%).<br/>
		/// </summary>
		public int moveSpeedMultiplierDecrease;
		
		public SlowMovementEffect() { }
		
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}
		
		public override void EffectAdded(Unit unit)
		{
			if (unit.unitStatsModifier.movementStat != null)
			{
				// Applied once when the effect is added and undone by the matching AddMutiplier on
				// removal, so the two calls must stay paired with the same value or the speed
				// modifier drifts.
				unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierDecrease);
			}
		}
		
		public override void EffectRemoved(Unit unit)
		{
			if (unit.unitStatsModifier.movementStat != null)
			{
				// Units without a movement stat got no change on add, so the same null check keeps
				// removal from touching anything.
				unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierDecrease);
			}
		}
	}
}
