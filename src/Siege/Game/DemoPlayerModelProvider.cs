/*
 * Serves a player model for a given id through IPlayerModelProvider, keeping it as a JSON string
 * in PlayerPrefs under a key built from that id. On the first request it seeds a player from the
 * meta ruleset's starting hand and stores it, so a new player and a stored player are both read
 * back and patched the same way. Patching fills absent collections and season data with empty
 * defaults, replaces the awarded kingdom list with a fixed list on every load, and adds any rune
 * from the current season rule that is not yet stored. SavePlayer writes under the same key, so
 * later loads return the saved player, patched again.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
    public class DemoPlayerModelProvider : MonoBehaviour, IPlayerModelProvider
    {
        public Player GetPlayerModel(int playerId)
        {
            // For player 7 the key is "player_model_7". SavePlayer builds the identical key, so
            // the two must stay in step.
            string prefKey = "player_model_" + playerId;
            if (!PlayerPrefs.HasKey(prefKey))
            {
                var player = new Player
                {
                    Decks = MockupDecks(1),
                    PlayerProgress = new PlayerProgress()
                    {
                        Cards = MockupCards(),
                        Level = 0
                    }
                };

                // The seed is stored, not returned, so the read below handles it. This round trip
                // relies on Player.ToString producing JSON that JsonConvert can read back.
                PlayerPrefs.SetString(prefKey, player.ToString());
            }

            var prefPlayer = JsonConvert.DeserializeObject<Player>(PlayerPrefs.GetString(prefKey));

            //fill in any missing data with defaults

            prefPlayer.PlayerProgress.AwardedKingdoms = new List<KingdomId>(){ KingdomId.Poland, KingdomId.Algeria, KingdomId.Ukraine, KingdomId.France, KingdomId.Egypt, KingdomId.Stalingrad, KingdomId.Germany, KingdomId.Normandy, KingdomId.Berlin };
            // Stored JSON may lack these members, so each null collection becomes an empty one,
            // and values that are already present are kept.
            prefPlayer.StoreContents.ChestDiscounts = prefPlayer.StoreContents.ChestDiscounts ?? new Dictionary<string, int>();
            prefPlayer.StoreContents.GoldDiscounts = prefPlayer.StoreContents.GoldDiscounts ?? new Dictionary<string, int>();
            // ChallengeHistory is created before its members are checked, so the next two lines
            // never dereference null.
            prefPlayer.ChallengeHistory = prefPlayer.ChallengeHistory ?? new ChallengeHistory();
            prefPlayer.ChallengeHistory.ChallengeEntryCount = prefPlayer.ChallengeHistory.ChallengeEntryCount ?? new Dictionary<string, int>();
            prefPlayer.ChallengeHistory.ClaimedChallengeRewards = prefPlayer.ChallengeHistory.ClaimedChallengeRewards ?? new List<string>();
            // A new SeasonStats takes its id from the current season rule, while an existing one
            // keeps its stored id.
            if (prefPlayer.Season == null)
            {
                prefPlayer.Season = new SeasonStats();
                prefPlayer.Season.SeasonId = GameMaster.instance.MetaRuleset.SeasonRule.SeasonId;
            }
            prefPlayer.Season.Runes = prefPlayer.Season.Runes ?? new List<RuneStat>();
            // Any rune in the current season rule that is missing starts at level 0.
            foreach(var runeInfo in GameMaster.instance.MetaRuleset.SeasonRule.RuneInfo)
            {
                // Runes are matched by RuneId only, so stored levels survive. With rules for runes
                // A and B and a stored A at level 3, A stays at 3 and B is added at level 0.
                if (prefPlayer.Season.Runes.Any(r => r.RuneId == runeInfo.RuneId))
                {
                    continue;
                }
                prefPlayer.Season.Runes.Add(
                    new RuneStat
                    {
                        RuneId = runeInfo.RuneId,
                        Level = 0
                    }
                );
            }

            return prefPlayer;
        }

        public void SavePlayer(int playerId, Player player)
        {
            string prefKey = "player_model_" + playerId;
            PlayerPrefs.SetString(prefKey, player.ToString());
        }

        /// <summary>
        /// Each card id in the starting hand becomes one Card with only CardId set.
        /// </summary>
        List<Card> MockupCards()
        {
            return GameMaster.instance.MetaRuleset.StartingHand.Cards.Select(
                c => new Card
                {
                    CardId = c
                }
                ).ToList();
        }

        List<Deck> MockupDecks(int player)
        {
            var decks = new List<Deck>();

            // Builds three identical decks, and each one gets its own arrays copied from the
            // starting hand's spell and troop cards.
            for (int i = 0; i < 3; i++)
            {
                Deck deck = new Deck();
                deck.SpellCards = GameMaster.instance.MetaRuleset.StartingHand.SpellCards.ToArray();
                deck.TroopCards = GameMaster.instance.MetaRuleset.StartingHand.TroopCards.ToArray();


                decks.Add(deck);
            }
            return decks;
        }
    }
}
