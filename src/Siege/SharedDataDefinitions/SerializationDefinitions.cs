/*
 * Holds the data shapes that Json.NET turns into text through each `ToString` override. There is a
 * player profile, the battle rules, the meta rules and their nested rule records. A
 * `PlayerProfile` is either filled from a live `Player`, using `MetaRuleset.IsCardPlayable` to
 * count cards, or copied from another profile under a freshly generated id. `BattleRuleset` keeps
 * per-level stat lists, which `FillOutRuleStats` stretches to a full length and
 * `CollapseRuleStats` shrinks back to single values. `MetaRuleset` finds its cards, chests, runes
 * and achievements by linear scans, counts chest-eligible cards and writes the prestige chests'
 * bonus awards from the `SeasonRule`.
 */
using Dalvodor.Siege.Game;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;	//Math

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// A snapshot of a player that can be shown to others, built from several sources. All its
	/// properties are public get/set, so Json.NET writes every one of them in `ToString`.
	/// </summary>
	public class PlayerProfile
	{
		public PlayerProfile()
		{
		}
		
		/// <summary>
		/// Clones the shown stats of another profile but gives the copy a new identity. `ClanID`,
		/// `ClanName`, `Wins`, `Losses`, `CardsFound` and the clan visuals are not copied and keep
		/// their defaults. `ActiveDeck` is assigned by reference, so both profiles share one deck
		/// object.
		/// </summary>
		public PlayerProfile(PlayerProfile otherProfile)
		{
			PlayerProfileID = Guid.NewGuid().ToString ();
			// The hash is "#" plus the first eight hex digits of the new GUID in upper case. For
			// example, "1a2b3c4d-9e8f-..." becomes "#1A2B3C4D". It is derived from
			// `PlayerProfileID`, so it must be set after that line.
			PlayerIDHash = "#" + PlayerProfileID.Replace ("-", string.Empty).ToUpper ().Substring (0, 8);
			DisplayName = otherProfile.DisplayName;
			CurrentKingdom = otherProfile.CurrentKingdom;
			CurrentDeck = otherProfile.CurrentDeck;
			Level = otherProfile.Level;
            Tier = otherProfile.Tier;
            VictoryPoints = otherProfile.VictoryPoints;
			ActiveDeck = otherProfile.ActiveDeck;
			Donations = otherProfile.Donations;

            BestSeasonRank = otherProfile.BestSeasonRank;
            LastSeasonRank = otherProfile.LastSeasonRank;
			PrestigePoints = otherProfile.PrestigePoints;

			LastLogin = otherProfile.LastLogin;
			WeeklyWins = otherProfile.WeeklyWins;
			AlltimeBattles = otherProfile.AlltimeBattles;
			NextWeeklyStatReset = otherProfile.NextWeeklyStatReset;
			NextClanChestReset = otherProfile.NextClanChestReset;
							
			ClanJoinDate = otherProfile.ClanJoinDate;
			WeeklyDonations = otherProfile.WeeklyDonations;
			BestTier = otherProfile.BestTier;
			CountryCode = otherProfile.CountryCode;
		}
		
		/// <summary>
		/// Builds a profile from a live player. It reads the deck at index `player.CurrentDeck` in
		/// `player.Decks`, so that index must be valid. It turns each card id in that deck into a
		/// `PublicCard` holding the player's level for that card, and it asks `metaRules` which
		/// owned cards count toward `CardsFound`.
		/// </summary>
		public PlayerProfile(MetaRuleset metaRules, Player player)
		{
			
			DisplayName = player.DisplayName;
			CurrentKingdom = ( int ) player.CurrentKingdom;
			CurrentDeck = player.CurrentDeck;
			Level = player.PlayerProgress.Level;
            Tier = player.PlayerProgress.Tier;
            VictoryPoints = player.PlayerProgress.VictoryPoints;
			PlayerProfileID = player.PublicProfileID;
			PlayerIDHash = player.PlayerIDHash;
			
			ClanID = player.ClanID;
			ClanName = player.ClanName;
			
			Donations = player.Stats.TotalDonated;
			TotalRuneContribution = player.Stats.TotalRuneContribution;
            BestSeasonRank = player.PlayerProgress.BestSeasonRank;
            LastSeasonRank = player.PlayerProgress.LastSeasonRank;
			PrestigePoints = player.PlayerProgress.PrestigePoints;

			LastLogin = player.Stats.LastLogin;
			
			ActiveDeck = new PublicDeck ();
			ActiveDeck.TroopCards = new PublicCard[ 4 ];
			// Spell cards are gathered into a list, not into fixed slots. A spell the player has
			// no card for is dropped and the rest close up. For example, deck spells [5, 9, 12]
			// with card 9 missing give an array of two cards, for 5 and 12.
			List<PublicCard> sCards = new List<PublicCard> ();
			for ( int i = 0; i < player.Decks[ player.CurrentDeck ].SpellCards.Length; i++ )
			{
				int cardId = player.Decks[ player.CurrentDeck ].SpellCards[ i ];
				Card card = player.GetCardById ( cardId, false );
				if ( card == null )
					continue;
				PublicCard nc = new PublicCard ();
				nc.CardId = cardId;
				nc.Level = card.Level;
				sCards.Add ( nc );
			}
			ActiveDeck.SpellCards = sCards.ToArray ();
			// Troop slots are positional: the array always has 4 entries, and a troop whose card
			// can't be found leaves its slot null.
			for ( int i = 0; i < player.Decks[ player.CurrentDeck ].TroopCards.Length; i++ )
			{
				int cardId = player.Decks[ player.CurrentDeck ].TroopCards[ i ];
				Card card = player.GetCardById ( cardId, false );
				// A troop card the player doesn't own is skipped, leaving its slot null.
				if ( card == null )
					continue;
				PublicCard nc = new PublicCard ();
				nc.CardId = cardId;
				nc.Level = card.Level;
				ActiveDeck.TroopCards[ i ] = nc;
			}
			
			Wins = player.Stats.Wins;
			Losses = player.Stats.Losses;
			WeeklyWins = player.Stats.WeeklyWins;
			AlltimeBattles = player.Stats.AlltimeBattles;
			NextWeeklyStatReset = player.Stats.NextWeeklyStatReset;
			ClanJoinDate = player.ClanJoinDate;
			// `CountryCode` stays null when the player has no info record.
			if ( player.Info != null )
				CountryCode = player.Info.CountryCode;
			
			
			// `CardsFound` starts at 0 on the new object and counts only owned cards whose meta
			// rule is a Spell or a Troop. Owned cards with no meta rule or another type are left
			// out.
			foreach ( Card card in player.PlayerProgress.Cards )
			{
				if ( metaRules.IsCardPlayable ( card.CardId ) )
					CardsFound++;
			}
			
			HighestVictoryPoints = player.Stats.HighestVictoryPoints;
			LastClientVersion = player.Stats.LastClientVersion;
			WeeklyDonations = player.Stats.WeeklyDonated;
			BestTier = player.Stats.BestTier;
		}

		public string PlayerProfileID { get; set; }
		public string DisplayName { get; set; }
		public int CurrentKingdom { get; set; }
		public int CurrentDeck { get; set; }
		public int Level { get; set; }
        public int Tier { get; set; }
        public int VictoryPoints { get; set; }
		
		public PublicDeck ActiveDeck { get; set; }
		
		public int Wins { get; set; }
		
		public int Losses { get; set; }
		
		public int WeeklyWins { get; set; }

		public int AlltimeBattles { get; set; }
		
		public int CardsFound { get; set; }
		
		public int HighestVictoryPoints { get; set; }
		
		public string PlayerIDHash { get; set; }
		
		public string ClanID { get; set; }
		
		public string ClanName {get; set;}
		
		public int ClanIcon {get; set;}
		
		public int ClanBackground {get; set;}
		
		public int ClanBorder {get; set;}
		
		public int Donations {get; set;}
		
		public int TotalRuneContribution {get; set;}

		public int WeeklyDonations {get; set;}

		public int BestSeasonRank {get; set;}

		public int LastSeasonRank {get; set;}

		public int PrestigePoints {get; set;}

		public int BestTier {get; set;}
		
		public string LastClientVersion {get; set;}
		
		public DateTime ProfileCreationTimestamp { get; set; }
		public DateTime LastLogin {get; set;}
		public DateTime NextWeeklyStatReset { get; set; }
		public DateTime NextClanChestReset {get; set;}
		public DateTime ClanJoinDate { get; set; }

		public string CountryCode { get; set; }
		
		/// <summary>
		/// The stored name "NewPlayer" is swapped for the localized text under the key "YOU". Any
		/// other name is returned as stored.
		/// </summary>
		public String GetDisplayName()
		{
            if (DisplayName == "NewPlayer")
                return I2.Loc.ScriptLocalization.Get("YOU");

            return DisplayName;
		}
		
		/// <summary>
		/// `Level` is stored zero-based, so a stored 0 is shown as 1.
		/// </summary>
		public int DisplayLevel()
		{
			return Level + 1;
		}
		
		/// <summary>
		/// `Tier` is stored zero-based, like `Level`, so a stored tier of 2 is shown as 3.
		/// </summary>
		public int DisplayTier()
		{
			return Tier + 1;
		}

		public override string ToString ()
		{
			return JsonConvert.SerializeObject( this );
		}
	}

	/// <summary>
	/// The in-battle tuning data: per-card, per-unit and per-rune stat tables, kingdom data and the
	/// match settings. Every lookup and fill method here assumes its list is not null.
	/// </summary>
	public class BattleRuleset
	{
		public BattleRuleset()
		{
		}

		public String RulesetVersion { get; set; }
		public List<CardRule> Cards { get; set; }
		public List<UnitRule> Units { get; set; }
		public List<RuneRule> Runes { get; set; }
		public List<KingdomRule> Kingdoms { get; set; }
		public MatchRuleset MatchRuleset { get; set; }

		/// <summary>
		/// Returns the first card rule with a matching id, or null if there is none. The scan is
		/// linear over `Cards`.
		/// </summary>
		public CardRule GetCardRule( int cardId )
		{
			for ( int i = 0; i < Cards.Count; i++ )
			{
				if ( Cards[ i ].CardId == cardId )
					return Cards[ i ];
			}
			return null;
		}
		
		/// <summary>
		/// Appends a new rule with an empty stats dictionary and no check for an existing id. If a
		/// second rule is added for the same id, `GetCardRule` keeps returning the earlier one.
		/// </summary>
		public CardRule CreateCardRule( int cardId )
		{
			CardRule cr = new CardRule ();
			cr.CardId = cardId;
			cr.Stats = new Dictionary<string, List<int>> ();
			Cards.Add ( cr );
			return cr;
		}
		
		public UnitRule GetUnitRule( int unitId )
		{
			for ( int i = 0; i < Units.Count; i++ )
			{
				if ( Units[ i ].UnitId == unitId )
					return Units[ i ];
			}
			return null;
		}
		
		/// <summary>
		/// Appends a new unit rule with an empty stats dictionary. Like the card version, it does
		/// not check for duplicates.
		/// </summary>
		public UnitRule CreateUnitRule( int unitId )
		{
			UnitRule ur = new UnitRule ();
			ur.UnitId = unitId;
			ur.Stats = new Dictionary<string, List<int>> ();
			Units.Add ( ur );
			return ur;
		}
		
		public RuneRule GetRuneRule( int runeId )
		{
			for ( int i = 0; i < Runes.Count; i++ )
			{
				if ( Runes[ i ].RuneId == runeId )
					return Runes[ i ];
			}
			return null;
		}
		
		/// <summary>
		/// Appends a new rune rule with an empty stats dictionary. It does not check whether the id
		/// is already present.
		/// </summary>
		public RuneRule CreateRuneRule( int runeId )
		{
			RuneRule rr = new RuneRule ();
			rr.RuneId = runeId;
			rr.Stats = new Dictionary<string, List<int>> ();
			Runes.Add ( rr );
			return rr;
		}
		
		/// <summary>
		/// This is a get-or-create, so a lookup can add to `Kingdoms`. A kingdom not yet present
		/// gets a rule with an empty stats dictionary and an empty destructible list.
		/// `KingdomId.MAX` is turned away with null and never gets a rule.
		/// </summary>
		public KingdomRule GetKingdomRule(KingdomId kingdomId)
		{
			if ( kingdomId == KingdomId.MAX )
				return null;
			
			for (int i = 0; i < Kingdoms.Count; i++)
			{
				if ( Kingdoms[i].KingdomId == kingdomId )
					return Kingdoms[i];
			}
			KingdomRule kr = new KingdomRule ();
			kr.KingdomId = kingdomId;
			kr.Stats = new Dictionary<string, int> ();
			kr.Destructibles = new List<DestructibleRule>();
			Kingdoms.Add ( kr );
			return kr;
		}

		//This method is called when we are converting v1 to v2 rulesets, or when we intend to save v2 rules
		//It makes sure that every single card has every single rule updated to full # of levels.
		public void FillOutRuleStats()
		{
			foreach (CardRule cr in Cards)
			{
				// The target length is the longest stat list on this card, raised to at least
				// `MatchRuleset.ExpandRulesToLevel`. For example, Stats {"Damage": [100], "Speed":
				// [1, 2, 3]} with `ExpandRulesToLevel` 5 gives a target of 5.
				int maxLevels = 0;
				foreach ( List<int> l in cr.Stats.Values )
				{
					if ( l.Count > maxLevels )
						maxLevels = l.Count;
				}
				
				maxLevels = Math.Max( MatchRuleset.ExpandRulesToLevel, maxLevels );
				
				//Fill out any lists with only 1 element to the max level
				foreach ( List<int> l in cr.Stats.Values )
				{
					// Only lists with exactly one value are padded, by repeating that value. In
					// the example, "Damage" becomes five copies of 100, while "Speed" keeps its
					// three values because it is longer than one.
					if ( l.Count == 1 )
					{
						int oldValue = l[0];
						for ( int i = 1; i < maxLevels; i++ )
							l.Add ( oldValue );
					}
				}
			}
			
			foreach (UnitRule cr in Units)
			{
				int maxLevels = 0;
				foreach ( List<int> l in cr.Stats.Values )
				{
					if ( l.Count > maxLevels )
						maxLevels = l.Count;
				}

				// Units use the same lower bound as cards, `ExpandRulesToLevel`.
				maxLevels = Math.Max( MatchRuleset.ExpandRulesToLevel, maxLevels );
				
				//Fill out any lists with only 1 element to the max level
				foreach ( List<int> l in cr.Stats.Values )
				{
					if ( l.Count == 1 )
					{
						int oldValue = l[0];
						for ( int i = 1; i < maxLevels; i++ )
							l.Add ( oldValue );
					}
				}
			}
			
			foreach ( RuneRule cr in Runes )
			{
				int maxLevels = 0;
				foreach ( List<int> l in cr.Stats.Values )
				{
					if ( l.Count > maxLevels )
						maxLevels = l.Count;
				}

				// Runes are padded to at least `MatchRuleset.RuneLevels` instead of
				// `ExpandRulesToLevel`.
				maxLevels = Math.Max( MatchRuleset.RuneLevels, maxLevels );
				
				//Fill out any lists with only 1 element to the max level
				foreach ( List<int> l in cr.Stats.Values )
				{
					if ( l.Count == 1 )
					{
						int oldValue = l[0];
						for ( int i = 1; i < maxLevels; i++ )
							l.Add ( oldValue );
					}
				}
			}
		}

		//This method is called when intending to save v1 rulesets
		public void CollapseRuleStats()
		{
			foreach ( CardRule cr in Cards )
			{
				foreach ( List<int> l in cr.Stats.Values )
				{
					bool collapse = true;
					int value = l[0];
					for ( int i = 1; i < l.Count; i++ )
					{
						if ( l[i] != value )
							collapse = false;
					}
					if ( collapse )
						l.RemoveRange( 1, l.Count - 1 );
				}
			}
			
			foreach (UnitRule cr in Units)
			{
				foreach ( List<int> l in cr.Stats.Values)
				{
					bool collapse = true;
					int value = l[0];
					for ( int i = 1; i < l.Count; i++ )
					{
						if ( l[i] != value )
							collapse = false;
					}
					if ( collapse )
						l.RemoveRange( 1, l.Count - 1 );
				}
			}
			
			foreach ( RuneRule cr in Runes )
			{
				foreach ( List<int> l in cr.Stats.Values )
				{
					bool collapse = true;
					int value = l[0];
					for ( int i = 1; i < l.Count; i++ )
					{
						if ( l[i] != value )
							collapse = false;
					}
					if ( collapse )
						l.RemoveRange( 1, l.Count - 1 );
				}
			}
		}
		
		
		public override string ToString ()
		{
			return JsonConvert.SerializeObject( this );
		}
	}
	
	/// <summary>
	/// Progression, economy, store, chest, card, rune and season rules for play outside battles.
	/// Lookups are linear scans that return null or 0 when nothing matches.
	/// </summary>
	public class MetaRuleset
	{
		public MetaRuleset()
		{
		}
		
		public String RulesetVersion { get; set; }
		public List<int> ProgressionRules { get; set; }

		public List<int> OldProgressionRules { get; set; }
		public List<int> CumulativeProgressionRules { get; set; }
		public List<int> TierResetRules { get; set; }
		public List<KingdomId> KingdomAwards { get; set; }
		public List<int> TierRules { get; set; }
		public List<int>[] GoldRewardForDestructionByTier { get; set; }
		
		public int MaximumDailyGoldRewardedBattles { get; set; }
		
		public int TierLossThreshold { get; set; }
		public int TierLossLimit { get; set; }
		public int TierLossLimitMaxTier { get; set; }
		public VictoryPointRewardRuleset VictoryPointRewardRuleset { get; set; }
		
		public List<LoginDayReward> ConsecutiveLoginDayRewards { get; set; }
		
		public bool ShowChestFullWarning { get; set; }
        public bool ShowSkipTutorialButton { get; set; }

		public List<MetaCardRule> Cards { get; set; }
		public StoreRule StoreRules { get; set; }
		
		public ChestRewardRuleset ChestRewardRuleset { get; set; }
		public Dictionary<Rarity, List<int>> CardLevelCounts { get; set; }
		
		public List<CardLevelRule> CardLevelsRule { get; set; }
		public StartingDeckRules StartingHand { get; set; }
		public StartingDeckRules StartingTutorialHand { get; set; }
		public List<PlayerProfile> TrainerProfiles { get; set; }
		public List<PlayerProfile> TutorialProfiles { get; set; }
		public List<AchievementRule> AchievementRules { get; set; }
		
		public ClanRuleset clanRuleset { get; set; }
		public ReviewAskCriteriaRules askReviewRuleset { get; set; }
		
		// V2 Crafting
		public CraftingRules CraftingRules { get; set; }
		
		public bool DoSwrveOffers { get; set; }
		public bool DoChinaSwrveOffers { get; set; }
		
		//V3 Runes
		public int RuneUnlockLevel { get; set; }
		public List<MetaRuneRule> RuneRules { get; set; }	// runes available to be played as well as cooldown
		public SeasonRule SeasonRule { get; set; }	// Season data such as what runes can be unlocked. runeId, rank, cost arrays. the last one is the price of the next time you up 
		
		public int RuneCooldownMinutesPerGem { get; set; }	// How many gems will lower the time it takes to recharge a rune
		public int RuneCooldownPercentageReduced { get; set; }
		public bool ShowRunesOnLoad { get; set; }
		
		/// <summary>
		/// Returns the first meta card rule with a matching id, or null. `IsCardPlayable` and
		/// `DoesCardDropInChest` both depend on it.
		/// </summary>
		public MetaCardRule GetCardRule( int cardId )
		{
			for ( int i = 0; i < Cards.Count; i++ )
			{
				if ( Cards[ i ].CardId == cardId )
					return Cards[ i ];
			}
			return null;
		}
		
		/// <summary>
		/// Appends a new meta rule without checking whether the id is already present. The rest of
		/// its fields keep their defaults.
		/// </summary>
		public MetaCardRule CreateCardRule( int cardId )
		{
			MetaCardRule cr = new MetaCardRule ();
			cr.CardId = cardId;
			Cards.Add ( cr );
			return cr;
		}
		
		/// <summary>
		/// The short id is matched case-insensitively under the current culture. A return of 0
		/// means no match, so it cannot be told apart from a card whose id is 0.
		/// </summary>
		public int GetCardIDByShortId( String shortId )
		{
			for ( int i = 0; i < Cards.Count; i++ )
			{
				if ( string.Equals( Cards[ i ].ShortId, shortId, StringComparison.CurrentCultureIgnoreCase ) )
					return Cards[ i ].CardId;
			}
			return 0;
		}
		
		public AchievementRule GetAchievementRule(AchievementId id)
		{
			foreach (AchievementRule r in AchievementRules)
			{
				if (r.Id == id)
					return r;
			}
			
			return null;
		}
		
		/// <summary>
		/// The cost depends only on the level index into `CardLevelsRule`; `cardId` is not read.
		/// For example, with 13 level rules a `nextCardLevel` of 12 returns that rule's gold cost,
		/// and 13 returns -1.
		/// </summary>
		public int GetNextCardUpgradeCost( int cardId, int nextCardLevel)
		{
            if (nextCardLevel < CardLevelsRule.Count)
                return CardLevelsRule[ nextCardLevel ].UpgradeGoldCost;
            else
                return -1;
		}
		

		/// <summary>
		/// Searches only `ChestRewardRuleset.ChestRewardsV2` and returns null when no chest has the
		/// id.
		/// </summary>
		public ChestContentsRarityRule GetChestById(int id )
		{
			foreach ( ChestContentsRarityRule r in ChestRewardRuleset.ChestRewardsV2 )
			{
				if ( id == r.ChestId )
					return r;
			}
			
			return null;
		}
		
		/// <summary>
		/// Chest names are compared case-insensitively under the invariant culture. Returns 0 when
		/// no chest has the name.
		/// </summary>
		public int GetChestIDByName( String name )
		{
			foreach ( ChestContentsRarityRule r in ChestRewardRuleset.ChestRewardsV2 )
			{
				if ( string.Equals ( r.ChestName, name, StringComparison.InvariantCultureIgnoreCase ) )
					return r.ChestId;
			}
			
			return 0;
		}
		
		/// <summary>
		/// A card counts as playable only if it has a meta rule and that rule's type is Spell or
		/// Troop.
		/// </summary>
		public bool IsCardPlayable( int cardId )
		{
			MetaCardRule cr = GetCardRule( cardId );
			if ( cr == null )
				return false;		// seen it on the server without a meta rule!! shouldn't be possible, but possible...just say false
			
			if ( cr.CardType != CardType.Spell && cr.CardType != CardType.Troop )
				return false;
			
			return true;
		}
		
		/// <summary>
		/// This goes beyond `IsCardPlayable`: it also excludes preview cards and any card whose
		/// `ReleaseDate` is later than the time passed in. The time is compared directly against
		/// `ReleaseDate`.
		/// </summary>
		public bool DoesCardDropInChest(int cardId, DateTime currentUtcDateTime)
		{
			MetaCardRule cr = GetCardRule(cardId);
			if (cr == null)
				return false;		// seen it on the server without a meta rule!! shouldn't be possible, but possible...just say false
			
			if ( cr.CardType != CardType.Spell && cr.CardType != CardType.Troop )
				return false;
			
			if (cr.CardInPreview)
				return false;
			
			if (currentUtcDateTime < cr.ReleaseDate)
				return false;
			
			return true;
		}
		
		/*  THIS IS USED FOR DROP RATES IN CHESTS. SHOULDN'T BE USED FOR ANYTHING ELSE.
		 */
		public int CardsOfRarityAvailableByTier( int tier, Rarity rarity, Player p, bool considerLockedCards, bool limitLockedCardCount = false)
		{
			int count = 0;
			// Uses the client UTC time from the game master when one exists and the system UTC
			// clock when it does not.
			DateTime currentUtc = Dalvodor.Siege.Game.GameMaster.instance != null ? Dalvodor.Siege.Game.GameMaster.instance.ClientTimeUTC () : DateTime.UtcNow; 
			foreach ( MetaCardRule r in Cards )
			{
				bool extraTutorialLockedCard = false;
				// The ownership check runs only when a player is given. Without one, "owned" stays
				// false, so coming-soon cards are never let through.
				if ( p != null )
					extraTutorialLockedCard = p.PlayerProgress.HasCard( r.CardId );
				if ( r.Rarity == rarity && r.AvailableTier <= tier)
				{
					if ( IsCardPlayable( r.CardId ) )
					{
						if ( considerLockedCards || p.PlayerProgress.HasCard(r.CardId) )
						{
							if ( ! r.CardInPreview )
							{
								if ( ! SharedConstants.CardComingSoon( r.CardId, r, currentUtc ) || extraTutorialLockedCard )
								{
									count++;
									// Worked case with both flags set: rare cards A (unowned), B
									// (owned) and C (unowned), in that order. A is counted and
									// turns locked cards off, B still counts as owned, and C is
									// skipped, so the result is 2.
									if ( limitLockedCardCount && considerLockedCards && ! extraTutorialLockedCard )
										considerLockedCards = false;
								}
							}
						}
					}
				}
			}
			return count;
		}
		
		public MetaRuneRule GetRuneRule( int runeId )
		{
			for ( int i = 0; i < RuneRules.Count; i++ )
			{
				if ( RuneRules[ i ].RuneId == runeId )
					return RuneRules[ i ];
			}
			return null;
		}
		
		/// <summary>
		/// Appends a rune rule with only its id set and does not check for duplicates.
		/// </summary>
		public MetaRuneRule CreateRuneRule( int runeId )
		{
			MetaRuneRule mrr = new MetaRuneRule ();
			mrr.RuneId = runeId;
			RuneRules.Add ( mrr );
			return mrr;
		}
		
		/// <summary>
		/// Rewrites the bonus card awards of the chests with ids 29 down to 21, in that order,
		/// using the first three `SeasonRule.PrestigeCards`. All nine chests and all three card
		/// rules must exist. Each chest's existing award list is replaced with a new one.
		/// </summary>
		public void AutoFillPrestigeChests()
		{
			MetaCardRule card0 = GetCardRule(SeasonRule.PrestigeCards[0]);
			MetaCardRule card1 = GetCardRule(SeasonRule.PrestigeCards[1]);
			MetaCardRule card2 = GetCardRule(SeasonRule.PrestigeCards[2]);
			
			List<ChestContentsRarityRule> prestigeChests = new List<ChestContentsRarityRule>(){ GetChestById(29),   GetChestById(28), GetChestById(27),
				GetChestById(26),   GetChestById(25), GetChestById(24),
				GetChestById(23),   GetChestById(22), GetChestById(21) };
			
			// These starting values of 65 are overwritten on the first pass, when i is 0.
			int chance0 = 65, chance1 = 65, chance2 = 65;
			for (int i = 0; i < 9; i++)
			{
				// Card 0 is awarded in the first three chests, card 1 from the first chest to the
				// sixth, and card 2 in all nine. At positions 3 and 6 one card drops out and the
				// next card's chance resets to its rarity maximum.
				if (i == 0)
				{
					chance0 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card0.Rarity];
					chance1 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card1.Rarity];
					chance2 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card2.Rarity];
				}
				else if (i == 3)
				{
					chance0 = 0;
					chance1 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card1.Rarity];
					chance2 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card2.Rarity];
				}
				else if (i == 6)
				{
					chance0 = 0;
					chance1 = 0;
					chance2 = SeasonRule.PrestigeBonusCardChanceMaxByRarity[(int) card2.Rarity];
				}
				
				prestigeChests[i].BonusCardAwards = new List<BonusCardAward>();
				
				if (chance0 > 0)
				{
					prestigeChests[i].BonusCardAwards.Add(new BonusCardAward() { CardId = card0.CardId, CardQuantity = SeasonRule.PrestigeBonusCardCountsByRarity[(int) (card0.Rarity)], IntChance = chance0 });
					// Card 0's chance falls after every chest it appears in. Card 1's chance falls
					// only once card 0's chance is exactly 0, and card 2's only once card 1's is
					// exactly 0. With every maximum at 60 and every decrease at 20, the chests get
					// 60/60/60, 40/60/60, 20/60/60, then -/60/60, -/40/60, -/20/60, then -/-/60,
					// -/-/40, -/-/20.
					chance0 -= SeasonRule.PrestigeBonusCardChanceDecreaseByRarity[(int) (card0.Rarity)];
				}
				if (chance1 > 0)
				{
					prestigeChests[i].BonusCardAwards.Add(new BonusCardAward() { CardId = card1.CardId, CardQuantity = SeasonRule.PrestigeBonusCardCountsByRarity[(int) (card1.Rarity)], IntChance = chance1 });
					if (chance0 == 0)
						chance1 -= SeasonRule.PrestigeBonusCardChanceDecreaseByRarity[(int) (card1.Rarity)];
				}
				if (chance2 > 0)
				{
					prestigeChests[i].BonusCardAwards.Add(new BonusCardAward() { CardId = card2.CardId, CardQuantity = SeasonRule.PrestigeBonusCardCountsByRarity[(int) (card2.Rarity)], IntChance = chance2 });
					if (chance1 == 0)
						chance2 -= SeasonRule.PrestigeBonusCardChanceDecreaseByRarity[(int) (card2.Rarity)];
				}
			}
		}
		
		public override string ToString ()
		{
			return JsonConvert.SerializeObject( this );
		}
	}
	
	
	
	//Battle location components
	public class UnitComponents
	{
		public UnitComponents()
		{
		}
		
		public String Life { get; set; }
		public String Death { get; set; }
		public String Target { get; set; }
		public String Move { get; set; }
		public String Attack { get; set; }
		public String Damage { get; set; }
		public String Face { get; set; }
		public String Spawn { get; set; }
		public String Special { get; set; }
	}

	/// <summary>
	/// Per-unit battle data. `Stats` maps a stat name to its values indexed by level, and
	/// `BattleRuleset.FillOutRuleStats` and `CollapseRuleStats` reshape it.
	/// </summary>
	public class UnitRule
	{
		public UnitRule()
		{
		}
		
		public int UnitId { get; set; }
		public int SpawnsUnit { get; set; }			// Card id that when used spawns this unit
		public int Mana { get; set; }
		public UnitComponents Components { get; set; }
		public Dictionary<String, List<int>> Stats { get; set; }
	}
	
	/// <summary>
	/// Per-card battle data. `BattleRuleset` looks it up by `CardId`, and its `Stats` lists are
	/// padded to `MatchRuleset.ExpandRulesToLevel` or collapsed to a single value.
	/// </summary>
	public class CardRule
	{
		public CardRule()
		{
		}
		
		// Card ids under the names the card implementation dispatches on: castle troops, troops with a seek point, field units, air drops, then spells.
		public enum Card { BogdanTheImpalerById = 52, BalgruffTheBruteById = 70, ArachnarockById = 71, SkeletonArmy = 72, BalloonPopById = 73, BananaSquad = 80, PrincessTowerById = 81, SmashByAxesById = 88, RedDwarfRobotById = 97, KrankenById = 98, Slingshot = 99, PaladinsCharge = 100, ArcherTower = 104, BalloonGuard = 108, Skewer = 112, DeploySpikes = 114, ValkyriesChoice = 115,
			Mosby = 84, SecretMission = 103, ComradeDanny = 109, DragonEgg = 79, GoblinHorde = 74, BullOfTheHeavens = 86, HarryThePack = 111, SkeletonRain = 87, BanditRaid = 85,
			SkeletonMadness = 67, CenturionBarrage = 75, StrafingRun = 76, BloodFrenzy = 77, HauntById = 78, FireBomb = 82, ArtilleryBarrage = 83, BlackPlagueById = 89, BoneBlast = 90, ChargingBattleBoarById = 96, Haste = 101, FortifyCapturePoint = 102, RocketStrike = 105, CarpetBomb = 106, LastStand = 107, Bomb = 110, RocketsInABunker = 113 }
		
		public int CardId { get; set; }
		public Rarity Rarity { get; set; }			// Card rarity (Common, Rare, ...)
		public int ManaCost { get; set; }			// How much is needed to play me
		public int SpawnsUnit { get; set; }			// Card id that  is this card
		public CardType CardType { get; set; }		// Card type (spell, troop) set to zero if its an unusable troop
		
		// Spell Domain
		public CardStyle Style {get;set;}
		
		// Client rendering data
		public CardBounds Bounds { get; set; }
		
		public Dictionary<String, List<int>> Stats { get; set; }	// Each rule is a dictionary from ruleName -> list of tuned values, by index (ex. fire balls deals 1300hp, 1500hp, 1700hp on levels 0, 1, and 2)
	}
	
	/// <summary>
	/// Per-rune battle data. Its `Stats` lists are padded to `MatchRuleset.RuneLevels` instead of
	/// the card and unit level count.
	/// </summary>
	public class RuneRule
	{
		public RuneRule()
		{
		}
		
		public int RuneId { get; set; }
		public int ManaCost { get; set; }			// How much is needed to play me
		
		public Dictionary<String, List<int>> Stats { get; set; }	// Each rule is a dictionary from ruleName -> list of tuned values, by index (ex. fire balls deals 1300hp, 1500hp, 1700hp on levels 0, 1, and 2)
	}
	
	/// <summary>
	/// Pairs a stat name with a format string; `MetaCardRule.Stats` holds an array of these.
	/// </summary>
	public class StatDisplayRule {
        public StatDisplayRule() {
        }

		public String Stat {get;set;}
		public String Format {get;set;}
	}
	
	//Meta / not playface/battleface
	public class MetaCardRule
	{
		public MetaCardRule()
		{
		}
		
		public int CardId { get; set; }
		public Rarity Rarity { get; set; }			// Card rarity (Common, Rare, ...)
		
		public CardType CardType { get; set; }		// Card type (spell, troop) set to zero if its an unusable troop
 		/// <summary>
 		/// Compared with `&lt;=` against the tier argument in `CardsOfRarityAvailableByTier`, so a
 		/// card becomes available from this tier onward.
 		/// </summary>
 		public int AvailableTier { get; set; }		// Available for player level [ 60, 62, .., 100 ] etc
		
		/// <summary>
		/// `DoesCardDropInChest` rejects the card while the given UTC time is earlier than this
		/// date.
		/// </summary>
		public DateTime ReleaseDate { get; set; }
		
		/// <summary>
		/// A preview card is left out of chest drops and out of `CardsOfRarityAvailableByTier`.
		/// </summary>
		public bool CardInPreview { get; set; }		// Will I ever show in the shop and upgrade?
		
		/// <summary>
		/// Matched case-insensitively by `MetaRuleset.GetCardIDByShortId`.
		/// </summary>
		public String ShortId { get; set; }
		
		public StatDisplayRule[] Stats {get; set; }
		
		public string VideoLink { get; set; }
	}
	
	public class MetaRuneRule
	{
		public MetaRuneRule()
		{
		}
		
		public int RuneId { get; set; }
		public int CooldownMinutes { get; set; }       // How long you must wait to play again
		
		public string VideoLink { get; set; }
	}
	
	public class SeasonRuneInfo
	{
		public SeasonRuneInfo()
		{
		}
		
		public int RuneId { get; set; }
		public RuneRank Rank { get; set; }
		public int[] Cost { get; set; }
	}
	
	public class RuneRankUnlockRequirement
	{
		public RuneRankUnlockRequirement()
		{
		}
		
		public RuneRank Rank { get; set; }
		public String Method { get; set; }
		public int Value { get; set; }
	}
	
	public class SeasonRule
	{
		public SeasonRule()
		{
		}
		
		public int SeasonId { get; set; }
		public List<int> StartingRunePointsByTier { get; set; }
		public List<RuneRankUnlockRequirement> RuneRankUnlocks { get; set; } //[RuneRankUp methods and costs. eg, 2 = gold>?; 3 = battlesWonInARow? ]
		public SeasonRuneInfo[] RuneInfo { get; set; }
		public List<Award> RuneRankCompleteAwards { get; set; } //a list of prizes awarded when you rank up your final rune.
		
		/// <summary>
		/// `AutoFillPrestigeChests` reads only the first three entries, so this list needs at least
		/// three.
		/// </summary>
		public List<int> PrestigeCards { get; set; }
		/// <summary>
		/// This list and the two after it are indexed by `(int)Rarity` of the prestige card, so
		/// each needs an entry for every rarity those cards use.
		/// </summary>
		public List<int> PrestigeBonusCardCountsByRarity { get; set; }
		public List<int> PrestigeBonusCardChanceMaxByRarity {get; set; }
		public List<int> PrestigeBonusCardChanceDecreaseByRarity { get; set; }
		
		public DateTime ActiveSeasonEndDate { get; set; }
		public DateTime PreviousSeasonEndDate { get; set; }
	}
	
	
	public class KingdomRule
	{
		public KingdomRule()
		{
		}
		
		/// <summary>
		/// `BattleRuleset.GetKingdomRule` finds a rule by this id or creates one with it.
		/// </summary>
		public KingdomId KingdomId { get; set; }
		public Dictionary<String, int> Stats { get; set; }
		public List<DestructibleRule> Destructibles {get; set;}
	}
	
	public class DestructibleRule
	{
		public DestructibleRule()
		{
		}
		
		public int objectId { get; set; }
		public int positionX { get; set; }
		public int positionY { get; set; }
		public int radius { get; set; }
		public int maxHealth { get; set; }
		public bool blockUnits { get; set; }
		public bool blockUnitsAfterDeath {get; set; }
		public bool isCapturePoint { get; set; }
	}
	
	public class StartingDeckRules
	{
		public StartingDeckRules()
		{
		}
		
		public List<int> SpellCards { get; set; }
		public List<int> TroopCards { get; set; }
		public List<int> Cards { get; set; }

		/// <summary>
		/// Replaces whatever lists were there with eight spell entries and four troop entries, all
		/// 0, and an empty card list.
		/// </summary>
		public void SetStartingHand()
		{
			SpellCards = new List<int>() { 0,0,0,0,0,0,0,0 };
			TroopCards = new List<int>() { 0,0,0,0 };
			Cards = new List<int>();
		}
	}
	
	public class LoginDayReward
	{
		public LoginDayReward()
		{
		}
		
		public int GoldAward { get; set; }
		public int GemAward { get; set; }
		public int DustAward { get; set; }
		public int RuneAward { get; set; }
		public int CardAward { get; set; }
		public int CardQuantity { get; set; }
		public int ChestAward { get; set; }
	}
	
	
	public class MatchRuleset
	{
		/// <summary>
		/// The two arrays are given fixed sizes here, so a fresh ruleset has non-null arrays of
		/// three and two zeros before anything else assigns them.
		/// </summary>
		public MatchRuleset()
		{
			FieldSpawnMaximumZByTowerCount = new int[ 3 ];
			TowerDestroyedManaBoost = new int[ 2 ];
		}
		
		public int MilliManaPerSecond { get; set; }
		public int StartingMillimana { get; set; }
		public int ManaTowerMillimanaPerSecond { get; set; }
		public int ArmorDecayPerSecond { get; set; }
		public int MinArmorDecayPerSecond { get; set; }
		public int StartGameEndTime { get; set; }
		public int EndGameStartTime { get; set; }
		public int ClientRenderBehindTarget { get; set; }
		public int ClientRenderBehindSlack { get; set; }
		public int ClientCommandFutureTarget { get; set; }
		public int TimeLimit { get; set; }
		public int OvertimeTimeLimit { get; set; }
		public int GameSpeedMultiplier { get; set; }
		public int AttackAnimSpeedMultiplier { get; set; }
		public int MaxEndGameSpeed { get; set; }
		
		public int FieldSpawnMaximumX { get; set; }
		

		public int PlayZoneChangeDelay { get; set; }
		public int PlayZoneIncreasePerSecond { get; set; }
		public int PlayZoneDecreasePerSecond { get; set; }
		
		public int[] FieldSpawnMaximumZByTowerCount { get; set; }
		public int[] TowerDestroyedManaBoost { get; set; }
		
		public int TowerUnit { get; set; }
		public int CastleUnit { get; set; }
		public int DestructibleObject { get; set; }
		public int CardOfTheDayMinPlayerDisplayLevel { get; set; }
		public int CardOfTheDayLevelBoost { get; set; }
		/// <summary>
		/// `BattleRuleset.FillOutRuleStats` uses this as the minimum list length for card and unit
		/// stats.
		/// </summary>
		public int ExpandRulesToLevel { get; set; }
		/// <summary>
		/// The minimum list length `FillOutRuleStats` applies to rune stats.
		/// </summary>
		public int RuneLevels { get; set; }
		
		public int StartRunePlayableTime { get; set; }
		public int EndRunePlayableTime { get; set; }
		public int MaxBotTitans { get; set; }
	}
	
	
	public class CraftingRarityRule {
        public CraftingRarityRule() {
        }
        public int MinDustFromSalvage { get; set; }
		public int MaxDustFromSalvage { get; set; }
		public int DustToCraft { get; set; }
		public int GoldToCraft { get; set; }
	}
	
	public class CraftingRules {
        public CraftingRules() {
        }
        public CraftingRarityRule[] craftingRarityRules { get; set; }
		public int UnlockLevel { get; set; }
		public bool CraftingEnabled { get; set; }
	}
}
