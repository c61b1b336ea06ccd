/*
 * Heals and armors one of the caster's capture points, found by the search in
 * EnhanceCapturePointCard, and shows the field effect on that point. The stats subclass adds the
 * heal and armor values for each card level.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class FortifyCapturePointCard : EnhanceCapturePointCard
	{
        /// <summary>
        /// Stored before base.Initialize, so the typed stats are ready when CardStart triggers the
        /// boost.
        /// </summary>
        FortifyCapturePointCardStat fortifyCardStats;
		
		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            fortifyCardStats = cardStats as FortifyCapturePointCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
        }
        
        public override void EnhanceCapturePoint(Unit capturePointUnit)
        {
            // The heal is scaled by healMultiplier against the unit's maxHealth, and armor grows
            // by armorPercentAdd. EnhanceBaseInstead is not overridden, so a cast with no point in
            // range does nothing beyond waiting out its duration.
            capturePointUnit.unitLife.HealDamagePercent(capturePointUnit, fortifyCardStats.healMultiplier, capturePointUnit.unitStatsModifier.lifeStat.maxHealth);
            capturePointUnit.unitLife.AddArmorPercent( fortifyCardStats.armorPercentAdd );
            // The visuals open at the capture point, not at the cast position.
            if(visualization != null)
            {
                visualization.InitializeFieldEffect(cardStats, capturePointUnit.Position);
            }
        }
    }

    public class FortifyCapturePointCardStat : RadiusSpellCardStat
    {
        public int armorPercentAdd;
        public int healMultiplier;
        public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            armorPercentAdd = rule.Stats["armorPercentAdd"][cardLevel];
            healMultiplier  = rule.Stats["healMultiplier"][cardLevel];

        }
    }
}
