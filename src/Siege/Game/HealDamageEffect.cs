/*
 * Keeps a single heal visual on a unit. When GetVisualizerEffect finds no HealDamage effect, the
 * first heal adds one. Later heals reset that effect's remaining time to effectDuration and tick
 * its visualizer instead of adding another.
 */
namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows the healing visual on a healed unit for effectDuration milliseconds, restarting it
    /// on every heal.
    /// </summary>
    public class HealDamageEffect : IDamageEffect
    {
        public long effectDuration;

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
        {
            if (!toUnit.Alive)
            {
                return;
            }
            VisualizerEffect healVisual = toUnit.GetVisualizerEffect(GameConstants.UnitEffectId.HealDamage);
            if (healVisual == null)
            {
                healVisual = new VisualizerEffect();
                healVisual.effectId = GameConstants.UnitEffectId.HealDamage;
                healVisual.millisecondsTillEffectExpires = effectDuration;
                toUnit.AddEffect(healVisual);
            }
            else
            {
                healVisual.millisecondsTillEffectExpires = effectDuration;
                // When no visualizer is attached, only the timer is reset.
                if (healVisual.visualizer != null)
                {
                    healVisual.visualizer.TickEffect();
                }
            }
        }
    }
}
