// Stand-in for the game's server: version check, login and sessions, rules, ping, telemetry, names, device and social links, public profiles.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class AccountApi
    {
        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("versioncheck3/{version}/{platform}/{passcode}", call => VersionCheck(state, call));
            router.Add("login/{version}/{platform}/{passcode}", call => Login(state, call));
            router.Add("clearsessiontoken/{session}", call => ClearSession(state, call));
            router.Add("usechinaroute", call => ApiResult.Json(new UseChinaRoutePayload { UseChinaRoute = false }));
            router.Add("values", call => ApiResult.Json(new[] { DateTime.UtcNow.ToString("o") }));
            router.Add("recorddeviceevent", call => DeviceEvent(state, call));
            router.Add("maintenance/trace/{token}/{header}", call => Trace(call));

            router.Add("metarules", call => ApiResult.Json(new MetaRulesPayload { metaRulesJSON = state.rules.metaJson, metaRulesHash = state.rules.metaHash }));
            router.Add("currentbattlerules", call => ApiResult.Json(new BattleRulesPayload { battleRulesJSON = state.rules.battleJson, battleRulesHash = state.rules.battleHash }));
            router.Add("battlerules/{version}", call => call.Arg("version") == state.rules.battle.RulesetVersion ? ApiResult.Json(state.rules.battleJson) : ApiResult.Error(404, "No battle rules " + call.Arg("version")));
            router.Add("currentchallenges", call => ApiResult.Json(new CurrentChallengesPayload
            {
                challengeRulesHash = state.rules.challengesHash,
                minPlayerLevel = state.rules.challenges.MinPlayerLevel,
                Challenges = state.rules.CurrentChallenges(DateTime.UtcNow)
            }));

            router.Add("player/{token}/ping", call => Ping(state, call));
            router.Add("player/{token}/setname", call => SetName(state, call));
            router.Add("player/{token}/updateattribution", call => Locked(state, () => { call.record.attributionData = call.Field("attributionData"); return ApiResult.Text("OK"); }));
            router.Add("player/{token}/updatepushtoken/{platform}", call => PushToken(state, call));
            router.Add("player/{token}/hasratedgame/{version}", call => Locked(state, () =>
            {
                call.player.Stats.LastRatedGame = DateTime.UtcNow;
                call.player.Stats.LastRatedVersion = call.Arg("version");
                return ApiResult.Text("OK");
            }));
            router.Add("player/{token}/generatedevicelink", call => GenerateDeviceLink(state, call));
            router.Add("player/{token}/linkdevicetoplayer/{code}", call => LinkDevice(state, call));
            router.Add("player/{token}/associatesocialidV2/{platform}", call => AssociateSocialId(state, call));
            router.Add("player/{token}/movesocialidtoplayer/{platform}", call => MoveSocialId(state, call));
            router.Add("player/{token}/linkdevicetoplayersocial/{platform}", call => LinkDeviceSocial(state, call));
            router.Add("publicprofile/{profileId}", call => PublicProfile(state, call));
        }

        public static ApiResult Locked(ServerState state, Func<ApiResult> work)
        {
            lock (state.sync)
            {
                return work();
            }
        }

        /// <summary>
        /// The passcode is the key of the status document; a client older than the build this
        /// server serves must update.
        /// </summary>
        static ApiResult VersionCheck(ServerState state, ApiCall call)
        {
            VersionCheckPayload payload = new VersionCheckPayload { updateURL = string.Empty, versionCanUpdateTo = state.clientVersion };
            Version asked, served;
            if (call.Arg("passcode") != state.passcode)
            {
                payload.status = VersionCeckStatus.PASSCODE_FAIL;
            }
            else if (!Version.TryParse(call.Arg("version"), out asked) || !Version.TryParse(state.clientVersion, out served))
            {
                payload.status = VersionCeckStatus.ERROR_CLIENT_STRING;
            }
            else if (asked < served)
            {
                payload.status = VersionCeckStatus.MUST_UPDATE;
            }
            else
            {
                payload.status = VersionCeckStatus.OKAY;
            }
            return ApiResult.Json(payload);
        }

        static ApiResult Login(ServerState state, ApiCall call)
        {
            if (call.Arg("passcode") != state.passcode)
            {
                return ApiResult.Json(new LoginPayload { LoginResult = "PASSCODE_FAIL" });
            }
            string deviceId = call.Field("deviceID");
            if (string.IsNullOrEmpty(deviceId))
            {
                return ApiResult.Json(new LoginPayload { LoginResult = "NO_DEVICE" });
            }

            lock (state.sync)
            {
                PlayerRecord record;
                if (!state.devices.TryGetValue(deviceId, out record))
                {
                    record = state.NewPlayer(deviceId);
                    Console.WriteLine("New player {0} for device {1}", record.player.id, deviceId);
                }
                Player player = record.player;
                DateTime now = DateTime.UtcNow;

                if (player.banDays > 0 && player.banStartDate.AddDays(player.banDays) > now)
                {
                    return ApiResult.Json(new LoginPayload { LoginResult = "BANNED", banDays = (int)Math.Ceiling((player.banStartDate.AddDays(player.banDays) - now).TotalDays) });
                }

                string token = state.StartSession(record);
                if (!player.AssociatedDeviceHashes.Contains(deviceId))
                {
                    player.AssociatedDeviceHashes.Add(deviceId);
                }
                player.AssociatedDevices[deviceId] = new DeviceAssociation
                {
                    DeviceModel = call.Field("deviceModel"),
                    PlatformName = call.Field("platform"),
                    OSVersion = call.Field("osVersion")
                };
                player.Stats.LastClientVersion = call.Arg("version");
                GiveDailyLoginReward(state, record, now);
                player.Stats.LastLogin = now;
                player.Stats.TotalGames = player.Stats.Wins + player.Stats.Losses;
                if (now >= player.Stats.NextWeeklyStatReset)
                {
                    player.Stats.WeeklyWins = 0;
                    player.Stats.WeeklyDonated = 0;
                    player.Stats.NextWeeklyStatReset = ServerState.NextWeekStart(now);
                }
                player.ProcessFreeChests(state.meta);
                StoreApi.RotateIfDue(state, record, now);

                ClanRecord clan = null;
                if (player.ClanID != null)
                {
                    state.clans.TryGetValue(player.ClanID, out clan);
                }

                return ApiResult.Json(new LoginPayload
                {
                    Player = player,
                    sessionToken = token,
                    activeBattleToken = state.relay.ActiveBattleToken(player.id),
                    LoginResult = "OK",
                    playerClan = clan != null ? clan.clan : null,
                    processedActions = new List<ProcessedAction>()
                });
            }
        }

        /// <summary>
        /// The first login of a day puts that day's reward of the login streak in the inbox; a day
        /// missed starts the streak again.
        /// </summary>
        static void GiveDailyLoginReward(ServerState state, PlayerRecord record, DateTime now)
        {
            List<LoginDayReward> rewards = state.meta.ConsecutiveLoginDayRewards;
            Player player = record.player;
            DateTime lastDay = player.Stats.LastLogin.Date;
            if (rewards == null || rewards.Count == 0 || lastDay == now.Date)
            {
                return;
            }

            record.loginStreak = lastDay == now.Date.AddDays(-1) ? record.loginStreak + 1 : 0;
            int day = record.loginStreak % rewards.Count;
            LoginDayReward reward = rewards[day];
            player.Inbox.entries.Add(new PlayerInboxEntry
            {
                id = Guid.NewGuid().ToString("N"),
                EntryType = InboxEntryType.DailyLoginBonus,
                Created = now,
                DayAward = day,
                GoldAward = reward.GoldAward,
                GemAward = reward.GemAward,
                DustAward = reward.DustAward,
                RuneAward = reward.RuneAward,
                ChestAwards = reward.ChestAward > 0 ? new[] { reward.ChestAward } : new int[0],
                ChestAwardTiers = reward.ChestAward > 0 ? new[] { player.PlayerProgress.Tier } : new int[0],
                CardAwards = reward.CardAward > 0 ? new[] { reward.CardAward } : new int[0],
                CardAwardQuantities = reward.CardAward > 0 ? new[] { reward.CardQuantity } : new int[0]
            });
        }

        static ApiResult ClearSession(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                PlayerRecord record;
                if (state.sessions.TryGetValue(call.Arg("session"), out record))
                {
                    state.sessions.Remove(call.Arg("session"));
                    record.sessionToken = null;
                }
            }
            return ApiResult.Text("OK");
        }

        static ApiResult DeviceEvent(ServerState state, ApiCall call)
        {
            DeviceEvent deviceEvent = JsonConvert.DeserializeObject<DeviceEvent>(call.Field("deviceEvent") ?? "null");
            if (deviceEvent == null)
            {
                return ApiResult.Error(400, "No deviceEvent");
            }
            Console.WriteLine("Device event {0} from {1} (run {2})", deviceEvent.EventName, deviceEvent.DeviceIDHash, deviceEvent.RunNumber);
            lock (state.sync)
            {
                PlayerRecord record;
                if (deviceEvent.DeviceIDHash != null && state.devices.TryGetValue(deviceEvent.DeviceIDHash, out record))
                {
                    record.deviceEvents++;
                }
            }
            return ApiResult.Text("OK");
        }

        static ApiResult Trace(ApiCall call)
        {
            Console.WriteLine("Client trace [{0}]: {1}", call.Arg("header"), call.Field("message"));
            return ApiResult.Text("OK");
        }

        /// <summary>
        /// The server clock, and what the client should fetch again: the shop once its rotation is
        /// due, the free chests once one has come, the action queue once others did something for
        /// this player.
        /// </summary>
        static ApiResult Ping(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                DateTime now = DateTime.UtcNow;
                int freeChests = player.FreeChestCount;
                player.ProcessFreeChests(state.meta);
                return ApiResult.Json(new ServerPingPayload
                {
                    ServerDateTime = now,
                    CheckStoreContent = now >= player.StoreContents.NextStoreRotation,
                    CheckFreeChests = player.FreeChestCount != freeChests,
                    CheckChampionChests = player.ChampionChestCount > 0,
                    CheckActionQueue = call.record.processedActions.Count > 0,
                    CheckChallenges = call.player.ChallengeState.ChallengeId != null,
                    CheckChallengeRules = false
                });
            }
        }

        static ApiResult SetName(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                string name = call.Field("name") ?? string.Empty;
                string error;
                bool taken = state.players.Values.Any(r => r != call.record && string.Equals(r.player.DisplayName, name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (taken)
                {
                    return ApiResult.Json(new SetNamePayload { Succeeded = false, errorCode = "NameTaken", Player = call.player });
                }
                bool succeeded = call.player.SetPlayerName(name, out error);
                return ApiResult.Json(new SetNamePayload { Succeeded = succeeded, errorCode = error, Player = call.player });
            }
        }

        static ApiResult PushToken(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                string token = call.Field("pushToken");
                call.record.pushToken = token;
                if (call.Arg("platform") == "iOS")
                {
                    call.player.iOSPushToken = token;
                }
                else
                {
                    call.player.GcmRegistrationID = token;
                }
                return ApiResult.Json(call.player);
            }
        }

        static ApiResult GenerateDeviceLink(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                foreach (var old in state.linkCodes.Where(e => e.Value == call.record).ToList())
                {
                    state.linkCodes.Remove(old.Key);
                }
                string code;
                do
                {
                    code = state.random.Next(0, 1000000).ToString("D6");
                }
                while (state.linkCodes.ContainsKey(code));
                state.linkCodes[code] = call.record;
                return ApiResult.Text(code);
            }
        }

        /// <summary>
        /// This device becomes the player's that made the code; the code is used up.
        /// </summary>
        static ApiResult LinkDevice(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                PlayerRecord target;
                string deviceId = call.Field("deviceID");
                if (!state.linkCodes.TryGetValue(call.Arg("code"), out target) || string.IsNullOrEmpty(deviceId))
                {
                    return ApiResult.Text("InvalidCode");
                }
                if (target == call.record)
                {
                    return ApiResult.Text("SamePlayer");
                }
                state.linkCodes.Remove(call.Arg("code"));
                MoveDevice(state, call.record, target, deviceId, call);
                return ApiResult.Text("OK");
            }
        }

        static void MoveDevice(ServerState state, PlayerRecord from, PlayerRecord to, string deviceId, ApiCall call)
        {
            state.devices[deviceId] = to;
            from.player.AssociatedDeviceHashes.Remove(deviceId);
            from.player.AssociatedDevices.Remove(deviceId);
            if (!to.player.AssociatedDeviceHashes.Contains(deviceId))
            {
                to.player.AssociatedDeviceHashes.Add(deviceId);
            }
            to.player.AssociatedDevices[deviceId] = new DeviceAssociation
            {
                DeviceModel = call.Field("deviceModel"),
                PlatformName = call.Field("platform"),
                OSVersion = call.Field("osVersion")
            };
            if (from.sessionToken != null)
            {
                state.sessions.Remove(from.sessionToken);
                from.sessionToken = null;
            }
        }

        static string SocialKey(ApiCall call)
        {
            return call.Arg("platform") + ":" + call.Field("socialID");
        }

        static ApiResult AssociateSocialId(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                if (string.IsNullOrEmpty(call.Field("socialID")))
                {
                    return ApiResult.Json(new AssociateSocialIDPayload { ReturnCode = "NoSocialID", Player = call.player });
                }
                string key = SocialKey(call);
                PlayerRecord owner;
                if (state.socialIds.TryGetValue(key, out owner) && owner != call.record)
                {
                    return ApiResult.Json(new AssociateSocialIDPayload
                    {
                        ReturnCode = "AlreadyAssociated",
                        OtherPlayerName = owner.player.DisplayName,
                        OtherPlayerLevel = owner.player.DisplayLevel(),
                        OtherPlayerTier = owner.player.DisplayTier(),
                        Player = call.player
                    });
                }
                string platformPrefix = call.Arg("platform") + ":";
                if (state.socialIds.Any(e => e.Value == call.record && e.Key.StartsWith(platformPrefix) && e.Key != key))
                {
                    return ApiResult.Json(new AssociateSocialIDPayload { ReturnCode = "CrossLinkNotAllowed", Player = call.player });
                }
                state.socialIds[key] = call.record;
                return ApiResult.Json(new AssociateSocialIDPayload { ReturnCode = "Associated", Player = call.player });
            }
        }

        static ApiResult MoveSocialId(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                string key = SocialKey(call);
                foreach (var old in state.socialIds.Where(e => e.Value == call.record && e.Key.StartsWith(call.Arg("platform") + ":")).ToList())
                {
                    state.socialIds.Remove(old.Key);
                }
                state.socialIds[key] = call.record;
                return ApiResult.Json(call.player);
            }
        }

        static ApiResult LinkDeviceSocial(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                PlayerRecord owner;
                string deviceId = call.Field("deviceID");
                if (!state.socialIds.TryGetValue(SocialKey(call), out owner) || string.IsNullOrEmpty(deviceId))
                {
                    return ApiResult.Text("NotAssociated");
                }
                if (owner == call.record)
                {
                    return ApiResult.Text("OK");
                }
                if (state.IsOnline(owner))
                {
                    return ApiResult.Text("OtherPlayerLoggedIn");
                }
                MoveDevice(state, call.record, owner, deviceId, call);
                return ApiResult.Text("OK");
            }
        }

        static ApiResult PublicProfile(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                PlayerRecord record = state.PlayerByProfileId(call.Arg("profileId"));
                if (record == null)
                {
                    return ApiResult.Error(404, "No such profile");
                }
                return ApiResult.Json(Profile(state, record.player));
            }
        }

        /// <summary>
        /// The public view of a player with the clan's crest.
        /// </summary>
        public static PlayerProfile Profile(ServerState state, Player player)
        {
            PlayerProfile profile = player.GetPlayerProfile(state.meta);
            ClanRecord clan;
            if (player.ClanID != null && state.clans.TryGetValue(player.ClanID, out clan))
            {
                profile.ClanIcon = clan.clan.Icon;
                profile.ClanBackground = clan.clan.Background;
                profile.ClanBorder = clan.clan.Border;
            }
            return profile;
        }
    }
}
