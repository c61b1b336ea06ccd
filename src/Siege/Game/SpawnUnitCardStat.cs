/*
 * Holds the shared stats for unit-spawning cards. The unit id comes from the rule itself.
 * spawnInTerritory and noAvoidanceForMilliseconds are optional per-level stats that stay false and
 * 0 when the rule lacks them.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SpawnUnitCardStat : CardStat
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
