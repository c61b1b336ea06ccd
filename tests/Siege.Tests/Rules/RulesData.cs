/*
 * Reads the meta, battle and challenge rules from JSON files in data/ with Newtonsoft.Json, using
 * StartedGame.Data to find each path. It also builds new players from the meta rules. Each player
 * owns every starting-hand card and has three decks copied from the starting hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Siege.Tests.Rules
{
    /// <summary>
    /// The rules in data/, and a new player made from them as the server makes one.
    /// </summary>
    public static class RulesData
    {
        /// <summary>
        /// Each call reads and deserializes the file again, so rules one test changes do not reach
        /// rules another test loads.
        /// </summary>
        public static MetaRuleset Meta()
        {
            return Load<MetaRuleset>("meta.json");
        }

        public static BattleRuleset Battle()
        {
            return Load<BattleRuleset>("battle.json");
        }

        public static ChallengesRuleset Challenges()
        {
            return Load<ChallengesRuleset>("challenges.json");
        }

        public static Player NewPlayer(MetaRuleset meta, string name)
        {
            // PublicProfileID is a new Guid each time, so two players with the same name still get
            // distinct profiles. PlayerIDHash is "#" followed by the upper-cased name.
            Player player = new Player
            {
                DisplayName = name,
                PublicProfileID = Guid.NewGuid().ToString(),
                PlayerIDHash = "#" + name.ToUpperInvariant(),
                Stats = new PlayerStats(),
                Season = new SeasonStats(),
                PlayerProgress = new PlayerProgress(),
                Decks = new List<Deck>()
            };
            // Every starting card is recorded as owned through AddCard. The deck rules check
            // ownership, so the starting decks depend on this.
            foreach (int cardId in meta.StartingHand.Cards)
            {
                player.PlayerProgress.AddCard(cardId);
            }
            // Each of the three decks gets its own arrays from ToArray, so changing one deck's
            // cards touches neither the other decks nor meta.StartingHand.
            for (int i = 0; i < 3; i++)
            {
                player.Decks.Add(new Deck { SpellCards = meta.StartingHand.SpellCards.ToArray(), TroopCards = meta.StartingHand.TroopCards.ToArray() });
            }
            return player;
        }

        /// <summary>
        /// The profiles of two new players, as a battle takes them.
        /// </summary>
        public static PlayerProfile[] TwoProfiles()
        {
            // Both players are built from one loaded meta.
            MetaRuleset meta = Meta();
            return new[] { NewPlayer(meta, "Red").GetPlayerProfile(meta), NewPlayer(meta, "Blue").GetPlayerProfile(meta) };
        }

        /// <summary>
        /// StartedGame.Data throws DirectoryNotFoundException when no folder holding Siege.sln is
        /// found, so a missing data/ folder fails at this call.
        /// </summary>
        private static T Load<T>(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(StartedGame.Data(fileName)));
        }
    }
}
