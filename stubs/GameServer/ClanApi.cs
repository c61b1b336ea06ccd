// Stand-in for the game's server: clans (create, join, info, search, rune points, the clan chest, friendly battle challenges), their chat (send, history, long poll) and the card donations between members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class ClanApi
    {
        /// <summary>
        /// Below the client's 20 s request lifetime.
        /// </summary>
        static readonly TimeSpan longPoll = TimeSpan.FromSeconds(15);
        const int historyLength = 50;
        const int searchLength = 50;

        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("clans/createclan/{token}", call => CreateClan(state, call));
            router.Add("clans/joinclan/{clanId}/{token}", call => JoinClan(state, call));
            router.Add("clans/claninfo/{clanId}/{token}", call => ClanInfo(state, call));
            router.Add("clans/searchclans/{token}", call => SearchClans(state, call));
            router.Add("clans/clanchathistory/{token}", call => AccountApi.Locked(state, () =>
            {
                ClanRecord clan = ClanOf(state, call.player);
                List<ClanMessage> history = clan == null ? new List<ClanMessage>() : clan.messages.Where(ClanMessage.IsPersistentMessage).Reverse().Take(historyLength).Reverse().ToList();
                return ApiResult.Json(new ClanChatPayload { chatMessages = history });
            }));
            router.Add("clans/clanchat/{token}", call => ClanChat(state, call));
            router.Add("clans/sendmessage/{token}", call => SendMessage(state, call));
        }

        static ClanRecord ClanOf(ServerState state, Player player)
        {
            ClanRecord clan;
            return player.ClanID != null && state.clans.TryGetValue(player.ClanID, out clan) ? clan : null;
        }

        static ApiResult CreateClan(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                CreateClanPayload payload = new CreateClanPayload { Player = player };
                string name = (call.Field("clanName") ?? string.Empty).Trim();
                ClanRuleset rules = state.meta.clanRuleset;
                if (player.ClanID != null)
                {
                    payload.Error = "AlreadyInClan";
                    return ApiResult.Json(payload);
                }
                if (name.Length < 3 || state.clans.Values.Any(c => string.Equals(c.clan.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    payload.Error = name.Length < 3 ? "ClanNameLength" : "ClanNameTaken";
                    return ApiResult.Json(payload);
                }

                int cost = rules != null ? rules.creationGoldCost : 0;
                PlayerProgress progress = player.PlayerProgress;
                if (progress.Gold >= cost)
                {
                    progress.Gold -= cost;
                }
                else
                {
                    int gems = state.meta.StoreRules.GemsRequiredForGoldBalance(cost, progress);
                    if (!string.Equals(call.Field("useGems"), "true", StringComparison.OrdinalIgnoreCase) || progress.Gems < gems)
                    {
                        payload.Error = "NotEnoughGold";
                        return ApiResult.Json(payload);
                    }
                    progress.Gems -= gems;
                    progress.Gold = 0;
                }

                Clan clan = new Clan
                {
                    id = Guid.NewGuid().ToString("N"),
                    Version = 1,
                    Name = name,
                    Description = call.Field("clanDesc"),
                    Location = call.Field("location"),
                    Icon = ParseInt(call.Field("icon")),
                    Background = ParseInt(call.Field("background")),
                    Border = ParseInt(call.Field("border")),
                    MinimumTier = ParseInt(call.Field("minTier")),
                    CreationDate = DateTime.UtcNow,
                    ClanTag = "#" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper(),
                    RandomizationNumber = state.random.Next()
                };
                ClanLocationType locationType;
                if (Enum.TryParse(call.Field("locationType"), out locationType))
                {
                    clan.LocationType = locationType;
                }
                ClanRecruitmentType recruitment;
                if (Enum.TryParse(call.Field("recruitment"), out recruitment))
                {
                    clan.Recruitment = recruitment;
                }
                clan.Season.SeasonId = player.Season.SeasonId;
                state.clans[clan.id] = new ClanRecord { clan = clan };
                AddMember(state, clan, player, ClanRank.Clanmaster);

                payload.Clan = clan;
                payload.Succeeded = true;
                return ApiResult.Json(payload);
            }
        }

        static void AddMember(ServerState state, Clan clan, Player player, ClanRank rank)
        {
            clan.Members[player.PublicProfileID] = rank;
            clan.MemberData.Add(new MemberData { PublicProfileId = player.PublicProfileID });
            clan.InvitedPlayers.Remove(player.PublicProfileID);
            clan.Score = ClanScore(state, clan);
            player.ClanID = clan.id;
            player.ClanName = clan.Name;
            player.ClanJoinDate = DateTime.UtcNow;
            Post(state, clan, new ClanMessage { messageType = ClanMessageType.PlayerUpdated, InitiatingPlayer = player.PublicProfileID, PlayerName = player.DisplayName, TargetPlayerId = player.PublicProfileID, InitiatingPlayerRank = rank });
        }

        static void RemoveMember(ServerState state, Clan clan, string publicProfileId)
        {
            clan.Members.Remove(publicProfileId);
            clan.MemberData.RemoveAll(m => m.PublicProfileId == publicProfileId);
            PlayerRecord member = state.PlayerByProfileId(publicProfileId);
            if (member != null)
            {
                member.player.ClanID = null;
                member.player.ClanName = null;
            }
            clan.Score = ClanScore(state, clan);
        }

        /// <summary>
        /// The sum of the members' victory points.
        /// </summary>
        public static int ClanScore(ServerState state, Clan clan)
        {
            int score = 0;
            foreach (string id in clan.Members.Keys)
            {
                PlayerRecord member = state.PlayerByProfileId(id);
                if (member != null)
                {
                    score += member.player.PlayerProgress.VictoryPoints;
                }
            }
            return score;
        }

        static ApiResult JoinClan(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                ClanRecord record;
                if (!state.clans.TryGetValue(call.Arg("clanId"), out record))
                {
                    return ApiResult.Error(404, "No such clan");
                }
                Clan clan = record.clan;
                JoinClanPayload payload = new JoinClanPayload { Player = player, Clan = clan };
                int maxMembers = state.meta.clanRuleset != null ? state.meta.clanRuleset.maxMembers : int.MaxValue;
                if (clan.Members.ContainsKey(player.PublicProfileID))
                {
                    payload.result = JoinClanRequestResult.Okay;
                }
                else if (clan.MemberCount >= maxMembers)
                {
                    payload.result = JoinClanRequestResult.ClanFull;
                }
                else if (player.PlayerProgress.Tier < clan.MinimumTier && !clan.InvitedPlayers.Contains(player.PublicProfileID))
                {
                    payload.result = JoinClanRequestResult.NotMinimumTier;
                }
                else
                {
                    ClanRecord old = ClanOf(state, player);
                    if (old != null)
                    {
                        RemoveMember(state, old.clan, player.PublicProfileID);
                    }
                    AddMember(state, clan, player, ClanRank.Member);
                    payload.result = JoinClanRequestResult.Okay;
                }
                return ApiResult.Json(payload);
            }
        }

        static ApiResult ClanInfo(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                ClanRecord record;
                if (!state.clans.TryGetValue(call.Arg("clanId"), out record))
                {
                    return ApiResult.Error(404, "No such clan");
                }
                List<PlayerProfile> members = new List<PlayerProfile>();
                List<string> online = new List<string>();
                foreach (string id in record.clan.Members.Keys)
                {
                    PlayerRecord member = state.PlayerByProfileId(id);
                    if (member == null)
                    {
                        continue;
                    }
                    members.Add(AccountApi.Profile(state, member.player));
                    if (state.IsOnline(member))
                    {
                        online.Add(id);
                    }
                }
                return ApiResult.Json(new ClanInfoPayload
                {
                    clan = record.clan,
                    members = members,
                    onlineMemberIds = online,
                    onlineCount = online.Count,
                    timeCreated = record.clan.CreationDate
                });
            }
        }

        /// <summary>
        /// The clans within the browser's member and score ranges, in its location (any for
        /// "_International") and, for "CanJoin", open to the player; sorted as it asks.
        /// </summary>
        static ApiResult SearchClans(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                int minMembers = ParseInt(call.Field("minMembers"));
                int maxMembers = ParseInt(call.Field("maxMembers"));
                int minScore = ParseInt(call.Field("minScore"));
                int maxScore = ParseInt(call.Field("maxScore"));
                string location = call.Field("location");
                int memberLimit = state.meta.clanRuleset != null ? state.meta.clanRuleset.maxMembers : int.MaxValue;
                bool canJoin = call.Field("recruitment") == BrowseClansUI.RecruitmentSearch.CanJoin.ToString();
                IEnumerable<Clan> clans = state.clans.Values.Select(r => r.clan).Where(c =>
                    c.MemberCount >= minMembers && c.MemberCount <= maxMembers && c.Score >= minScore && c.Score <= maxScore
                    && (location == "_International" || c.Location == location)
                    && (!canJoin || (c.MemberCount < memberLimit && call.player.PlayerProgress.Tier >= c.MinimumTier)));
                BrowseClansUI.SortOrder sortOrder;
                Enum.TryParse(call.Field("sortOrder"), out sortOrder);
                switch (sortOrder)
                {
                    case BrowseClansUI.SortOrder.Members:
                        clans = clans.OrderByDescending(c => c.MemberCount);
                        break;
                    case BrowseClansUI.SortOrder.Name:
                        clans = clans.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase);
                        break;
                    default:
                        clans = clans.OrderByDescending(c => c.Score);
                        break;
                }
                return ApiResult.Json(new SearchClanPayload { Clans = clans.Take(searchLength).ToList() });
            }
        }

        /// <summary>
        /// Answers with the messages after lastMessageId as soon as there are any, or with none
        /// after the long poll. A player who has joined another clan since lastMessageId gets that
        /// clan's messages from their joining on.
        /// </summary>
        static ApiResult ClanChat(ServerState state, ApiCall call)
        {
            string lastId = call.Field("lastMessageId");
            DateTime until = DateTime.UtcNow + longPoll;
            int seen = -1;
            ClanRecord clan = null;
            while (true)
            {
                lock (state.sync)
                {
                    // The poll follows the player into a new clan, from their joining on; a player
                    // put out of its clan, since its last message or during the poll, still gets
                    // the message that did it.
                    ClanRecord member = ClanOf(state, call.player);
                    bool moved = member != null && member != clan;
                    if (seen < 0 || moved)
                    {
                        clan = member ?? state.clans.Values.FirstOrDefault(c => c.messages.Exists(m => m.id == lastId));
                    }
                    List<ClanMessage> messages = clan != null ? clan.messages : new List<ClanMessage>();
                    if (seen < 0 || moved)
                    {
                        int index = string.IsNullOrEmpty(lastId) ? -1 : messages.FindIndex(m => m.id == lastId);
                        seen = index >= 0 ? index + 1 : seen < 0 && string.IsNullOrEmpty(lastId) ? messages.Count : messages.Count(m => m.Date < call.player.ClanJoinDate);
                    }
                    if (messages.Count > seen || DateTime.UtcNow >= until)
                    {
                        return ApiResult.Json(new ClanChatPayload { chatMessages = messages.Skip(seen).ToList() });
                    }
                }
                Thread.Sleep(250);
            }
        }

        static ApiResult SendMessage(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                ClanMessage message = JsonConvert.DeserializeObject<ClanMessage>(call.Field("message") ?? "null");
                ClanRecord record = ClanOf(state, player);
                if (message == null || record == null)
                {
                    return ApiResult.Json(new GenericResultPayload { Succeeded = false, ErrorMessage = message == null ? "No message" : "Not in a clan" });
                }
                Clan clan = record.clan;
                ClanRank rank = clan.Members.ContainsKey(player.PublicProfileID) ? clan.Members[player.PublicProfileID] : ClanRank.Member;
                string error = null;
                MemberData requester = null;

                switch (message.messageType)
                {
                    case ClanMessageType.InvitePlayer:
                        if (!player.CanInviteToClan(message.TargetPlayerId, clan, state.meta))
                        {
                            error = "CannotInvite";
                            break;
                        }
                        clan.InvitedPlayers.Add(message.TargetPlayerId);
                        PlayerRecord invitee = state.PlayerByProfileId(message.TargetPlayerId);
                        if (invitee != null)
                        {
                            invitee.player.Inbox.entries.Add(new PlayerInboxEntry
                            {
                                id = Guid.NewGuid().ToString("N"),
                                EntryType = InboxEntryType.ClanInvite,
                                Created = DateTime.UtcNow,
                                ClanID = clan.id,
                                ClanName = clan.Name,
                                PlayerName = player.DisplayName,
                                PlayerPublicProfileID = player.PublicProfileID
                            });
                        }
                        break;
                    case ClanMessageType.LeaveClan:
                        RemoveMember(state, clan, player.PublicProfileID);
                        break;
                    case ClanMessageType.KickPlayer:
                    case ClanMessageType.PromotePlayer:
                    case ClanMessageType.DemotePlayer:
                        error = ChangeMember(state, clan, player, rank, message);
                        break;
                    case ClanMessageType.SpendRunePoints:
                        error = SpendRunePoints(state, clan, player, message);
                        break;
                    case ClanMessageType.FriendlyBattle:
                        // A challenge, or its challenger taking back a challenge still open; only
                        // the server names who took one.
                        ClanMessage challenge = message.targetClanMessageId != null ? Challenge(record, message.targetClanMessageId) : null;
                        if (message.targetClanMessageId != null && (challenge == null || challenge.InitiatingPlayer != player.PublicProfileID || ChallengeClosing(record, challenge.id) != null))
                        {
                            error = "NotAllowed";
                        }
                        message.TargetPlayerId = null;
                        break;
                    case ClanMessageType.DonationRequest:
                        if (string.IsNullOrEmpty(message.targetClanMessageId))
                        {
                            error = RequestDonation(state, clan, player, message, out requester);
                        }
                        else
                        {
                            error = Donate(state, record, call.record, message);
                        }
                        break;
                    case ClanMessageType.ClanUpdated:
                        if (message.newClanOptions != null)
                        {
                            if (rank != ClanRank.Clanmaster && rank != ClanRank.Moderator)
                            {
                                error = "NotAllowed";
                                break;
                            }
                            ApplyOptions(clan, message.newClanOptions);
                        }
                        break;
                }
                if (error != null)
                {
                    return ApiResult.Json(new GenericResultPayload { Succeeded = false, ErrorMessage = error });
                }

                message.ClanId = clan.id;
                message.InitiatingPlayer = player.PublicProfileID;
                message.InitiatingPlayerRank = rank;
                message.PlayerName = player.DisplayName;
                message.sessionToken = null;
                Post(state, clan, message);
                if (requester != null)
                {
                    requester.DonationRequestId = message.id;
                }
                return ApiResult.Json(new GenericResultPayload { Succeeded = true });
            }
        }

        /// <summary>
        /// A member asks for copies of a card they have found: as many as the clan rules allow for
        /// its rarity at their tier, open for the rarity's hours, and no new request before then.
        /// </summary>
        static string RequestDonation(ServerState state, Clan clan, Player player, ClanMessage message, out MemberData requester)
        {
            requester = clan.MemberData.FirstOrDefault(m => m.PublicProfileId == player.PublicProfileID);
            MetaCardRule rule = state.meta.GetCardRule(message.CardRequest);
            DateTime now = DateTime.UtcNow;
            if (requester == null || rule == null || player.GetCardById(message.CardRequest, false) == null)
            {
                return "CannotRequestCard";
            }
            if (now < player.NextDonationRequestTime)
            {
                return "DonationRequestTooSoon";
            }
            ClanRuleset rules = state.meta.clanRuleset;
            int tier = player.PlayerProgress.Tier;
            message.TotalAllowed = ByRarity(rule.Rarity, rules.commonCardRequestLimitByTier[tier], rules.uncommonCardRequestLimitByTier[tier], rules.rareCardRequestLimitByTier[tier], rules.titanCardRequestLimitByTier[tier], rules.heroicCardRequestLimitByTier[tier]);
            message.TotalDonated = 0;
            player.NextDonationRequestTime = now.AddHours(ByRarity(rule.Rarity, rules.commonDonationHours, rules.uncommonDonationHours, rules.rareDonationHours, rules.titanDonationHours, rules.heroicDonationHours));
            requester.DonationExpireTime = player.NextDonationRequestTime;
            return null;
        }

        /// <summary>
        /// One card from the donor to a member's open request. The donor earns the rarity's gold
        /// and experience; both players hear of it through their action queues.
        /// </summary>
        static string Donate(ServerState state, ClanRecord record, PlayerRecord donor, ClanMessage message)
        {
            ClanMessage request = record.messages.FirstOrDefault(m => m.id == message.targetClanMessageId && m.messageType == ClanMessageType.DonationRequest && string.IsNullOrEmpty(m.targetClanMessageId));
            MemberData requester = request != null ? record.clan.MemberData.FirstOrDefault(m => m.PublicProfileId == request.InitiatingPlayer) : null;
            if (requester == null || requester.DonationRequestId != request.id || DateTime.UtcNow >= requester.DonationExpireTime || request.TotalDonated >= request.TotalAllowed)
            {
                return "DonationRequestClosed";
            }
            PlayerRecord receiver = state.PlayerByProfileId(request.InitiatingPlayer);
            MetaCardRule rule = state.meta.GetCardRule(request.CardRequest);
            Card card = donor.player.GetCardById(request.CardRequest, false);
            if (receiver == null || receiver == donor || card == null || card.Quantity < 1 || !donor.player.CanDonateCard(state.meta, rule.Rarity))
            {
                return "CannotDonate";
            }

            card.Quantity--;
            receiver.player.GetCardById(request.CardRequest, true).Quantity++;
            request.TotalDonated++;
            message.CardRequest = request.CardRequest;
            message.TotalDonated = 1;

            ClanRuleset rules = state.meta.clanRuleset;
            int gold = ByRarity(rule.Rarity, rules.commonCardDonationGoldReward, rules.uncommonCardDonationGoldReward, rules.rareCardDonationGoldReward, rules.titanCardDonationGoldReward, rules.heroicCardDonationGoldReward);
            int experience = ByRarity(rule.Rarity, rules.commonCardDonationExperienceReward, rules.uncommonCardDonationExperienceReward, rules.rareCardDonationExperienceReward, rules.titanCardDonationExperienceReward, rules.heroicCardDonationExperienceReward);
            Player player = donor.player;
            player.PlayerProgress.Gold += gold;
            player.AddExperience(state.meta, experience);
            player.Stats.DonationGoldEarnedToday += gold;
            player.Stats.TotalDonated++;
            player.Stats.WeeklyDonated++;
            player.Season.CardsDonated++;
            donor.processedActions.Add(new ProcessedAction { donationGoldReward = gold, donationXPReward = experience, donationRequestID = request.id });
            receiver.processedActions.Add(new ProcessedAction { donationRequestID = request.id });
            return null;
        }

        static int ByRarity(Rarity rarity, int common, int uncommon, int rare, int titan, int heroic)
        {
            switch (rarity)
            {
                case Rarity.Common: return common;
                case Rarity.Uncommon: return uncommon;
                case Rarity.Rare: return rare;
                case Rarity.Titan: return titan;
                default: return heroic;
            }
        }

        static string ChangeMember(ServerState state, Clan clan, Player player, ClanRank rank, ClanMessage message)
        {
            ClanRank target;
            string targetId = message.affectedPlayerId ?? message.TargetPlayerId;
            if (targetId == null || !clan.Members.TryGetValue(targetId, out target))
            {
                return "NotAMember";
            }
            if (rank <= target || (rank != ClanRank.Clanmaster && rank != ClanRank.Moderator))
            {
                return "NotAllowed";
            }
            switch (message.messageType)
            {
                case ClanMessageType.KickPlayer:
                    RemoveMember(state, clan, targetId);
                    state.PlayerByProfileId(targetId).player.Inbox.entries.Add(new PlayerInboxEntry
                    {
                        id = Guid.NewGuid().ToString("N"),
                        EntryType = InboxEntryType.KickNotification,
                        Created = DateTime.UtcNow,
                        ClanName = clan.Name,
                        PlayerName = player.DisplayName
                    });
                    break;
                case ClanMessageType.PromotePlayer:
                    if (target + 1 < rank)
                    {
                        clan.Members[targetId] = target + 1;
                    }
                    break;
                case ClanMessageType.DemotePlayer:
                    if (target > ClanRank.Member)
                    {
                        clan.Members[targetId] = target - 1;
                    }
                    break;
            }
            message.affectedPlayerId = targetId;
            message.affectedPlayerRank = clan.Members.ContainsKey(targetId) ? clan.Members[targetId] : target;
            return null;
        }

        /// <summary>
        /// Moves the player's rune points to a clan rune of the season, season points first as
        /// Player.UpgradeRune spends them. The rune is unlocked once its points pass the first
        /// cost and goes up a level as they pass each next one; each member holds the rune at
        /// the clan's level.
        /// </summary>
        static string SpendRunePoints(ServerState state, Clan clan, Player player, ClanMessage message)
        {
            SeasonRuneInfo info = state.meta.SeasonRule.RuneInfo.FirstOrDefault(r => r.RuneId == message.RuneId);
            if (info == null || info.Rank != RuneRank.Clan || message.RunePoints <= 0)
            {
                return "NotAClanRune";
            }
            if (player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints < message.RunePoints)
            {
                return "NotEnoughRunePoints";
            }
            int fromSeason = Math.Min(player.Season.RunePoints, message.RunePoints);
            player.Season.RunePoints -= fromSeason;
            player.PlayerProgress.PermanentRunePoints -= message.RunePoints - fromSeason;

            ClanRuneStat rune = clan.Season.Runes.FirstOrDefault(r => r.RuneId == info.RuneId);
            if (rune == null)
            {
                rune = new ClanRuneStat { RuneId = info.RuneId, RuneContributions = new Dictionary<string, int>() };
                clan.Season.Runes.Add(rune);
            }
            rune.RunePointsSpent += message.RunePoints;
            int contributed;
            rune.RuneContributions.TryGetValue(player.PublicProfileID, out contributed);
            rune.RuneContributions[player.PublicProfileID] = contributed + message.RunePoints;

            int levels = 0;
            int cost = 0;
            int maxLevels = Math.Min(info.Cost.Length, state.rules.battle.MatchRuleset.RuneLevels);
            while (levels < maxLevels && rune.RunePointsSpent >= cost + info.Cost[levels])
            {
                cost += info.Cost[levels];
                levels++;
            }
            rune.Unlocked = levels > 0;
            rune.Level = Math.Max(0, levels - 1);
            foreach (string memberId in clan.Members.Keys)
            {
                RuneStat stat = state.PlayerByProfileId(memberId).player.Season.Runes.First(r => r.RuneId == info.RuneId);
                stat.Level = Math.Max(stat.Level, levels - 1);
            }
            return null;
        }

        /// <summary>
        /// The friendly battle challenge challengeId of the clan, and the message that closed it
        /// (its taker's, or its challenger's taking it back).
        /// </summary>
        static ClanMessage Challenge(ClanRecord record, string challengeId)
        {
            return record.messages.FirstOrDefault(m => m.id == challengeId && m.messageType == ClanMessageType.FriendlyBattle && m.targetClanMessageId == null);
        }

        static ClanMessage ChallengeClosing(ClanRecord record, string challengeId)
        {
            return record.messages.FirstOrDefault(m => m.messageType == ClanMessageType.FriendlyBattle && m.targetClanMessageId == challengeId);
        }

        /// <summary>
        /// Lets the player into the friendly battle of a challenge of its clan: another member
        /// takes a challenge still open, and the clan hears who took it; the challenger comes once
        /// it is taken. Null when the player may join, else why not.
        /// </summary>
        public static string JoinFriendlyBattle(ServerState state, Player player, string challengeId)
        {
            ClanRecord record = ClanOf(state, player);
            ClanMessage challenge = record != null ? Challenge(record, challengeId) : null;
            if (challenge == null)
            {
                return "No such challenge";
            }
            ClanMessage taken = ChallengeClosing(record, challengeId);
            if (challenge.InitiatingPlayer == player.PublicProfileID)
            {
                return taken != null && taken.TargetPlayerId == player.PublicProfileID ? null : "The challenge is not taken";
            }
            if (taken != null)
            {
                return taken.InitiatingPlayer == player.PublicProfileID ? null : "The challenge is taken";
            }
            Post(state, record.clan, new ClanMessage
            {
                messageType = ClanMessageType.FriendlyBattle,
                targetClanMessageId = challengeId,
                TargetPlayerId = challenge.InitiatingPlayer,
                InitiatingPlayer = player.PublicProfileID,
                InitiatingPlayerRank = record.clan.Members[player.PublicProfileID],
                PlayerName = player.DisplayName
            });
            return null;
        }

        /// <summary>
        /// A member's battle adds its shields to the clan chest, up to the rules' last level,
        /// until the chest's time is up. The first shields after the chest's reset start a new
        /// chest of ClanChestDurationMinutes, reset again on the rules' day after it ends.
        /// </summary>
        public static void AddChestShields(ServerState state, Player player, int shields, DateTime now)
        {
            ClanRecord record = ClanOf(state, player);
            ClanRuleset rules = state.meta.clanRuleset;
            if (record == null || rules == null || shields <= 0)
            {
                return;
            }
            Clan clan = record.clan;
            if (now >= clan.ChestNextResetTime)
            {
                clan.ClanChestProgress.Clear();
                clan.ChestEndTime = now.AddMinutes(rules.ClanChestDurationMinutes);
                DateTime reset = clan.ChestEndTime.Date.AddDays(1);
                while ((int)reset.DayOfWeek != rules.ClanChestResetDayOfWeek)
                {
                    reset = reset.AddDays(1);
                }
                clan.ChestNextResetTime = reset;
            }
            int total = clan.ClanChestProgress.Values.Sum();
            if (now >= clan.ChestEndTime || total >= rules.GetMaxShields())
            {
                return;
            }
            int earned;
            clan.ClanChestProgress.TryGetValue(player.PublicProfileID, out earned);
            clan.ClanChestProgress[player.PublicProfileID] = earned + Math.Min(shields, rules.GetMaxShields() - total);
        }

        static void ApplyOptions(Clan clan, ClanOptions options)
        {
            clan.Name = string.IsNullOrEmpty(options.Name) ? clan.Name : options.Name;
            clan.Description = options.Description;
            clan.Icon = options.Icon;
            clan.Background = options.Background;
            clan.Border = options.Border;
            clan.MinimumTier = options.MinimumTier;
            clan.LocationType = options.LocationType;
            clan.Location = options.Location;
            clan.Recruitment = options.Recruitment;
            clan.Version++;
        }

        public static void Post(ServerState state, Clan clan, ClanMessage message)
        {
            ClanRecord record;
            if (!state.clans.TryGetValue(clan.id, out record))
            {
                return;
            }
            message.id = Guid.NewGuid().ToString("N");
            message.ClanId = clan.id;
            message.Date = DateTime.UtcNow;
            record.messages.Add(message);
        }

        static int ParseInt(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }
    }
}
