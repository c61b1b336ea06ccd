/*
 * Holds victory-point rewards and the rules for challenges, which are runs that end after a set
 * number of wins or losses. ChallengesRuleset keeps the challenge list and finds one by id. Each
 * ChallengeRule carries an entry cost, a date window, localized text keyed by language code with
 * an English fallback, and a ChestContentsRarityRule whose base and per-tier values are scaled by
 * wins. It also holds one-time rewards at win counts, plus override decks and flags.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{

    public class VictoryPointRewardRuleset
    {
        public VictoryPointRewardRuleset()
        {
        }
        public int WinVictoryPoints { get; set; }
        public int LossVictoryPoints { get; set; }
    }

    //Challenges
    public class ChallengesRuleset
    {
        public ChallengesRuleset()
        {
        }

        public int MinPlayerLevel {get; set;}

        public List<ChallengeRule> Challenges { get; set;}

        /// <summary>
        /// Case-sensitive exact match on Id; returns the first match or null.
        /// </summary>
        public ChallengeRule FindChallenge(string challengeID)
        {
            foreach (var challenge in Challenges)
            {
                if (challenge.Id == challengeID)
                {
                    return challenge;
                }
            }

            return null;
        }

        public override string ToString()
        {
            // Compact JSON of the whole ruleset, with no indentation.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }


    public class ChallengeDeck
    {
        public ChallengeDeck()
        {
        }

        public int Kingdom { get; set; }
        public Deck Deck { get; set; }

    }

    public class ChallengeRule
    {
        /// <summary>
        /// Defaults make a new challenge open from MinValue to MaxValue with its upcoming display
        /// pushed to MaxValue. They also set an English placeholder plus empty entries for other
        /// languages, and a five-slot RarityConstant to match the five rarity slots the chest
        /// estimate methods index.
        /// </summary>
        public ChallengeRule()
        {
            Id = "CHALLENGE_1";
            DisplayName = new Dictionary<string, string>() {{"en", "Challenge Name"}, {"es", string.Empty}, {"id", string.Empty}, {"de", string.Empty}, {"fr", string.Empty}, {"it", string.Empty}, {"pt-br", string.Empty}, {"ru", string.Empty}, {"ko", string.Empty}, {"ja", string.Empty}, {"zh-cn", string.Empty}, {"zh-tw", string.Empty}};
            SubTitle = new Dictionary<string, string>() {{"en", "Subtitle"}, {"es", string.Empty}, {"id", string.Empty}, {"de", string.Empty}, {"fr", string.Empty}, {"it", string.Empty}, {"pt-br", string.Empty}, {"ru", string.Empty}, {"ko", string.Empty}, {"ja", string.Empty}, {"zh-cn", string.Empty}, {"zh-tw", string.Empty}};
            Description = new Dictionary<string, string>() {{"en", "Description"}, {"es", string.Empty}, {"id", string.Empty}, {"de", string.Empty}, {"fr", string.Empty}, {"it", string.Empty}, {"pt-br", string.Empty}, {"ru", string.Empty}, {"ko", string.Empty}, {"ja", string.Empty}, {"zh-cn", string.Empty}, {"zh-tw", string.Empty}};
            StartDate = DateTime.MinValue;
            EndDate = DateTime.MaxValue;
            DisplayUpcomingStart = DateTime.MaxValue;
            MaxLosses = 3;
            MaxWins = 12;
            ChestContents = new ChestContentsRarityRule();
            OneTimeRewards = new List<OneTimeChallengeRewardRule>();
            ChestContents.RarityConstant = new float[5];
            overrideDecks = new List<ChallengeDeck>();
            allowCardOfTheDay = false;
            allowRune = false;
        }
        public string Id { get; set; }
        public int GemEntryFee { get; set; }
        public bool FirstEntryFree {get; set;}
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime DisplayUpcomingStart { get; set; }
        //localized strings for UI
        public Dictionary<string, string> DisplayName { get; set; }
        //can be left blank
        public Dictionary<string, string> SubTitle { get; set; }
        public Dictionary<string, string> Description { get; set; }
        public int MaxLosses { get; set; }
        //rewards
        public int MaxWins { get; set; }
        public ChestContentsRarityRule ChestContents { get; set; }
        public List<OneTimeChallengeRewardRule> OneTimeRewards { get; set; }
        #region Challenge OverrideRules
        public bool isStandard { get; set; }
        public string customBattleRulesetSuffix { get; set; }
        public List<ChallengeDeck> overrideDecks { get; set; }
        public bool allowCardOfTheDay { get; set; }
        public bool allowRune { get; set; }
        #endregion

        /// <summary>
        /// A run ends at the challenge's wins or at its losses.
        /// </summary>
        public bool IsRunOver(int wins, int losses)
        {
            return wins >= MaxWins || losses >= MaxLosses;
        }

        public void FillOutLanguages()
        {
            // Adds an empty entry for each listed code missing from any of the three dictionaries;
            // entries that already exist, including filled-in text, are left alone.
            List<string> languages = new List<string> {
                "en",
                "es",
                "id",
                "fr", 
                "id",
                "pt-br",
                "ru",
                "ko",
                "ja",
                "zh-cn",
                "zh-tw"
            };

            foreach (string language in languages)
            {
                if (!DisplayName.ContainsKey(language))
                {
                    DisplayName.Add(language, string.Empty);
                }

                if (!SubTitle.ContainsKey(language))
                {
                    SubTitle.Add(language, string.Empty);
                }

                if (!Description.ContainsKey(language))
                {
                    Description.Add(language, string.Empty);
                }
            }
        }

        /// <summary>
        /// Lowercases the code, so "PT-BR" finds "pt-br". A missing or empty entry falls back to
        /// "en", which the constructor seeds and which must exist for the final lookup to succeed.
        /// </summary>
        public string GetDisplayName(string languageCode)
        {
            string language = languageCode.ToLower();
            if (!DisplayName.ContainsKey(language) || string.IsNullOrEmpty(DisplayName[language]))
            {
                language = "en";
            }

            return DisplayName[language];
        }

        /// <summary>
        /// Same lookup and English fallback as GetDisplayName, applied to SubTitle.
        /// </summary>
        public string GetSubtitle(string languageCode)
        {
            string language = languageCode.ToLower();
            if (!SubTitle.ContainsKey(language) || string.IsNullOrEmpty(SubTitle[language]))
            {
                language = "en";
            }

            return SubTitle[language];
        }

        /// <summary>
        /// Same lookup and English fallback as GetDisplayName, applied to Description.
        /// </summary>
        public string GetDescription(string languageCode)
        {
            string language = languageCode.ToLower();
            if (!Description.ContainsKey(language) || string.IsNullOrEmpty(Description[language]))
            {
                language = "en";
            }
            return Description[language];
        }

        /// <summary>
        /// Treats MaxWins as the tier with no cap of 8 and uses the minimum gold line, so
        /// GoldMinBase 50 and GoldMinPerTier 10 with 12 wins give 170.
        /// </summary>
        public int MaxGoldAward()
        {
            return ChestContents.GoldMinBase + MaxWins * ChestContents.GoldMinPerTier;
        }

        /// <summary>
        /// Same wins-as-tier scaling for cards; unlike CardCountForTier, it leaves out fixed card
        /// awards.
        /// </summary>
        public int MaxCardsAward()
        {
            return ChestContents.CardCountBase + MaxWins * ChestContents.CardCountPerTier;
        }
    }

    public class OneTimeChallengeRewardRule
    {
        public OneTimeChallengeRewardRule()
        {
            // Defaults to one required win and empty award collections.
            WinsRequired = 1;
            ChestAwards = new List<GenericChestAward>();
            CardAward = new Dictionary<int, int>();
        }

        public int WinsRequired { get; set; }
        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        public int DustAward { get; set; }
        public List<GenericChestAward> ChestAwards { get; set; }
        public Dictionary<int, int> CardAward { get; set; }
    }
}
