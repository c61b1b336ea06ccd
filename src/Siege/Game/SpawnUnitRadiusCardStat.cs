/*
 * Holds the same spawn-unit stats as SpawnUnitCardStat, but is built on the radius spell stats, so
 * the card also gets spellRadius and the targeting predicates. SpawnOnCapturePointCard reads its
 * unitId. Optional keys default to false and 0.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SpawnUnitRadiusCardStat : RadiusSpellCardStat
	{
		public int unitId;
		public bool spawnInTerritory;
		public long noAvoidanceForMilliseconds;

		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);
			
			unitId = rule.SpawnsUnit;
			if(rule.Stats.ContainsKey("spawnInTerritory"))
			{
				spawnInTerritory = rule.Stats["spawnInTerritory"][cardLevel] != 0;
			}
			if (rule.Stats.ContainsKey ("noAvoidanceForMilliseconds"))
			{
				noAvoidanceForMilliseconds = rule.Stats["noAvoidanceForMilliseconds"][cardLevel];
			}
			else
			{
				noAvoidanceForMilliseconds = 0;
			}
		}
	}
}
