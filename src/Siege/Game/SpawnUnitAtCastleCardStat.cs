/*
 * Reads the required spawnCount and spawnPattern stats for the card level on top of the common
 * spawn-unit stats.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SpawnUnitAtCastleCardStat : SpawnUnitCardStat  
	{
		public int spawnCount;
		public int spawnPattern;

		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);
			spawnCount = rule.Stats ["spawnCount"] [cardLevel];
			spawnPattern = rule.Stats ["spawnPattern"] [cardLevel];
		}
	}
}
