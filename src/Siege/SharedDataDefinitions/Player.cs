/*
 * Holds one player's saved account state (progress, decks, chests, runes, season stats, clan link)
 * and the rules that change it. Methods take ruleset objects as arguments, change PlayerProgress,
 * Season, Stats and the chest timer fields in place, and report the outcome as a bool or as a
 * payload object with a Succeeded flag and the amounts spent. Most methods assume PlayerProgress,
 * Season, Stats and Decks are already set, because the constructor only creates the store, inbox,
 * deal, offer and challenge objects. The rune methods all search Season.Runes, where a rune with
 * no entry counts as locked at level -1. Chest timers read DateTime.UtcNow directly, while the
 * rune cooldown methods take the current time as an argument.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Facebook.Unity;
    using Newtonsoft.Json;

    public class Player
    {
        /// <summary>
        /// Properties start out null, so every check here passes on a fresh object and it begins
        /// with empty sub-objects. PlayerProgress, Season, Stats, Decks and the other collections
        /// stay null until they are assigned.
        /// </summary>
        public Player()
        {
            if (StoreContents == null) StoreContents = new StoreContents();
            if (Inbox == null) Inbox = new PlayerInbox();
            if (StoreDealState == null) StoreDealState = new PlayerStoreDealState();
            if (OfferState == null) OfferState = new OfferState();
            if (ChallengeState == null) ChallengeState = new ChallengeState();
            // The history is given its own empty dictionary and list so that code adding entries
            // or counts never meets a null collection.
            if (ChallengeHistory == null) ChallengeHistory = new ChallengeHistory
            {
                ChallengeEntryCount = new Dictionary<string, int>(),
                ClaimedChallengeRewards = new List<string>()
            };
        }
        
        public string id { get; set; }
        public string PublicProfileID { get; set; }

        // Identifies this player's clan, or null if the player is not in a clan.
        public string ClanID { get; set; }

        // Contains the name of the player's clan. This field isn't saved in the
        // database; it is filled out separately when a Player object is serialized.
        public string ClanName { get; set; }

        // A list of device identity hashes that this player is registered as associated with.
        public List<string> AssociatedDeviceHashes { get; set; }
        public Dictionary<string, DeviceAssociation> AssociatedDevices { get; set; }

        public string DisplayName { get; set; }
        public PlayerProgress PlayerProgress { get; set; }
        public PlayerStats Stats { get; set; }
        public PlayerInformation Info { get; set; }
        public PlayerStoreDealState StoreDealState { get; set; }
        public PlayerStoreHistory StoreHistory { get; set; }

        public OfferState OfferState { get; set; }
        public PlayerIdentities Identities { get; set; }

        public KingdomId CurrentKingdom { get; set; }
        public int CurrentDeck { get; set; }
        public List<Deck> Decks { get; set; }

        public StoreContents StoreContents { get; set; }
        public StoreContents PreviousStoreContents { get; set; }

        public string iOSPushToken { get; set; }
        public string GcmRegistrationID { get; set; }

        /// <summary>
        /// DateTime.MinValue means the free chest timer has never started; ProcessFreeChests starts
        /// it on its first call. FreeChestCount is kept at no more than 2 by CheckFreeChests and
        /// ProcessFreeChests.
        /// </summary>
        public DateTime NextFreeChest { get; set; }
        public int FreeChestCount { get; set; }

        /// <summary>
        /// Works with ChampionChestCount in UpgradeChampionChest, which banks a chest and moves
        /// this time forward by one interval, keeping any time already past it.
        /// </summary>
        public DateTime NextChampionChest { get; set; }
        public int ChampionChestCount { get; set; }
        /// <summary>
        /// Added to the chest id of "Champion1" in CurrentChampionChestRarity. UpgradeChampionChest
        /// raises it only while it is below the number of entries in ChampionUpgradePointsRequired.
        /// </summary>
        public int ChampionChestRarityBump { get; set; }
        public int ChampionChestPoints { get; set; }

        public Tutorial currentActiveTutorial { get; set; }
        public int completedTutorialActions { get; set; } // keeps track of how many actions have been completed for the current action

        public DateTime banStartDate { get; set; }
        public int banDays { get; set; }

        // Used for donation (to prevent players from exploiting the donation mechanism
        // by playing logged-in on a device and a simulator.
        public string PlayerIDHash { get; set; }

        public string dwtfi { get; set; } // device footprint state ID

        public PlayerInbox Inbox { get; set; }
        public DateTime NextDonationRequestTime { get; set; }
        public DateTime LastActionQueueCheckTime { get; set; }
        public DateTime LastClanChestOpenPeriod { get; set; }
        public DateTime ClanJoinDate { get; set; }

        public ChallengeState ChallengeState { get; set; }
        public ChallengeHistory ChallengeHistory { get; set; }
        public List<ChestReward> PendingDraftRewards { get; set; }

        public SeasonStats Season { get; set; }

        /// <summary>
        /// newName must not be null, because Trim runs before any check. Trimming happens first, so
        /// "  Bob  " is checked and stored as "Bob".
        /// </summary>
        public bool SetPlayerName(string newName, out string errorText)
        {
            errorText = string.Empty;
            var cleanName = newName.Trim();

            if (!IsNameValid(cleanName))
            {
                // The same key is returned for every rejection from IsNameValid, including the
                // reserved names.
                errorText = "NameLengthIssue";
                return false;
            }

            DisplayName = cleanName;

            return true;
        }

        /// <summary>
        /// Accepts lengths 3 to 16 inclusive. The reserved names are compared exactly and
        /// case-sensitively, so "you" passes while "You" fails.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 16 || name == "NewPlayer" || name == "You")
            {
                return false;
            }

            return true;
		}

        /// <summary>
        /// Decks must be set. Returns false for an index outside the list and for the deck already
        /// in use, so a true result always means CurrentDeck changed.
        /// </summary>
        public bool SwitchDeck(int newDeckIndex)
        {
            if (newDeckIndex < 0 || newDeckIndex > Decks.Count - 1)
                return false;

            if (newDeckIndex == CurrentDeck)
                return false;

            CurrentDeck = newDeckIndex;
            return true;
        }

        /// returns true if the player has enough cards to copy from another player's deck
        public bool CanCopyDeck(MetaRuleset metaRules, List<int> troopChoices, List<int> spellChoices)
        {
            // -- safety checks
            if (troopChoices.Count != 4 || spellChoices.Count != 8)
                return false;

            // The sorted copies put duplicate ids next to each other, so each loop can find
            // repeats by comparing neighbours, and the caller's lists stay unchanged. Example:
            // troops [5,3,5,7] sort to [3,5,5,7]; at t=2 the previous id is also 5, so the method
            // returns false.
            List<int> sortedTroopChoices = troopChoices.OrderBy(x => x).ToList();
            List<int> sortedSpellChoices = spellChoices.OrderBy(x => x).ToList();

            // Each troop must be playable under the meta rules, owned by the player, and unique.
            // Any one failure rejects the whole deck.
            for (int t = 0; t < sortedTroopChoices.Count; t++)
            {
                if (!metaRules.IsCardPlayable(sortedTroopChoices[t]))
                    return false;

                if (!HasCard(sortedTroopChoices[t]))
                    return false;

                if (t > 0 && sortedTroopChoices[t - 1] == sortedTroopChoices[t])
                    return false;
            }

            // Spells get the same three checks as troops. The count check above requires exactly 4
            // troops and 8 spells.
            for (int s = 0; s < sortedSpellChoices.Count; s++)
            {
                if (!metaRules.IsCardPlayable(sortedSpellChoices[s]))
                    return false;

                if (!HasCard(sortedSpellChoices[s]))
                    return false;

                if (s > 0 && sortedSpellChoices[s - 1] == sortedSpellChoices[s])
                    return false;
            }

            return true;
        }

        /// copies a deck from the spell and troopa choices provided returns false if copying failed (because player didn't have the cards)
        public bool CopyDeck(MetaRuleset metaRules, int copyDeckIndex, List<int> troopChoices, List<int> spellChoices)
        {
            // The slot index is checked before the card checks, so an out-of-range slot fails
            // without any card lookups.
            if (copyDeckIndex < 0 || copyDeckIndex > Decks.Count - 1)
                return false;

            if (!CanCopyDeck(metaRules, troopChoices, spellChoices))
                return false;

            // The deck gets fresh arrays in the caller's original order, not the sorted order.
            // Later edits to the choice lists therefore do not reach the deck.
            Decks[copyDeckIndex].SpellCards = spellChoices.ToArray();
            Decks[copyDeckIndex].TroopCards = troopChoices.ToArray();

            return true;
        }

        /// <summary>
        /// Every unlock rule whose Rank matches must pass. A rank with no rules is unlocked (apart
        /// from the Grey clan check at the end), and a Method string not listed below blocks
        /// nothing.
        /// </summary>
        public bool IsRuneRankUnlocked(MetaRuleset metaRules, RuneRank runeRank)
        {
            for (int i = 0; i < metaRules.SeasonRule.RuneRankUnlocks.Count; i++)
            {
                if (metaRules.SeasonRule.RuneRankUnlocks[i].Rank == runeRank)
                {
                    switch (metaRules.SeasonRule.RuneRankUnlocks[i].Method)
                    {
                        case "Tier":
                            // HighestTier is zero-based, so one is added before it is compared
                            // with Value. Example: Value 5 with HighestTier 3 gives 4 < 5, so the
                            // rank stays locked.
                            if (PlayerProgress.HighestTier + 1 < metaRules.SeasonRule.RuneRankUnlocks[i].Value) return false;
                            break;
                        case "SpendRP":
                            if (Season.RunePointsSpent < metaRules.SeasonRule.RuneRankUnlocks[i].Value) return false;
                            break;
                        case "DonateCard":
                            if (Season.CardsDonated < metaRules.SeasonRule.RuneRankUnlocks[i].Value) return false;
                            break;
                        case "UnlockRank":
                            // Here Value is read as a RuneRank, and every rune of that rank must
                            // be unlocked, meaning its level is at least 0.
                            RuneRank submitRank = (RuneRank)metaRules.SeasonRule.RuneRankUnlocks[i].Value;
                            foreach (SeasonRuneInfo seasonRuneInfo in metaRules.SeasonRule.RuneInfo)
                            {
                                if (seasonRuneInfo.Rank != submitRank) continue;
                                if (!IsRuneUnlocked(seasonRuneInfo.RuneId))
                                    return false;
                            }
                            break;
                        case "UpgradePreviousRankToLevel":
                            // The previous rank is the enum value minus one. Each of its runes
                            // must be unlocked and at level Value - 1 or higher, which is display
                            // level Value. Example: Value 3 needs level 2 or more.
                            RuneRank prevRank = (RuneRank)((int)runeRank - 1);
                            foreach (SeasonRuneInfo seasonRuneInfo in metaRules.SeasonRule.RuneInfo)
                            {
                                if (seasonRuneInfo.Rank != prevRank) continue;
                                if (!IsRuneUnlocked(seasonRuneInfo.RuneId))
                                    return false;
                                var level = GetRuneLevel(seasonRuneInfo.RuneId);
                                if (level < metaRules.SeasonRule.RuneRankUnlocks[i].Value - 1)
                                    return false;
                            }
                            break;
                    }
                }
            }

            // Grey also needs the player to be in a clan. This is checked only after every unlock
            // rule has passed.
            if (runeRank == RuneRank.Grey && string.IsNullOrEmpty(ClanID)) return false;

            return true;
        }

        /// <summary>
        /// Builds three decks, and each gets its own copy of the starting arrays. Editing one deck
        /// therefore cannot change the others or the ruleset's starting hand.
        /// </summary>
        private static List<Deck> StartingDeck(MetaRuleset rules)
        {
            var ret = new List<Deck>();
            for (var i = 0; i < 3; i++) // always give players 3 starting decks
            {
                var deck = new Deck
                {
					SpellCards = rules.StartingHand.SpellCards.ToArray(),
                    TroopCards = rules.StartingHand.TroopCards.ToArray(),
				};
                ret.Add(deck);
            }
            return ret;
		}

		/// <summary>
		/// Makes one Card per id in the starting hand, at level 0 and quantity 0. An id listed
		/// twice would give two entries.
		/// </summary>
		private static List<Card> StartingCards(MetaRuleset rules)
		{
			var ret = new List<Card>();
			for (var i = 0; i < rules.StartingHand.Cards.Count; i++)
			{
				var card = new Card
				{
					CardId = rules.StartingHand.Cards[i],
                    Level = 0,
                    Quantity = 0
				};
				ret.Add(card);
			}
			return ret;
		}

		/// <summary>
		/// Level is stored zero-based. The display value runs one higher, and AddExperience stops
		/// at display level 20.
		/// </summary>
		public int DisplayLevel()
        {
            return PlayerProgress.Level + 1;
        }

		public int CappedDisplayTier()
		{
            // Tiers above 8 all show as 9. Example: Tier 10 gives min(10, 8) + 1 = 9.
            return Math.Min(PlayerProgress.Tier, 8) + 1;
		}

		public int DisplayTier()
        {
			return PlayerProgress.Tier + 1;
        }

        public void SetKingdom(KingdomId kingdomID)
        {
            CurrentKingdom = kingdomID;
        }

        /// <summary>
        /// Only reads state. True when fewer than two chests are banked and the timer is either
        /// unset or has run out.
        /// </summary>
        public bool CheckFreeChests(MetaRuleset ruleset)
        {
            if (FreeChestCount == 2)
                return false;

            if (NextFreeChest == DateTime.MinValue)
                return true;

            return DateTime.UtcNow > NextFreeChest;
        }

        /// <summary>
        /// The first call only starts the timer and returns true without banking a chest. After
        /// that, a chest is banked once the timer has run out, up to a bank of 2.
        /// </summary>
        public bool ProcessFreeChests(MetaRuleset ruleset)
        {
            if (NextFreeChest == DateTime.MinValue)
            {
                NextFreeChest = DateTime.UtcNow + TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes);
                return true;
            }

            if (FreeChestCount == 2)
                return false;

            if (DateTime.UtcNow > NextFreeChest)
            {
                FreeChestCount++;

                // On the first banked chest, the time past the deadline carries into the next wait
                // so the schedule does not drift. Example: with 240 minutes per chest and 60
                // minutes overshoot, the next chest comes in 180 minutes. An overshoot longer than
                // a full interval banks the second chest at once instead.
                if (FreeChestCount == 1)
                {
                    var timeDiff = DateTime.UtcNow - NextFreeChest;
                    if (timeDiff > TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes))
                    {
                        FreeChestCount++;
                    }
                    else
                    {
                        NextFreeChest = DateTime.UtcNow + TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes) - timeDiff;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: if "Champion1" has chest id 10 and the bump is 2, the chest rarity returned is
        /// 12.
        /// </summary>
        public int CurrentChampionChestRarity(MetaRuleset rules)
        {
            var ret = rules.GetChestIDByName("Champion1") + ChampionChestRarityBump;
            return ret;
        }

        /// <summary>
        /// chestSlot must be a valid index into CurrentChests. Only one chest may count down at a
        /// time: another chest that is unlocking and not yet open blocks the start.
        /// </summary>
        public bool StartUnlockChest(int chestSlot, MetaRuleset rules)
        {
            if(PlayerProgress.CurrentChests[chestSlot] == null)
                return false;

            for (int i = 0; i < PlayerProgress.CurrentChests.Length; i++)
            {
                if (i == chestSlot)
                    continue;

                var otherChest = PlayerProgress.CurrentChests[i];
                if (otherChest != null && otherChest.IsUnlocking && !otherChest.IsUnlocked(rules, this, DateTime.UtcNow))
                    return false;
            }

            var cs = PlayerProgress.CurrentChests[chestSlot];
            cs.IsUnlocking = true;
            // The open time is now plus the SecondsToOpen of the chest rule found by the chest's
            // Rarity.
            PlayerProgress.CurrentChests[chestSlot].OpenTargetTime = DateTime.UtcNow + TimeSpan.FromSeconds(rules.GetChestById(cs.Rarity).SecondsToOpen);

            return true;
        }

        public override string ToString()
        {
            // Serializes the whole player graph to JSON with Json.NET, so the cost grows with the
            // size of the nested progress, inbox and store data.
            return JsonConvert.SerializeObject(this);
        }

        public Card GetCardById(int cardId, bool createNewProgress)
		{
			return PlayerProgress.GetCardById(cardId, createNewProgress);
		}

        public bool HasCard(int cardId)
        {
            return PlayerProgress.HasCard(cardId);
        }

		/// <summary>
		/// Returns -1 for a rarity with no universal card, which keeps it apart from holding 0 of
		/// one.
		/// </summary>
		public int GetUniversalCardCount(Rarity rarity)
		{
            var universalCard = GetUniversalCardProgress(rarity);
            if (universalCard == null)
                return -1;

			return universalCard.Quantity;
		}

        public Card GetUniversalCardProgress(Rarity rarity)
        {
            // Each listed rarity maps to a fixed card id, fetched with createNewProgress set to
            // true. Any other rarity returns null.
            switch (rarity)
            {
                case Rarity.Common:
                    return GetCardById(91, true);
                case Rarity.Uncommon:
                    return GetCardById(92, true);
                case Rarity.Rare:
                    return GetCardById(94, true);
                case Rarity.Heroic:
                    return GetCardById(95, true);
            }

            return null;
        }

        public PlayerProfile GetPlayerProfile(MetaRuleset metaRules)
        {
            return new PlayerProfile(metaRules, this);
        }

        public void AddAllMissingCards(MetaRuleset metaRules)
        {
            // Every playable card is added if missing, and 9999 is added to both its quantity and
            // its total received.
            foreach (var cardRule in metaRules.Cards)
            {
                if (!metaRules.IsCardPlayable(cardRule.CardId))
                    continue;

                if (!PlayerProgress.HasCard(cardRule.CardId))
                    PlayerProgress.AddCard(cardRule.CardId);

                var cardProgress = PlayerProgress.GetCardById(cardRule.CardId, false);
                cardProgress.Quantity += 9999;
                cardProgress.TotalReceived += 9999;
            }

            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet, which would make the loop skip cards.
            for (int cardIndex = PlayerProgress.Cards.Count - 1; cardIndex >= 0; cardIndex--)
            {
                if (!metaRules.IsCardPlayable(PlayerProgress.Cards[cardIndex].CardId))
                    PlayerProgress.Cards.RemoveAt(cardIndex);
            }
        }

        public UpgradeCardPayload LevelUpCard(MetaRuleset ruleset, int cardId, bool useGems)
        {
            // Starts as a failure payload. Each early return below hands back this object with
            // Succeeded false and nothing spent.
            var ret = new UpgradeCardPayload
            {
                Player = this,
                Succeeded = false,
                achievementPayloads = new List<AchievementReportPayload>()
            };

            if (!PlayerProgress.HasCard(cardId))
				return ret;

            var cardProgress = GetCardById(cardId, false);
            var currentLevel = cardProgress.DisplayLevel();
            // Stops at display level 20, so the table lookups below never go past level 21.
            if (currentLevel == 20) // can't upgrade past level 20
			    return ret;

            // The display level plus one indexes both the level rule and the card-count table for
            // the card's rarity.
            var newLevel = currentLevel + 1;
            var cardRule = ruleset.GetCardRule(cardId);
            var levelRule = ruleset.CardLevelsRule[newLevel];
            var requiredCards = ruleset.CardLevelCounts[cardRule.Rarity][newLevel];
            var requiredGold = ruleset.GetNextCardUpgradeCost(cardId, newLevel);

            // Cards are checked before money, so a card with too few copies never spends gold or
            // gems.
            if (cardProgress.Quantity < requiredCards)
                return ret; // not enough cards to level up

            // Gold is spent first when there is enough. Example: 500 gold and a 300 cost leave 200
            // gold.
            if (PlayerProgress.Gold >= requiredGold)
            {
                // have enough gold
                PlayerProgress.Gold -= requiredGold;
                ret.goldSpent = requiredGold;
                ret.Succeeded = true;
            }
            else if (useGems && PlayerProgress.Gems >= ruleset.StoreRules.GemsRequiredForGoldBalance(requiredGold, PlayerProgress))
            {
                // don't have enough gold, but use gems to make up this balance
                var gems = ruleset.StoreRules.GemsRequiredForGoldBalance(requiredGold, PlayerProgress);
                // When gold is short, all gold on hand is used and recorded as goldSpent. Gems
                // cover the cost as priced by the store rules for the full gold cost and the
                // current progress.
                ret.gemsSpent = gems;
                ret.goldSpent = PlayerProgress.Gold;

                PlayerProgress.Gems -= ruleset.StoreRules.GemsRequiredForGoldBalance(requiredGold, PlayerProgress);
                PlayerProgress.Gold = 0;
                ret.Succeeded = true;
            }

            // Cards are removed and the level raised only after payment succeeds. Season must be
            // set, because its upgrade counter rises here.
            if (ret.Succeeded)
            {
                cardProgress.Quantity -= requiredCards;
                cardProgress.Level++;
                
                Season.CardsUpgraded++;

                // The XP reward comes from the new level's rule. Level achievements are reported
                // only when the player levels up and lands on display level 4, 7 or 10.
                ret.PlayerLeveledUp = AddExperience(ruleset, levelRule.XPForUpgrade);
                if (ret.PlayerLeveledUp)
                {
                    switch (ret.Player.DisplayLevel())
                    {
                        case 4:
                            ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelA, 1));
                            break;
                        case 7:
                            ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelB, 1));
                            break;
                        case 10:
                            ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelC, 1));
                            break;
                    }
                }

                // Every successful upgrade adds one progress step to each of the three upgrade
                // achievements.
                ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeA, 1));
                ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeB, 1));
                ret.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeC, 1));
            }

            return ret;
        }

        //Returns true if player ends up a higher level than before experience was added
        public bool AddExperience(MetaRuleset ruleset, int experience)
        {
            // At display level 20 no XP is added at all, and the method returns false.
            if (DisplayLevel() >= 20)
                return false;

            int startingLevel = PlayerProgress.Level;

            // Experience and CumulativeExperience both grow. Level-ups are decided by the
            // cumulative total, and Experience is then lowered by expForLevel for each level
            // gained.
            PlayerProgress.Experience += experience;

            PlayerProgress.CumulativeExperience += experience;

            var expForLevel = ruleset.ProgressionRules[PlayerProgress.Level];

            // Each pass compares the cumulative total with the threshold at the current level
            // index, and levels stop at 19. Example: thresholds [100, 250, 450] and a total of 260
            // raise level 0 to 2, then stop at 450.
            while (PlayerProgress.Level < ruleset.CumulativeProgressionRules.Count)
            {
                if (PlayerProgress.CumulativeExperience >= ruleset.CumulativeProgressionRules[PlayerProgress.Level] && PlayerProgress.Level < 19)
                {
                    PlayerProgress.Level++;
                    PlayerProgress.Experience -= expForLevel;

                    // The kingdom tied to each newly reached level is added only once, because of
                    // the Contains check.
                    if (ruleset.KingdomAwards[PlayerProgress.Level] != KingdomId.None && !PlayerProgress.AwardedKingdoms.Contains(ruleset.KingdomAwards[PlayerProgress.Level]))
                    {
                        PlayerProgress.AwardedKingdoms.Add(ruleset.KingdomAwards[PlayerProgress.Level]);
                    }
                }
                else
                {
                    break;
                }
            }

            //True if player leveled up, false otherwise
            return !(startingLevel == PlayerProgress.Level);
        }

        public bool RemapExperience(MetaRuleset rules)
        {
            // Runs only when no cumulative XP has been recorded yet. Once it has run, the total is
            // positive, so later calls return false.
            if (PlayerProgress.CumulativeExperience > 0)
            {
                return false;
            }

            //Add back in all the xp that a player should have collected
            //but didn't because there was no tracking of xp before to calculate their overall level
            for (int i = 0; i < PlayerProgress.Level; i++)
            {
                // Adds the old per-level costs for every level below the current one. Example:
                // Level 2, old costs [100, 150] and Experience 40 give a total of 290.
                PlayerProgress.CumulativeExperience += rules.OldProgressionRules[i];
            }

            //Add remaining xp for this level
            PlayerProgress.CumulativeExperience += PlayerProgress.Experience;

            //Reset player level back to first level so they can level back up with right rules
            PlayerProgress.Level = 0;
            // The new level counts how many cumulative thresholds the total strictly exceeds.
            // Example: 290 with [100, 250, 450] gives level 2.
            for (int lvl = 0; lvl < rules.CumulativeProgressionRules.Count; lvl++)
            {
                if (PlayerProgress.CumulativeExperience > rules.CumulativeProgressionRules[lvl])
                {
                    PlayerProgress.Level++;
                }
                else
                {
                    break;
                }
            }

            // Lowers by one any level above 19, matching the cap used by AddExperience.
            if (PlayerProgress.Level > 19)
            {
                PlayerProgress.Level--;
            }

            //Convert overall xp and subtract out the xp required for current level so when cards are leveled up in the next step
            //Their xp is calculated correctly again
            if (PlayerProgress.Level > 0)
            {
                // Experience becomes the XP beyond the threshold below the current level. Example:
                // 290 - 250 = 40.
                PlayerProgress.Experience = PlayerProgress.CumulativeExperience - rules.CumulativeProgressionRules[PlayerProgress.Level - 1];
            }
            else
            {
                PlayerProgress.Experience = PlayerProgress.CumulativeExperience;
            }

            return true;
        }

        public bool IsRuneUpgradeable(MetaRuleset ruleset, BattleRuleset battleRules, int runeId)
        {
            // A rune with no Season entry has a next level of 0, which is its unlock. Otherwise
            // the next level is one above the stored level.
            int iNewLevel = 0;
            RuneStat rune = Season.Runes.Find((RuneStat check) => { return (check.RuneId == runeId); });
            if (rune != null)
            {
                iNewLevel = rune.Level + 1;
            }

            // The next level must be below RuneLevels from the match ruleset, so a rune at the top
            // level cannot be upgraded.
            if (iNewLevel >= battleRules.MatchRuleset.RuneLevels)
            {
                return false;
            }

            SeasonRuneInfo runeInfo = null;
            for (int i=0; i<ruleset.SeasonRule.RuneInfo.Length; ++i)
            {
                if (ruleset.SeasonRule.RuneInfo[i].RuneId == runeId)
                {
                    runeInfo = ruleset.SeasonRule.RuneInfo[i];
                    break;
                }
            }

            if (runeInfo == null)
            {
                return false;
            }

            if (runeInfo.Rank == RuneRank.Grey) // not implemented, yet
            {
                return false;
            }

            // Permanent and season rune points count together against the cost of the next level.
            // Unlike UpgradeRune, this method does not check the rank's unlock rules.
            if (this.PlayerProgress.PermanentRunePoints + Season.RunePoints < runeInfo.Cost[iNewLevel])
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes the same checks as IsRuneUpgradeable plus the rank unlock rules, then spends the
        /// points and raises the level. Any failure returns a payload with Succeeded false.
        /// </summary>
        public UpgradeRunePayload UpgradeRune(MetaRuleset ruleset, BattleRuleset battleRules, int runeId)
        {
            UpgradeRunePayload ret = new UpgradeRunePayload();
            ret.Player = this;

            int iNewLevel = 0;
            RuneStat rune = Season.Runes.Find((RuneStat check) => { return (check.RuneId == runeId); });
            if (rune != null)
            {
                iNewLevel = rune.Level + 1;
            }

            if (iNewLevel >= battleRules.MatchRuleset.RuneLevels)
            {
                return ret;
            }

            SeasonRuneInfo runeInfo = null;
            for (int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; ++i)
            {
                if (ruleset.SeasonRule.RuneInfo[i].RuneId == runeId)
                {
                    runeInfo = ruleset.SeasonRule.RuneInfo[i];
                    break;
                }
            }
            
            if (runeInfo == null)
            {
                return ret;
            }
            
            if (!IsRuneRankUnlocked(ruleset, runeInfo.Rank))
            {
                // this rune's rank is not unlocked yet
                return ret;
            }

            if (runeInfo.Rank == RuneRank.Grey) // not implemented, yet
            {
                return ret;
            }

            if (this.PlayerProgress.PermanentRunePoints + Season.RunePoints < runeInfo.Cost[iNewLevel])
            {
                return ret;
            }

            int permanentRPUsed = 0;

            // Season points are spent first, and any shortfall comes from permanent points.
            // Example: cost 50, season 30, permanent 40 leaves season at 0 and permanent at 20 (20
            // permanent points used).
            Season.RunePoints -= runeInfo.Cost[iNewLevel];
            if (Season.RunePoints < 0)
            {
                // RunePointsSpent should never go beneath zero
                // This means that the player had permanent rune points and those need to be used next
                permanentRPUsed = Math.Abs(Season.RunePoints);
                Season.RunePoints = 0; // reset RP to 0, as they just consumed what they had
            }

            if (permanentRPUsed > this.PlayerProgress.PermanentRunePoints)
            {
                return ret;
            }

            this.PlayerProgress.PermanentRunePoints -= permanentRPUsed;

            ret.runePointsSpent = runeInfo.Cost[iNewLevel];
            // The full cost counts as spent, including the permanent share. That total feeds the
            // "SpendRP" rank unlock rule.
            Season.RunePointsSpent += runeInfo.Cost[iNewLevel];

            if (rune == null)
            {
                // A new entry starts at level 0, which matches the next level worked out for a
                // missing rune. It makes IsRuneUnlocked return true from now on.
                Season.Runes.Add(new RuneStat() { RuneId = runeId, Level = 0 });
            }
            else
            {
                rune.Level = iNewLevel;
            }

            ret.Succeeded = true;
            return ret;
        }

        /// <summary>
        /// A boost needs an unlocked rune that has not been boosted yet, priced at the same "now".
        /// Once set, the flag is not cleared by any method here.
        /// </summary>
        public BoostRuneCooldownPayload BoostRuneCooldown(MetaRuleset ruleset, int runeId, DateTime now)
        {
            BoostRuneCooldownPayload ret = new BoostRuneCooldownPayload();
            ret.Player = this;

            RuneStat rune = Season.Runes.Find((RuneStat check) => { return (check.RuneId == runeId); });

            if (rune == null)
            {
                return ret;
            }

            if (rune.CooldownBoosted)
            {
                return ret;
            }

            if (rune.Level < 0)
            {
                return ret;
            }

            // If the cooldown has already ended, the cost is 0 and the boost is still applied.
            int gemsNeeded = GetGemCostToBoostRuneCooldown(ruleset, runeId, now);
            if (this.PlayerProgress.Gems < gemsNeeded)
            {
                return ret;
            }

            this.PlayerProgress.Gems -= gemsNeeded;
            ret.gemsSpent = gemsNeeded;

            rune.CooldownBoosted = true;

            ret.Succeeded = true;
            return ret;
        }

        /// <summary>
        /// Returns -1 for a missing, already boosted or locked rune. Otherwise it prices the
        /// remaining cooldown, which is still unboosted at this point.
        /// </summary>
        public int GetGemCostToBoostRuneCooldown(MetaRuleset ruleset, int runeId, DateTime now)
        {
            RuneStat rune = Season.Runes.Find((RuneStat check) => { return (check.RuneId == runeId); });

            if (rune == null)
            {
                return -1;
            }

            if (rune.CooldownBoosted)
            {
                return -1;
            }

            if (rune.Level < 0)
            {
                return -1;
            }

            TimeSpan cooldownRemaining = GetRuneCooldownRemaining(ruleset, ruleset.GetRuneRule(runeId), runeId, now);
            // Rounds up to whole gems. Example: 45 minutes left at 10 minutes per gem gives
            // ceil(4.5) = 5.
            int gemsNeeded = (int)(Math.Ceiling(cooldownRemaining.TotalMinutes / ruleset.RuneCooldownMinutesPerGem));
            return gemsNeeded;
        }

        /// <summary>
        /// The first entry with a matching id decides the result, and a level below 0 counts as
        /// locked.
        /// </summary>
        public bool IsRuneUnlocked(int runeId)
        {
            for (int i = 0; i < Season.Runes.Count; i++)
            {
                if (Season.Runes[i].RuneId == runeId)
                {
                    if (Season.Runes[i].Level >= 0)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Ready means unlocked and with no cooldown time left at the given moment.
        /// </summary>
        public bool IsRuneReady(MetaRuleset ruleset, MetaRuneRule runeRule, int runeId, DateTime now)
        {
            if (!IsRuneUnlocked(runeId))
            {
                return false;
            }

            if (GetRuneCooldownRemaining(ruleset, runeRule, runeId, now).TotalSeconds > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns -1 when the rune has no entry, so GetRuneDisplayLevel gives 0 for runes never
        /// unlocked.
        /// </summary>
        public int GetRuneLevel(int runeId)
        {
            for (int i = 0; i < Season.Runes.Count; i++)
            {
                if (Season.Runes[i].RuneId == runeId)
                {
                    return Season.Runes[i].Level;
                }
            }

            return -1;
        }

        public int GetRuneDisplayLevel(int runeId)
        {
            return GetRuneLevel(runeId) + 1;
        }

        // Returns the time remaining before a particular rune is available for use. This duration
        // takes into account configurable boosts to cooldown time, if any, and so is the ground
        // truth for runes' cooldown availability.
        public TimeSpan GetRuneCooldownRemaining(MetaRuleset ruleset, MetaRuneRule runeRule, int runeId, DateTime now)
        {
            // Only the first entry with a matching id is used. A rune with no entry has no
            // cooldown.
            for (int i = 0; i < Season.Runes.Count; i++)
            {
                if (Season.Runes[i].RuneId != runeId)
                    continue;


                TimeSpan timeSinceUsed = now - Season.Runes[i].LastUsed;
                int cooldown = runeRule.CooldownMinutes;

                if (Season.Runes[i].CooldownBoosted)
                {
                    // Integer arithmetic rounds down. Example: 50 minutes with a 25 percent cut
                    // gives 50 * 75 / 100 = 37.
                    cooldown = (cooldown * (100 - ruleset.RuneCooldownPercentageReduced) / 100);
                }

                // Example: a 45-minute cooldown with the rune used 30 minutes ago leaves 15
                // minutes.
                if (timeSinceUsed.TotalMinutes >= cooldown)
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    return TimeSpan.FromMinutes(cooldown) - timeSinceUsed;
                }
            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Available when the award has not been collected and every rune of the rank is at a
        /// display level equal to its Cost length, that is, fully upgraded. A rank with no runes
        /// qualifies if it is uncollected.
        /// </summary>
        public bool IsRuneRankAwardAvailable(MetaRuleset ruleset, RuneRank runeRank)
        {
            if (Season.RankCompleteAwardCollected.Contains(runeRank))
            {
                return false;
            }

            for (int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; ++i)
            {
                SeasonRuneInfo rule = ruleset.SeasonRule.RuneInfo[i];
                if (rule.Rank != runeRank)
                    continue;

                int runeDisplayLevel = GetRuneDisplayLevel(rule.RuneId);
                if (runeDisplayLevel != rule.Cost.Length)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports, for each card in this player's list, how much its quantity changed in newPlayer
        /// (new minus old). A card missing from newPlayer counts as 0 and gives a negative change,
        /// while cards found only in newPlayer are not reported.
        /// </summary>
        public List<Card> GetCardDiff(Player newPlayer)
        {
            var retValue = new List<Card>();

            foreach (var cardProgress in PlayerProgress.Cards)
            {
                var newCard = new Card();
                var newCardProgress = newPlayer.GetCardById(cardProgress.CardId, false);
                var newQuantity = newCardProgress == null ? 0 : newCardProgress.Quantity;
                if (newQuantity != cardProgress.Quantity)
                {
                    newCard.CardId = cardProgress.CardId;
                    newCard.Quantity = newQuantity - cardProgress.Quantity;
                    retValue.Add(newCard);

                }
            }

            return retValue;
        }

        // Changes the player's victory points by the specified value. Points may be negative;
        // track the resulting change in tier. Returns true if the player's tier changed as a
        // result of this change in points; returns false otherwise.
        public bool AddVictoryPoints(MetaRuleset ruleset, ServerRuleset sRules, int points)
        {
            // Points are clamped at zero before the tier is worked out again from progress.
            PlayerProgress.VictoryPoints += points;
            if (PlayerProgress.VictoryPoints < 0)
                PlayerProgress.VictoryPoints = 0;

            int originalTier = PlayerProgress.Tier;

            PlayerProgress.Tier = PlayerProgress.CalculateNewTier(ruleset);

            // A new highest tier also sets JustReachedTier. The flag is not cleared here.
            if (PlayerProgress.Tier > PlayerProgress.HighestTier)
            {
                PlayerProgress.HighestTier = PlayerProgress.Tier;
                this.PlayerProgress.JustReachedTier = true;
            }

            if (Stats.HighestVictoryPoints < PlayerProgress.VictoryPoints)
            {
                Stats.HighestVictoryPoints = PlayerProgress.VictoryPoints;
            }

            // The result compares only the tier before and after. It is fixed before the best-tier
            // and kingdom updates below.
            bool ret = !(originalTier == PlayerProgress.Tier);

            //Clans
            if (PlayerProgress.CurrentSeasonBestTier < PlayerProgress.Tier)
            {
                PlayerProgress.CurrentSeasonBestTier = PlayerProgress.Tier;
            }

            // Tier is 'best' with which the player has reached
            if (Stats.BestTier < PlayerProgress.Tier)
            {
                Stats.BestTier = PlayerProgress.Tier;
            }

            // if they've reached a new tier that unlocks a new kingdom, let them enter the new kingdom automatically
            KingdomId kingdom = KingdomLogic.GetKingdomForTier(PlayerProgress.Tier);

            if (!PlayerProgress.AwardedKingdoms.Contains(kingdom))
            {
                // after Phase 1 Rework launch some players will not land in their original kingdom when they return for the first time
                PlayerProgress.AwardedKingdoms.Add(kingdom);
            }

            // The kingdom is always reset to the one for the current tier, even when the tier
            // drops. This replaces any kingdom chosen with SetKingdom.
            CurrentKingdom = kingdom;

            return ret;
        }

        public void UpgradeChampionChest(MetaRuleset rules)
        {
            // With a champion chest already banked, the chest's rarity is raised and the points
            // reset, as long as the bump is still below the number of point thresholds.
            if (ChampionChestCount > 0)
            {
                // ChampionChestRarityBump = champion1 ++ 
                if (rules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count > ChampionChestRarityBump)
                {
                    // next bump we'll need more points
                    ChampionChestPoints = 0;
                    ChampionChestRarityBump++;
                }
            }
            else
            {
                // With none banked, one is banked and the timer moves forward keeping the
                // overshoot, as in ProcessFreeChests. An overshoot longer than a full interval
                // banks a second chest.
                ChampionChestCount++;
                var timeDiff = DateTime.UtcNow - NextChampionChest;
                if (timeDiff > TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes))
                {
                    ChampionChestCount++;
                }
                else
                {
                    NextChampionChest = DateTime.UtcNow + TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes) - timeDiff;
                }
            }
        }

        /// <summary>
        /// Cards not yet available at the current tier are removed. Every other card is created if
        /// missing and set to the player's level, capped at 19, with quantity 0.
        /// </summary>
        private void AdjustCardsForLevel(MetaRuleset rules)
        {
            foreach (var cardRule in rules.Cards)
            {
                if (cardRule.AvailableTier > PlayerProgress.Tier)
                {
                    var cardProgress = PlayerProgress.GetCardById(cardRule.CardId, false);
                    if (cardProgress == null)
                        continue;
                    PlayerProgress.Cards.Remove(cardProgress);
                    continue;
                }

                var cp = PlayerProgress.GetCardById(cardRule.CardId, true);
                cp.Level = Math.Min(PlayerProgress.Level, 19);
                cp.Quantity = 0;
            }
        }

        private int GetExpForLevel(MetaRuleset rules, int level)
        {
            // Reads the per-level XP from ProgressionRules and subtracts a fixed 20.
            var playerExp = rules.ProgressionRules[level] - 20;

            return playerExp;
        }

        private int GetDebugVPsForTier(int tier)
        {
            // A fixed lookup table. Tiers not listed, including 0 and anything above 18, return 1.
            switch (tier)
            {
                case 1:
                    return 0;
                case 2:
                    return 199;
                case 3:
                    return 299;
                case 4:
                    return 399;
                case 5:
                    return 499;
                case 6:
                    return 599;
                case 7:
                    return 699;
                case 8:
                    return 799;
                case 9:
                    return 999;
                case 10:
                    return 1099;
                case 11:
                    return 1199;
                case 12:
                    return 1499;
                case 13:
                    return 1999;
                case 14:
                    return 2499;
                case 15:
                    return 2999;
                case 16:
                    return 3999;
                case 17:
                    return 4999;
                case 18:
                    return 5000;
                default:
                    return 1;
            }
        }

        public int EmptyChestSlots()
        {
            var numFree = 0;
            // A null entry is an empty slot, and the count covers every slot in CurrentChests.
            for (var i = 0; i < PlayerProgress.CurrentChests.Length; i++)
            {
                if (PlayerProgress.CurrentChests[i] == null)
                    numFree++;
            }
            return numFree;
        }

        public bool CanDonateCard(MetaRuleset rules, Rarity cardRarity)
        {
            // True while the gold earned from donations today is below the limit for the current
            // tier. Tier must be a valid index into donationLimitByTier.
            return (Stats.DonationGoldEarnedToday < rules.clanRuleset.donationLimitByTier[PlayerProgress.Tier]);
        }

        public int GetMaximumCraftableCardCount(MetaRuleset rules, int cardId)
        {
            var cardRule = rules.GetCardRule(cardId);

            var cardProgress = GetCardById(cardId, false);
            int cardLevel = (cardProgress == null) ? 0 : cardProgress.Level;
            int currentQuantity = (cardProgress == null) ? 0 : cardProgress.Quantity;

            // count number of cards required for each level up till max
            int playerLevel = this.PlayerProgress.Level;

            int totalCardsNeeded = 0;
            // Adds up the card counts for each level step from the card's level up to the player's
            // level, skipping indexes past the table. Example: player level 5 and card level 2 add
            // the counts at indexes 6, 5 and 4.
            for (int i = playerLevel; i > cardLevel; i--)
            {
                if((i+1) < rules.CardLevelCounts[cardRule.Rarity].Count)
                    totalCardsNeeded += rules.CardLevelCounts[cardRule.Rarity][i + 1];
            }

            // subtract away what cards the player already has
            totalCardsNeeded -= currentQuantity;

            // If we're a level 5 Player but a card is of Level 7, the calculation will be negative
            // At that point, we'll just say they can donate 0
            if (totalCardsNeeded < 0)
                return 0;

            return totalCardsNeeded;
        }

        public string GetDisplayName()
        {
            // "NewPlayer" is the reserved placeholder name, also rejected by IsNameValid. It is
            // shown as the localized "YOU" text.
            if (DisplayName == "NewPlayer")
                return I2.Loc.ScriptLocalization.Get("YOU");

            return DisplayName;
        }

        public bool CanInviteToClan(string inviteeID, Clan clan, MetaRuleset rules)
        {
            // Basic optional checks for basic invite functionality
            if (clan == null) return false;
            // Compare PublicProfiles instead of PlayerIDs is important due to
            // the fact that server endpoints are respectively distinct.
            // PlayerID on server side will to be the same as sender ID
            if (!clan.Members.ContainsKey(PublicProfileID)) return false;
            if (clan.MemberCount >= rules.clanRuleset.maxMembers) return false;
            if (clan.Members.ContainsKey(inviteeID)) return false;
            if (clan.InvitedPlayers.Contains(inviteeID)) return false;
            // This runs after the membership check above, so indexing Members by the inviter's id
            // cannot fail. Only the three listed ranks may invite.
            if (clan.Members[PublicProfileID] != ClanRank.Clanmaster && clan.Members[PublicProfileID] != ClanRank.Moderator && clan.Members[PublicProfileID] != ClanRank.Veteran) return false;

            return true;
        }
    }
}
