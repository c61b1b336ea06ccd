// Stand-in for the game's server: battle tokens and matchmaking, match rewards, replays (headers and logs), leaderboards.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class BattleApi
    {
        /// <summary>
        /// Seconds between the client's requests to widen the search for an opponent.
        /// </summary>
        const int increaseRangeInterval = 10;
        const int leaderboardLength = 100;
        const int headerCount = 25;
        const int featuredCount = 10;

        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("player/{token}/joinbattle/{runeId}", call => JoinBattle(state, call, false));
            router.Add("player/{token}/joinchallengebattle/{runeId}", call => JoinBattle(state, call, true));
            router.Add("player/{token}/joinchallenge/{challengeId}", call => JoinChallenge(state, call));
            router.Add("player/{token}/leavechallenge", call => LeaveChallenge(state, call));
            router.Add("player/{token}/joinfriendlybattle/{challengeId}/{runeId}", call => JoinBattle(state, call, false));
            router.Add("player/{token}/increasematchmaking/{battleToken}/{count}", call => IncreaseMatchmaking(state, call));
            router.Add("player/{token}/cancelbattle/{battleToken}", call => CancelBattle(state, call));
            router.Add("player/{token}/getmatchreward/{bracket}/{matchGuid}", call => MatchReward(state, call));

            router.Add("getplayerbattleheaders/{profileId}", call => AccountApi.Locked(state, () => ApiResult.Json(HeadersWithFeatured(state, call.Arg("profileId")))));
            router.Add("getplayerbattleheaderscount/{profileId}/{max}/{version}", call => AccountApi.Locked(state, () =>
                string.IsNullOrEmpty(call.Field("secretKey"))
                    ? ApiResult.Error(403, "No key")
                    : ApiResult.Json(Headers(state, call.Arg("profileId"), Math.Max(0, call.IntArg("max"))))));
            router.Add("getbattleheader/{guid}", call => AccountApi.Locked(state, () =>
            {
                BattleLog log;
                return state.battleLogs.TryGetValue(call.Arg("guid"), out log) ? ApiResult.Json(log.header) : ApiResult.Error(404, "No such battle");
            }));
            router.Add("getbattlelog/{guid}", call => AccountApi.Locked(state, () =>
            {
                BattleLog log;
                return state.battleLogs.TryGetValue(call.Arg("guid"), out log) ? ApiResult.Json(log) : ApiResult.Error(404, "No such battle");
            }));

            router.Add("leaderboards/lastseason", call => ApiResult.Json(new JArray()));
            router.Add("leaderboards/friends/{token}", call => FriendsLeaderboard(state, call));
            router.Add("leaderboards/{view}/{filter}/{code}", call => Leaderboard(state, call));
        }

        static ApiResult JoinBattle(ServerState state, ApiCall call, bool challenge)
        {
            lock (state.sync)
            {
                Player player = call.player;
                DateTime now = DateTime.UtcNow;
                string challengeId = null;
                if (challenge)
                {
                    ChallengeState run = player.ChallengeState;
                    ChallengeRule current = run.ChallengeId != null ? state.rules.challenges.FindChallenge(run.ChallengeId) : null;
                    if (current == null || now >= current.EndDate)
                    {
                        return ApiResult.Error(409, "Not on a challenge run");
                    }
                    if (current.IsRunOver(run.Wins, run.Losses))
                    {
                        return ApiResult.Error(409, "The challenge run is over: its chest waits");
                    }
                    challengeId = current.Id;
                }

                PlayerProfile profile = AccountApi.Profile(state, player);
                if (profile.ActiveDeck == null || profile.ActiveDeck.TroopCards.Any(c => c == null))
                {
                    return ApiResult.Error(409, "The current deck holds a card the player does not own");
                }
                string friendlyBattleId = call.Arg("challengeId");
                if (friendlyBattleId != null)
                {
                    string refusal = ClanApi.JoinFriendlyBattle(state, player, friendlyBattleId);
                    if (refusal != null)
                    {
                        return ApiResult.Error(409, refusal);
                    }
                }
                int runeId = call.IntArg("runeId");
                MetaRuneRule runeRule = runeId > 0 ? state.meta.GetRuneRule(runeId) : null;
                if (runeRule != null && player.IsRuneReady(state.meta, runeRule, runeId, now))
                {
                    profile.ActiveDeck.RuneId = runeId;
                    profile.ActiveDeck.RuneLevel = player.GetRuneLevel(runeId);
                }

                BattleRelay.Ticket ticket = state.relay.CreateTicket(call.record, profile, challengeId, friendlyBattleId);
                return ApiResult.Json(TokenPayload(state, ticket));
            }
        }

        static ApiResult JoinChallenge(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                int fee;
                string refusal = EnterChallenge(state, call.player, call.Arg("challengeId"), DateTime.UtcNow, out fee);
                return ApiResult.Json(new JoinChallengePayload { Succeeded = refusal == null, EntryFee = fee, ErrorMessage = refusal, Player = call.player });
            }
        }

        /// <summary>
        /// A player not on a run of an open challenge enters the open challenge named, paying its
        /// gem entry fee unless the first entry is free. Null when the player entered, else why
        /// not.
        /// </summary>
        static string EnterChallenge(ServerState state, Player player, string challengeId, DateTime now, out int fee)
        {
            fee = 0;
            ChallengeRule current = player.ChallengeState.ChallengeId != null ? state.rules.challenges.FindChallenge(player.ChallengeState.ChallengeId) : null;
            if (current != null && now < current.EndDate)
            {
                return "Already on a challenge run";
            }
            if (player.DisplayLevel() < state.rules.challenges.MinPlayerLevel)
            {
                return "Challenges open at level " + state.rules.challenges.MinPlayerLevel;
            }
            ChallengeRule challenge = state.rules.CurrentChallenges(now).FirstOrDefault(c => c.Id == challengeId);
            if (challenge == null)
            {
                return "No open challenge";
            }
            int entries;
            player.ChallengeHistory.ChallengeEntryCount.TryGetValue(challenge.Id, out entries);
            fee = challenge.FirstEntryFree && entries == 0 ? 0 : challenge.GemEntryFee;
            if (player.PlayerProgress.Gems < fee)
            {
                return "Not enough gems for the entry fee";
            }
            player.PlayerProgress.Gems -= fee;
            player.ChallengeHistory.ChallengeEntryCount[challenge.Id] = entries + 1;
            player.ChallengeState = new ChallengeState { ChallengeId = challenge.Id };
            return null;
        }

        /// <summary>
        /// Ends the player's run without its chest.
        /// </summary>
        static ApiResult LeaveChallenge(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                if (player.ChallengeState.ChallengeId == null)
                {
                    return ApiResult.Json(new LeaveChallengePayload { ErrorMessage = "Not on a challenge run", Player = player });
                }
                player.ChallengeState = new ChallengeState();
                return ApiResult.Json(new LeaveChallengePayload { Succeeded = true, Player = player });
            }
        }

        static BattleTokenPayload TokenPayload(ServerState state, BattleRelay.Ticket ticket)
        {
            return new BattleTokenPayload
            {
                battleToken = ticket.token,
                increaseRangeRequestInterval = increaseRangeInterval,
                isCancelable = ticket.match == null,
                relayAddress = "127.0.0.1",
                relayPort = state.relay.port
            };
        }

        static ApiResult IncreaseMatchmaking(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                BattleRelay.Ticket ticket = state.relay.FindTicket(call.Arg("battleToken"));
                if (ticket == null || ticket.record != call.record)
                {
                    return ApiResult.Error(404, "No such battle token");
                }
                ticket.increaseCount = Math.Max(ticket.increaseCount, call.IntArg("count"));
                return ApiResult.Json(TokenPayload(state, ticket));
            }
        }

        static ApiResult CancelBattle(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                BattleRelay.Ticket ticket = state.relay.FindTicket(call.Arg("battleToken"));
                if (ticket == null || ticket.record != call.record)
                {
                    return ApiResult.Json(new GenericResultPayload { Succeeded = false, ErrorMessage = "No such battle token" });
                }
                bool cancelled = state.relay.Cancel(ticket);
                return ApiResult.Json(new GenericResultPayload { Succeeded = cancelled, ErrorMessage = cancelled ? null : "The battle has begun" });
            }
        }

        static ApiResult MatchReward(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                BattleRelay.Match match = state.relay.FindMatch(call.Arg("matchGuid"));
                if (match == null || !match.players.Any(t => t.record == call.record))
                {
                    return ApiResult.Error(404, "No such match for this player");
                }
                state.relay.SettleUnfinished(match);
                PlayerBattleRewardPayload payload;
                if (!match.rewards.TryGetValue(call.player.id, out payload))
                {
                    payload = new PlayerBattleRewardPayload { achievementPayloads = new List<AchievementReportPayload>() };
                }
                payload.Player = call.player;
                return ApiResult.Json(payload);
            }
        }

        /// <summary>
        /// The match's rewards, through the shared rules. A ranked battle: victory points, gold by
        /// destruction and tier up to the daily limit, the next chest of the chest rotation for a
        /// win, and the destruction points as shields for the clan chest. A challenge battle: the
        /// run's wins and losses and its one-time rewards (the run's chest comes with
        /// openchallengechest). A friendly battle: neither. All: the stats and the rune cooldown.
        /// </summary>
        public static void Settle(ServerState state, BattleRelay.Match match)
        {
            MetaRuleset meta = state.meta;
            NetworkMessage.CompletionInfo result = match.result;
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < 2; i++)
            {
                BattleRelay.Ticket ticket = match.players[i];
                PlayerRecord record = ticket.record;
                Player player = record.player;
                bool won = result.winner == (i == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1);
                bool lost = result.winner == (i == 0 ? WinningPlayer.Player1 : WinningPlayer.Player0);
                int destruction = result.playerDestructionPoints[i];
                PlayerBattleRewardPayload payload = new PlayerBattleRewardPayload
                {
                    PlayerWon = won,
                    DestructionPoints = destruction,
                    achievementPayloads = new List<AchievementReportPayload>()
                };

                bool friendly = ticket.friendlyBattleId != null;
                bool ranked = ticket.challengeId == null && !friendly;
                if (ranked)
                {
                    int points = won ? meta.VictoryPointRewardRuleset.WinVictoryPoints : lost && player.PlayerProgress.Tier >= meta.TierLossThreshold ? -meta.VictoryPointRewardRuleset.LossVictoryPoints : 0;
                    int before = player.PlayerProgress.VictoryPoints;
                    payload.TierChanged = player.AddVictoryPoints(meta, new ServerRuleset(), points);
                    payload.VictoryPoints = player.PlayerProgress.VictoryPoints - before;
                    match.header.playerVictoryPointDelta[i] = payload.VictoryPoints;
                    ClanApi.AddChestShields(state, player, destruction, now);
                }
                else if (!friendly)
                {
                    SettleChallenge(state, player, ticket.challengeId, won, lost, payload);
                }

                if (record.goldBattlesDay != now.Date)
                {
                    record.goldBattlesDay = now.Date;
                    record.goldBattles = 0;
                }
                List<int>[] goldTable = meta.GoldRewardForDestructionByTier;
                if (ranked && destruction > 0 && goldTable != null && goldTable.Length > 0 && record.goldBattles < meta.MaximumDailyGoldRewardedBattles)
                {
                    List<int> byDestruction = goldTable[Math.Min(player.PlayerProgress.Tier, goldTable.Length - 1)];
                    payload.GoldAward = byDestruction[Math.Min(destruction, byDestruction.Count) - 1];
                    player.PlayerProgress.Gold += payload.GoldAward;
                    record.goldBattles++;
                }

                if (won && ranked)
                {
                    List<int> rotation = meta.ChestRewardRuleset.ChestRotation;
                    if (rotation != null && rotation.Count > 0)
                    {
                        int chestId = rotation[player.Stats.Wins % rotation.Count];
                        if (ServerState.AwardChest(player, chestId, player.PlayerProgress.Tier))
                        {
                            payload.Chest = player.PlayerProgress.CurrentChests.Last(c => c != null && c.Rarity == chestId);
                        }
                    }
                }
                if (won)
                {
                    player.Stats.Wins++;
                    player.Stats.WeeklyWins++;
                    player.Stats.CurrentWinStreak++;
                }
                else if (lost)
                {
                    player.Stats.Losses++;
                    player.Stats.CurrentWinStreak = 0;
                }
                player.Stats.AlltimeBattles++;
                player.Stats.TotalGames = player.Stats.Wins + player.Stats.Losses;

                if (result.playerUsedRune[i] && match.header.players[i].ActiveDeck != null)
                {
                    RuneStat rune = player.Season.Runes.FirstOrDefault(r => r.RuneId == match.header.players[i].ActiveDeck.RuneId);
                    if (rune != null)
                    {
                        rune.LastUsed = now;
                        rune.CooldownBoosted = false;
                    }
                }

                record.battleGuids.Add(match.guid);
                match.rewards[player.id] = payload;
            }
        }

        static void SettleChallenge(ServerState state, Player player, string challengeId, bool won, bool lost, PlayerBattleRewardPayload payload)
        {
            ChallengeRule rule = state.rules.challenges.FindChallenge(challengeId);
            ChallengeState run = player.ChallengeState;
            if (rule == null || run.ChallengeId != challengeId)
            {
                return;
            }
            if (won)
            {
                run.Wins++;
            }
            else if (lost)
            {
                run.Losses++;
            }
            payload.ChallengeCompleted = rule.IsRunOver(run.Wins, run.Losses);

            GenericRewardPayload rewards = new GenericRewardPayload
            {
                ChestPayloads = new List<ChestOpenPayload>(),
                CardPayloads = new List<CardRewardObject>(),
                AchievementPayloads = new List<AchievementReportPayload>()
            };
            for (int i = 0; i < rule.OneTimeRewards.Count; i++)
            {
                OneTimeChallengeRewardRule reward = rule.OneTimeRewards[i];
                string key = challengeId + ":" + i;
                if (!won || run.Wins != reward.WinsRequired || player.ChallengeHistory.ClaimedChallengeRewards.Contains(key))
                {
                    continue;
                }
                player.ChallengeHistory.ClaimedChallengeRewards.Add(key);
                player.PlayerProgress.Gold += reward.GoldAward;
                player.PlayerProgress.Gems += reward.GemAward;
                player.PlayerProgress.CraftingDust += reward.DustAward;
                rewards.GoldAwarded += reward.GoldAward;
                rewards.GemsAwarded += reward.GemAward;
                rewards.DustAwarded += reward.DustAward;
                foreach (GenericChestAward chest in reward.ChestAwards)
                {
                    rewards.ChestPayloads.Add(ChestApi.Open(state, player, chest.ChestId, chest.UsePlayerTier ? player.PlayerProgress.Tier : chest.ChestTier, 0));
                }
                foreach (var card in reward.CardAward)
                {
                    rewards.CardPayloads.Add(PlayerApi.GiveCard(state, player, card.Key, card.Value));
                }
            }
            if (rewards.GoldAwarded > 0 || rewards.GemsAwarded > 0 || rewards.DustAwarded > 0 || rewards.ChestPayloads.Count > 0 || rewards.CardPayloads.Count > 0)
            {
                rewards.Player = player;
                payload.ChallengeRewards = rewards;
            }
        }

        /// <summary>
        /// The player's battles, then the most recent battles of other players for the featured
        /// replays.
        /// </summary>
        static List<BattleHeader> HeadersWithFeatured(ServerState state, string profileId)
        {
            List<BattleHeader> headers = Headers(state, profileId, headerCount);
            headers.AddRange(state.battleLogs.Values
                .Select(l => l.header)
                .Where(h => h.players != null && !headers.Contains(h))
                .OrderByDescending(h => h.matchTime)
                .Take(featuredCount));
            return headers;
        }

        static List<BattleHeader> Headers(ServerState state, string profileId, int max)
        {
            return state.battleLogs.Values
                .Where(l => l.header.players != null && l.header.players.Any(p => p != null && p.PlayerProfileID == profileId))
                .OrderByDescending(l => l.header.matchTime)
                .Take(max)
                .Select(l => l.header)
                .ToList();
        }

        static ApiResult Leaderboard(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                LeaderboardView view = (LeaderboardView)call.IntArg("view");
                LeaderboardFilter filter = (LeaderboardFilter)call.IntArg("filter");
                string code = call.Arg("code");
                if (view == LeaderboardView.Clans)
                {
                    IEnumerable<Clan> clans = state.clans.Values.Select(r => r.clan);
                    if (code != "null" && (filter == LeaderboardFilter.Country || filter == LeaderboardFilter.Regional))
                    {
                        clans = clans.Where(c => c.Location == code);
                    }
                    return ApiResult.Json(ClanRanking(state, clans));
                }
                if (view != LeaderboardView.Players)
                {
                    return ApiResult.Error(404, "No such leaderboard");
                }
                IEnumerable<PlayerRecord> players = state.players.Values;
                if (filter == LeaderboardFilter.Country && code != "null")
                {
                    players = players.Where(r => r.player.Info != null && r.player.Info.CountryCode == code);
                }
                else if (filter == LeaderboardFilter.Regional && code != "null")
                {
                    players = players.Where(r => r.player.Info != null && r.player.Info.ContinentCode == code);
                }
                return ApiResult.Json(Ranking(state, players));
            }
        }

        /// <summary>
        /// Clans by their score, each row as the leaderboard reads it.
        /// </summary>
        static JArray ClanRanking(ServerState state, IEnumerable<Clan> clans)
        {
            JArray ranking = new JArray();
            int rank = 1;
            foreach (var entry in clans.Select(c => new { clan = c, score = ClanApi.ClanScore(state, c) }).OrderByDescending(e => e.score).ThenBy(e => e.clan.Name).Take(leaderboardLength))
            {
                ranking.Add(new JObject { { "id", entry.clan.id }, { "name", entry.clan.Name }, { "victoryPoints", entry.score }, { "Rank", rank++ } });
            }
            return ranking;
        }

        /// <summary>
        /// The player and the players whose social ids are in the friends list.
        /// </summary>
        static ApiResult FriendsLeaderboard(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                HashSet<string> friends = new HashSet<string>(JsonConvert.DeserializeObject<List<string>>(call.Field("friends") ?? "[]") ?? new List<string>());
                HashSet<PlayerRecord> players = new HashSet<PlayerRecord> { call.record };
                foreach (var social in state.socialIds)
                {
                    if (friends.Contains(social.Key.Substring(social.Key.IndexOf(':') + 1)))
                    {
                        players.Add(social.Value);
                    }
                }
                return ApiResult.Json(Ranking(state, players));
            }
        }

        static JArray Ranking(ServerState state, IEnumerable<PlayerRecord> players)
        {
            JArray ranking = new JArray();
            int rank = 1;
            foreach (PlayerRecord record in players.OrderByDescending(r => r.player.PlayerProgress.VictoryPoints).ThenBy(r => r.player.DisplayName).Take(leaderboardLength))
            {
                JObject entry = JObject.FromObject(AccountApi.Profile(state, record.player));
                entry["PublicProfileID"] = record.player.PublicProfileID;
                entry["Rank"] = rank++;
                ranking.Add(entry);
            }
            return ranking;
        }
    }
}
