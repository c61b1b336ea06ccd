// Stand-in for the game's server: the rules read from data/ and everything it keeps in memory (players, sessions, clans, battle logs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public class GameRules
    {
        public string metaJson;
        public string battleJson;
        public string challengesJson;
        public string metaHash;
        public string battleHash;
        public string challengesHash;
        public MetaRuleset meta;
        public BattleRuleset battle;
        public ChallengesRuleset challenges;

        public static GameRules Load(string dataDir)
        {
            GameRules rules = new GameRules();
            rules.metaJson = File.ReadAllText(Path.Combine(dataDir, "meta.json"));
            rules.battleJson = File.ReadAllText(Path.Combine(dataDir, "battle.json"));
            string challengesPath = Path.Combine(dataDir, "challenges.json");
            rules.challengesJson = File.Exists(challengesPath) ? File.ReadAllText(challengesPath) : "{\"MinPlayerLevel\":0,\"Challenges\":[]}";
            rules.meta = JsonConvert.DeserializeObject<MetaRuleset>(rules.metaJson);
            rules.battle = JsonConvert.DeserializeObject<BattleRuleset>(rules.battleJson);
            rules.challenges = JsonConvert.DeserializeObject<ChallengesRuleset>(rules.challengesJson);
            if (rules.challenges.Challenges == null)
            {
                rules.challenges.Challenges = new List<ChallengeRule>();
            }
            rules.metaHash = Hash(rules.metaJson);
            rules.battleHash = Hash(rules.battleJson);
            rules.challengesHash = Hash(rules.challengesJson);
            return rules;
        }

        static string Hash(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
            }
        }

        /// <summary>
        /// The challenges of the rules that are open now.
        /// </summary>
        public List<ChallengeRule> CurrentChallenges(DateTime now)
        {
            return challenges.Challenges.Where(c => c.StartDate <= now && now < c.EndDate).ToList();
        }
    }

    /// <summary>
    /// A player and what the server keeps beside it.
    /// </summary>
    public class PlayerRecord
    {
        public Player player;
        public string sessionToken;
        public string deviceId;
        public string pushToken;
        public string attributionData;
        public DateTime lastSeen;
        public int loginStreak;
        public DateTime goldBattlesDay;
        public int goldBattles;
        public int deviceEvents;
        public bool tutorialGemsAwarded;
        public List<int> tutorialChestsAwarded = new List<int>();
        /// <summary>
        /// The DailyDealID of the rule behind each daily deal slot of the current rotation.
        /// </summary>
        public List<int> dealRuleIds = new List<int>();
        public List<string> battleGuids = new List<string>();
        /// <summary>
        /// What other players did for this one (clan donations) since its last action queue check.
        /// </summary>
        public List<ProcessedAction> processedActions = new List<ProcessedAction>();
    }

    public class ClanRecord
    {
        public Clan clan;
        public List<ClanMessage> messages = new List<ClanMessage>();
    }

    public class ServerState
    {
        public readonly object sync = new object();
        public readonly GameRules rules;
        public readonly string clientVersion;
        public readonly string passcode;
        public readonly DateTime startTime = DateTime.UtcNow;
        public readonly Random random = new Random();
        public BattleRelay relay;

        public readonly Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
        public readonly Dictionary<string, PlayerRecord> sessions = new Dictionary<string, PlayerRecord>();
        public readonly Dictionary<string, PlayerRecord> devices = new Dictionary<string, PlayerRecord>();
        public readonly Dictionary<string, PlayerRecord> socialIds = new Dictionary<string, PlayerRecord>();
        public readonly Dictionary<string, PlayerRecord> linkCodes = new Dictionary<string, PlayerRecord>();
        public readonly Dictionary<string, ClanRecord> clans = new Dictionary<string, ClanRecord>();
        public readonly Dictionary<string, BattleLog> battleLogs = new Dictionary<string, BattleLog>();

        public ServerState(GameRules rules, string clientVersion)
        {
            this.rules = rules;
            this.clientVersion = clientVersion;
            passcode = Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        public MetaRuleset meta
        {
            get { return rules.meta; }
        }

        public PlayerRecord PlayerBySession(string token)
        {
            PlayerRecord record;
            if (token != null && sessions.TryGetValue(token, out record))
            {
                record.lastSeen = DateTime.UtcNow;
                return record;
            }
            return null;
        }

        public PlayerRecord PlayerByProfileId(string publicProfileId)
        {
            return players.Values.FirstOrDefault(r => r.player.PublicProfileID == publicProfileId);
        }

        public bool IsOnline(PlayerRecord record)
        {
            return record.sessionToken != null && DateTime.UtcNow - record.lastSeen < TimeSpan.FromMinutes(2);
        }

        /// <summary>
        /// Opens a new session for the player; the one it had before ends.
        /// </summary>
        public string StartSession(PlayerRecord record)
        {
            if (record.sessionToken != null)
            {
                sessions.Remove(record.sessionToken);
            }
            record.sessionToken = Guid.NewGuid().ToString("N");
            record.lastSeen = DateTime.UtcNow;
            sessions[record.sessionToken] = record;
            return record.sessionToken;
        }

        /// <summary>
        /// A new player: in the first tutorial match with the meta rules' tutorial hand in each of
        /// three decks, the kingdom of the first tier, the season's runes listed but locked, and
        /// the free chest timer started.
        /// </summary>
        public PlayerRecord NewPlayer(string deviceId)
        {
            MetaRuleset rules = meta;
            Player player = new Player();
            player.id = Guid.NewGuid().ToString("N");
            player.PublicProfileID = Guid.NewGuid().ToString();
            player.PlayerIDHash = "#" + player.PublicProfileID.Replace("-", string.Empty).ToUpper().Substring(0, 8);
            player.DisplayName = "NewPlayer";
            player.Stats = new PlayerStats { FirstLogin = DateTime.UtcNow, NextWeeklyStatReset = NextWeekStart(DateTime.UtcNow) };
            player.Info = new PlayerInformation();
            player.StoreHistory = new PlayerStoreHistory();
            player.Identities = new PlayerIdentities();
            player.AssociatedDeviceHashes = new List<string>();
            player.AssociatedDevices = new Dictionary<string, DeviceAssociation>();
            player.PendingDraftRewards = new List<ChestReward>();
            player.currentActiveTutorial = Tutorial.TutorialFirstMatch;

            player.PlayerProgress = new PlayerProgress();
            foreach (int cardId in rules.StartingTutorialHand.Cards)
            {
                player.PlayerProgress.AddCard(cardId);
            }
            player.Decks = new List<Deck>();
            for (int i = 0; i < 3; i++)
            {
                player.Decks.Add(new Deck { SpellCards = rules.StartingTutorialHand.SpellCards.ToArray(), TroopCards = rules.StartingTutorialHand.TroopCards.ToArray() });
            }
            player.CurrentDeck = 0;

            KingdomId kingdom = KingdomLogic.GetKingdomForTier(0);
            player.PlayerProgress.AwardedKingdoms.Add(kingdom);
            if (rules.KingdomAwards != null && rules.KingdomAwards.Count > 0 && rules.KingdomAwards[0] != KingdomId.None && rules.KingdomAwards[0] != kingdom)
            {
                player.PlayerProgress.AwardedKingdoms.Add(rules.KingdomAwards[0]);
            }
            player.CurrentKingdom = kingdom;

            player.Season = new SeasonStats();
            if (rules.SeasonRule != null)
            {
                player.Season.SeasonId = rules.SeasonRule.SeasonId;
                if (rules.SeasonRule.StartingRunePointsByTier != null && rules.SeasonRule.StartingRunePointsByTier.Count > 0)
                {
                    player.Season.RunePoints = rules.SeasonRule.StartingRunePointsByTier[0];
                }
                foreach (SeasonRuneInfo rune in rules.SeasonRule.RuneInfo ?? new SeasonRuneInfo[0])
                {
                    player.Season.Runes.Add(new RuneStat { RuneId = rune.RuneId, Level = -1 });
                }
            }
            player.ProcessFreeChests(rules);
            player.NextChampionChest = DateTime.UtcNow + TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes);

            PlayerRecord record = new PlayerRecord { player = player, deviceId = deviceId };
            players[player.id] = record;
            if (deviceId != null)
            {
                devices[deviceId] = record;
            }
            return record;
        }

        public static DateTime NextWeekStart(DateTime now)
        {
            int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
            return now.Date.AddDays(days == 0 ? 7 : days);
        }

        /// <summary>
        /// Puts a chest in the first empty slot; false when all slots are full.
        /// </summary>
        public static bool AwardChest(Player player, int chestId, int tier)
        {
            ChestSlot[] slots = player.PlayerProgress.CurrentChests;
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] == null)
                {
                    slots[i] = new ChestSlot { Rarity = chestId, Tier = tier };
                    return true;
                }
            }
            return false;
        }
    }
}
