using System;

namespace Dalvodor.Siege.SharedDataDefinitions
// all shared data between client and server go into this assembly
{
	public static class SharedConstants
	{
		//------------ CLAN SEARCH CONSTANTS------------
		// the maximum number of players in a clan
		public const int MaxClanSize = 50;
        // minimum level a player needs to be to join clan or search for clans
		public const int MinClanPlayerLevel = 2;
        // the maximum characters in the clan name
		public const int ClanNameCharacterLimit = 20;
        // the maximum characters in the clan description
		public const int ClanDescriptionCharacterLimit = 100;
        // for handling database updates
		public const int CurrentClanVersion = 1;

		// the maximum card level
		public const int MaxCardLevel = 20;

		// the maximum player level
		public const int MaxPlayerLevel = 20;

		// the maximum game tier
		public const int MaxGameTier = 18;

		// the maximum game tier to have an effect on card stats
		public const int MaxEffectiveGameTier = 9;

		// the maximum battlefield value
		public const int MaxAvailableBattlefield = 8;

		public const string JsonContentType = "application/json";

        //referenced somewhere else
        public const int TroopHandSize = 4;

        /// <summary>
        /// Spell deck size, alongside the troop hand size of 4.
        /// </summary>
        public const int SpellDeckSize = 8;


        /// <summary>
        /// ping time expected from the client
        /// if server does not receive a ping after (ping time * 2), connection is terminated
        /// </summary>
		public const float pingTime = 30.0f; //seconds

        /// <summary>
        /// Minimum load time in seconds.
        /// </summary>
        public const int minimumLoadTime = 5; //seconds

        //prefab indexes

        //used in story mode/tutorial
        public const int TutorialOneChest = 9;
        public const int TutorialTwoChest = 10;

        //used in challenge mode
		public const int ChallengeDraftPrefabIndex = 30;


        /// <summary>
        /// Upper bounds for card and unit numbers.
        /// </summary>
        public const int MaxCardNumber = 70;
        public const int MaxUnitNumber = 49;

        /// <summary>
        /// platform identifiers
        /// </summary>
        public const string FacebookPlatform = "FB";
		public const string GameCenterPlatform = "GC";
		public const string GooglePlayPlatform = "GP";

        /// <summary>
		/// Returns a Rarity based on the Rarity Priority integer provided.
		/// </summary>
        public static Rarity ToRarity(this RarityPriority rarityPriority)
		{
			// The mapping runs both ways; a member added to RarityPriority or Rarity without a
			// case here makes the conversion throw ArgumentOutOfRangeException.
			switch (rarityPriority)
			{
				case RarityPriority.Common:
					return Rarity.Common;
				case RarityPriority.Uncommon:
					return Rarity.Uncommon;
				case RarityPriority.Titan:
					return Rarity.Titan;
				case RarityPriority.Rare:
					return Rarity.Rare;
				case RarityPriority.Heroic:
					return Rarity.Heroic;
			}

			throw new ArgumentOutOfRangeException("rarityPriority");
		}

		public static RarityPriority ToRarityPriority(this Rarity rarityPriority)
		{
			switch (rarityPriority)
			{
				case Rarity.Common:
					return RarityPriority.Common;
				case Rarity.Uncommon:
					return RarityPriority.Uncommon;
				case Rarity.Titan:
					return RarityPriority.Titan;
				case Rarity.Rare:
					return RarityPriority.Rare;
				case Rarity.Heroic:
					return RarityPriority.Heroic;
			}

			throw new ArgumentOutOfRangeException("rarityPriority");
		}

		/// <summary>
		/// Only the rule's release date is checked; cardId is not used. Compares against a UTC
		/// time, so ReleaseDate is expected in UTC as well.
		/// </summary>
		public static bool CardComingSoon(int cardId, MetaCardRule rule, DateTime currentUtcDateTime)
		{
			return currentUtcDateTime < rule.ReleaseDate;
		}

		/// <summary>
		/// These integer values provide the score thresholds necessary for a Clan to show in the Clan Search.
		/// </summary>
		public static readonly int[] clanScoreSearchThresholds = { 
			0, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500,
			5000, 5500, 6000, 6500, 7000, 7500, 8000, 8500, 9000, 9500, 
			10000, 10500, 11000, 11500, 12000, 12500, 13000, 13500, 14000, 14500, 
			15000, 15500, 16000, 16500, 17000, 17500, 18000, 18500, 19000, 19500, 
			20000, int.MaxValue
		};
	}

    /// <summary>
    /// Each thread gets its own System.Random, seeded from a shared instance, since System.Random
    /// is not thread-safe.
    /// </summary>
    public class ThreadSafeRandom
    {
        private static Random _global = new Random();
        [ThreadStatic] private static Random _local;

        public ThreadSafeRandom()
        {

        }

        public static Random GetRandom()
        {
            Random inst = _local;
            if (inst == null)
            {
                int seed;
                lock (_global)
                {
                    seed = _global.Next();
                }
                _local = inst = new Random(seed);
            }
            return inst;
        }


    }
}
