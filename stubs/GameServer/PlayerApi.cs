// Stand-in for the game's server: decks, kingdom, card and rune upgrades, tutorial steps and rewards, inbox, action queue, card of the day.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class PlayerApi
    {
        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("player/{token}/setkingdom/{kingdom}", call => Edit(state, call, player =>
            {
                KingdomId kingdom = (KingdomId)call.IntArg("kingdom");
                if (player.PlayerProgress.AwardedKingdoms.Contains(kingdom))
                {
                    player.SetKingdom(kingdom);
                }
            }));
            router.Add("player/{token}/switchdeck/{index}", call => Edit(state, call, player => player.SwitchDeck(call.IntArg("index"))));
            router.Add("player/{token}/copydeck/{index}", call => Edit(state, call, player =>
            {
                List<int> spells = JsonConvert.DeserializeObject<List<int>>(call.Field("spells") ?? "[]") ?? new List<int>();
                List<int> troops = JsonConvert.DeserializeObject<List<int>>(call.Field("troops") ?? "[]") ?? new List<int>();
                player.CopyDeck(state.meta, call.IntArg("index"), troops, spells);
            }));
            router.Add("player/{token}/swapcard/{cardId}/{index}", call => Edit(state, call, player =>
            {
                if (player.HasCard(call.IntArg("cardId")) && state.meta.IsCardPlayable(call.IntArg("cardId")))
                {
                    player.Decks[player.CurrentDeck].SwapCardForCard(call.IntArg("cardId"), call.IntArg("index"));
                }
            }));
            router.Add("player/{token}/swaptroop/{cardId}/{index}", call => Edit(state, call, player =>
            {
                if (player.HasCard(call.IntArg("cardId")) && state.meta.IsCardPlayable(call.IntArg("cardId")))
                {
                    player.Decks[player.CurrentDeck].SwapTroop(call.IntArg("cardId"), call.IntArg("index"));
                }
            }));
            router.Add("player/{token}/levelupcard/{cardId}/{spendGems}", call => AccountApi.Locked(state, () =>
                ApiResult.Json(call.player.LevelUpCard(state.meta, call.IntArg("cardId"), call.BoolArg("spendGems")))));
            router.Add("player/{token}/upgraderune/{runeId}", call => AccountApi.Locked(state, () =>
                ApiResult.Json(call.player.UpgradeRune(state.meta, state.rules.battle, call.IntArg("runeId")))));

            router.Add("player/{token}/updatetutorial/{tutorial}/{step}", call => Tutorial(state, call));
            router.Add("player/{token}/fixtutorial/{tutorial}/{step}", call => Tutorial(state, call));
            router.Add("player/{token}/awardtutorialchest/{number}", call => TutorialChest(state, call));
            router.Add("player/{token}/awardtutorialgems", call => TutorialGems(state, call));

            router.Add("player/{token}/removeinboxmessage/{id}", call => RemoveInboxMessage(state, call));
            router.Add("player/{token}/processactionqueue", call => AccountApi.Locked(state, () =>
            {
                call.player.LastActionQueueCheckTime = DateTime.UtcNow;
                List<ProcessedAction> processed = call.record.processedActions;
                call.record.processedActions = new List<ProcessedAction>();
                return ApiResult.Json(new ProcessActionQueuePayload { Player = call.player, ProcessedActions = processed });
            }));
            router.Add("player/{token}/cardoftheday", call => AccountApi.Locked(state, () => ApiResult.Json(CardOfTheDay(state, DateTime.UtcNow))));
        }

        /// <summary>
        /// Runs a change through the shared Player rules and answers with the player.
        /// </summary>
        static ApiResult Edit(ServerState state, ApiCall call, Action<Player> change)
        {
            lock (state.sync)
            {
                change(call.player);
                return ApiResult.Json(call.player);
            }
        }

        static ApiResult Tutorial(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                Tutorial tutorial = (Tutorial)call.IntArg("tutorial");
                int step = Math.Max(0, call.IntArg("step"));
                if (!new B17TutorialProvider().TutorialStateIsValid(state.meta, player, tutorial, step, DateTime.UtcNow))
                {
                    return ApiResult.Json(new TutorialUpdatePayload { Player = player });
                }
                bool changed = player.currentActiveTutorial != tutorial;
                player.currentActiveTutorial = tutorial;
                player.completedTutorialActions = step;
                if (tutorial == Dalvodor.Siege.SharedDataDefinitions.Tutorial.None)
                {
                    GiveStartingHand(state.meta, player);
                }
                return ApiResult.Json(new TutorialUpdatePayload { Player = player, NewTutorialAvailable = changed && tutorial != Dalvodor.Siege.SharedDataDefinitions.Tutorial.None });
            }
        }

        /// <summary>
        /// Out of the tutorial a player holds the rules' starting hand: its cards, and its spells in
        /// the deck slots the tutorial hand leaves empty (a finished tutorial has filled them).
        /// </summary>
        static void GiveStartingHand(MetaRuleset rules, Player player)
        {
            foreach (int cardId in rules.StartingHand.Cards)
            {
                player.PlayerProgress.AddCard(cardId);
            }
            foreach (Deck deck in player.Decks)
            {
                for (int i = 0; i < deck.SpellCards.Length; i++)
                {
                    if (deck.SpellCards[i] == 0)
                    {
                        deck.SwapCardForCard(rules.StartingHand.SpellCards[i], i);
                    }
                }
            }
        }

        /// <summary>
        /// The first tutorial chest is the free chest, the second the medium one (what the
        /// tutorial's state checks expect in slot 0); each is given once.
        /// </summary>
        static ApiResult TutorialChest(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                int number = call.IntArg("number");
                int chestId = number == 1 ? (int)ChestRarity.Free : (int)ChestRarity.Medium;
                if ((number == 1 || number == 2) && state.meta.GetChestById(chestId) != null && !call.record.tutorialChestsAwarded.Contains(number))
                {
                    if (ServerState.AwardChest(player, chestId, player.PlayerProgress.Tier))
                    {
                        call.record.tutorialChestsAwarded.Add(number);
                    }
                }
                return ApiResult.Json(new APIPlayerPayload { Player = player });
            }
        }

        /// <summary>
        /// Once: the gems that open the chest now unlocking (the tutorial teaches opening with
        /// gems).
        /// </summary>
        static ApiResult TutorialGems(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                if (call.record.tutorialGemsAwarded)
                {
                    return ApiResult.Json(new TutorialGemsPayload { Succeeded = false, Player = player });
                }
                DateTime now = DateTime.UtcNow;
                ChestSlot chest = player.PlayerProgress.CurrentChests.FirstOrDefault(c => c != null && c.IsUnlocking)
                    ?? player.PlayerProgress.CurrentChests.FirstOrDefault(c => c != null);
                if (chest == null)
                {
                    chest = new ChestSlot { Rarity = state.meta.GetChestIDByName("Medium") };
                }
                int gems = chest.GemsToOpen(state.meta, player, now);
                player.PlayerProgress.Gems += gems;
                call.record.tutorialGemsAwarded = true;
                return ApiResult.Json(new TutorialGemsPayload { Succeeded = true, GemsAmount = gems, Player = player });
            }
        }

        /// <summary>
        /// Gives what the inbox entry carries (chests are opened at once) and removes it.
        /// </summary>
        static ApiResult RemoveInboxMessage(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                PlayerInboxEntry entry = player.Inbox.entries.FirstOrDefault(e => e.id == call.Arg("id"));
                if (entry == null)
                {
                    return ApiResult.Json(new RemoveInboxMessagePayload { Succeeded = false, ErrorMessage = "No such message", Player = player });
                }

                RemoveInboxMessagePayload payload = new RemoveInboxMessagePayload
                {
                    Succeeded = true,
                    GoldAwarded = entry.GoldAward,
                    GemsAwarded = entry.GemAward,
                    DustAwarded = entry.DustAward,
                    RunesAwarded = entry.RuneAward,
                    AchievementPayloads = new List<AchievementReportPayload>()
                };
                player.PlayerProgress.Gold += entry.GoldAward;
                player.PlayerProgress.Gems += entry.GemAward;
                player.PlayerProgress.CraftingDust += entry.DustAward;
                player.Season.RunePoints += entry.RuneAward;
                if (entry.ExperienceAward > 0)
                {
                    player.AddExperience(state.meta, entry.ExperienceAward);
                }

                if (entry.ChestAwards != null && entry.ChestAwards.Length > 0)
                {
                    payload.ChestPayloads = new List<ChestOpenPayload>();
                    for (int i = 0; i < entry.ChestAwards.Length; i++)
                    {
                        int tier = entry.ChestAwardTiers != null && i < entry.ChestAwardTiers.Length ? entry.ChestAwardTiers[i] : player.PlayerProgress.Tier;
                        payload.ChestPayloads.Add(ChestApi.Open(state, player, entry.ChestAwards[i], tier, 0));
                    }
                }
                if (entry.CardAwards != null && entry.CardAwards.Length > 0)
                {
                    payload.CardPayloads = new List<CardRewardObject>();
                    for (int i = 0; i < entry.CardAwards.Length; i++)
                    {
                        int quantity = entry.CardAwardQuantities != null && i < entry.CardAwardQuantities.Length ? entry.CardAwardQuantities[i] : 1;
                        payload.CardPayloads.Add(GiveCard(state, player, entry.CardAwards[i], quantity));
                    }
                }
                player.Inbox.entries.Remove(entry);
                payload.Player = player;
                return ApiResult.Json(payload);
            }
        }

        public static CardRewardObject GiveCard(ServerState state, Player player, int cardId, int quantity)
        {
            MetaCardRule rule = state.meta.GetCardRule(cardId);
            CardRewardObject reward = new CardRewardObject
            {
                CardId = cardId,
                Rarity = rule != null ? rule.Rarity : Rarity.Common,
                Quantity = quantity,
                NewCard = !player.HasCard(cardId)
            };
            Card card = player.GetCardById(cardId, true);
            card.Quantity += quantity;
            card.TotalReceived += quantity;
            return reward;
        }

        /// <summary>
        /// The day's card runs through the cards that drop in chests, one a day; the next three
        /// are up for tomorrow's vote.
        /// </summary>
        public static CardOfTheDayPayload CardOfTheDay(ServerState state, DateTime now)
        {
            List<int> cards = state.meta.Cards.Where(c => state.meta.DoesCardDropInChest(c.CardId, now)).Select(c => c.CardId).OrderBy(c => c).ToList();
            CardOfTheDayPayload payload = new CardOfTheDayPayload { TimeStamp = now };
            if (cards.Count == 0)
            {
                return payload;
            }
            int day = (int)(now.Date - new DateTime(2000, 1, 1)).TotalDays;
            payload.CardOfTheDay = cards[day % cards.Count];
            payload.CardsToVoteForTomorrow = new[] { cards[(day + 1) % cards.Count], cards[(day + 2) % cards.Count], cards[(day + 3) % cards.Count] };
            return payload;
        }
    }
}
