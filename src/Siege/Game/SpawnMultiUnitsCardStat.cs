/*
 * Reads the per-level stats for cards that spawn several units. Required keys are read directly;
 * the optional effectDisplayDuration and spawnRandomRotation keep 0 and false when the rule lacks
 * them.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class SpawnMultiUnitsCardStat : SpawnUnitCardStat   
	{
		public int spellId = 0;
		public long spawnInMilliseconds;
		public int unitsPerSpawn;
		public int spellRadius;
		public int spawnPattern;
		public int spawnPositionOffset;
		public int spawnedUnitLevel;
		public int effectDisplayDuration;
		public bool spawnRandomRotation = false;
		/// <summary>
		/// Stays empty here; SpawnMultiUnitsCard.Initialize fills it from the unit factory before
		/// any spawning.
		/// </summary>
		public UnitStats spawnedUnitStats;

		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);
			
			spellId = rule.CardId;
			spawnInMilliseconds = rule.Stats ["spawnInMilliseconds"] [cardLevel];
			unitsPerSpawn = rule.Stats ["unitsPerSpawn"] [cardLevel];
			spellRadius = rule.Stats ["spellRadius"] [cardLevel];
			spawnPattern = rule.Stats ["spawnPattern"] [cardLevel];
			spawnPositionOffset = rule.Stats ["spawnPositionOffset"] [cardLevel];
			// Stored one lower than the rule value, so 3 becomes 2.
			spawnedUnitLevel = rule.Stats["spawnedUnitLevel"][cardLevel] - 1;
			if (rule.Stats.ContainsKey ("effectDisplayDuration"))
			{
				effectDisplayDuration = rule.Stats["effectDisplayDuration"] [cardLevel];
			}
			if(rule.Stats.ContainsKey ("spawnRandomRotation"))
			{
				spawnRandomRotation = rule.Stats["spawnRandomRotation"][cardLevel] != 0;
			}
		}
	}
}
