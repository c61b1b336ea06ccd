using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Kingdom logic.
	/// 
	/// Returns appropriate kingdom logic based on Tier data
	/// </summary>
	public static class KingdomLogic
	{
		/// <summary>
		/// Tiers 9 and up wrap back by 9, and the result is capped at 8, e.g. tier 4 gives 4, tier
		/// 12 gives 3, and tier 20 gives 8.
		/// </summary>
		public static KingdomId GetKingdomForTier( int tier )
		{
			int modTier = tier;
			if ( modTier >= 9 )
				modTier = modTier - 9;
			
			modTier = Math.Min( modTier, 8 );
			return (KingdomId) modTier;
		}

		/// <summary>
		/// The higher-tier player's kingdom wins; on a tie, the first profile's kingdom is used.
		/// </summary>
		public static int GetKingdomForProfilePair( PlayerProfile profile1, PlayerProfile profile2 )
		{
			if ( profile2.Tier > profile1.Tier )
				return profile2.CurrentKingdom;
			else
				return profile1.CurrentKingdom;
		}
	}
}
