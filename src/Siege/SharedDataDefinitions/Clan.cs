using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Per-member clan record linking a public profile to its open donation request.
    /// </summary>
    public class MemberData
    {
        public string PublicProfileId { get; set; }  // Matches a player profile, the Public Profile Id not the player DB ID
        public string DonationRequestId { get; set; } // The ClanMessage ID of the historical ClanMessage for the players donation request. Utilize if to look up who has donated for the request
        public DateTime DonationExpireTime { get; set; } // When this donation request is now allowed to receive more donations
    }

    public class ClanRuneStat
    {
        public int RuneId { get; set; }     // Static value, index into the rule in the database. Similar to card and chests etc.
        public int RunePointsSpent { get; set; } // How many points put into this rune. Could be zero, could be all the points 
        public int Level { get; set; }      // What is the current effective rune level, which accounts for rune changes in the metaruleset
        public bool Unlocked { get; set; }    // Whether a clanperk core/roll has been learned
        public Dictionary<string, int> RuneContributions { get; set; }
    }

    public class ClanSeasonStats
    {
        public int SeasonId { get; set; }
        public List<ClanRuneStat> Runes { get; set; }

        public ClanSeasonStats()
        {
            Runes = new List<ClanRuneStat>();
        }
    }

    /// <summary>
    /// Clan record. The constructor fills every collection so that a fresh clan has no null maps.
    /// </summary>
    public class Clan
    {
        public Clan()
        {
            Members = new Dictionary<string, ClanRank>();
            InvitedPlayers = new HashSet<string>();
            ClanChestProgress = new Dictionary<string, int>();
            Season = new ClanSeasonStats();
            MemberData = new List<MemberData>();
        }

        public string id { get; set; }
        public int Version { get; set; }
        public ClanLocationType LocationType { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Icon { get; set; }
        public int Background { get; set; }
        public int Border { get; set; }
        public int MinimumTier { get; set; }
        public ClanRecruitmentType Recruitment { get; set; }
        public int Score { get; set; }
        public DateTime CreationDate { get; set; }
        public Dictionary<string, ClanRank> Members { get; set; }
        public Dictionary<string, int> ClanChestProgress { get; set; }
        public List<MemberData> MemberData { get; set; }
        public HashSet<string> InvitedPlayers { get; set; }
        /// <summary>
        /// Counts only the keys of Members, so invited players are not included.
        /// </summary>
        public int MemberCount
        {
            get
            {
                return Members.Count;
            }
        }
        public DateTime ChestNextResetTime { get; set; }
        public DateTime ChestEndTime { get; set; }
        public string ClanTag { get; set; }
        public int RandomizationNumber { get; set; }
        public ClanSeasonStats Season { get; set; }

        // Computed by summing ClanChestProgress

        public int ClanChestLevel(ClanRuleset rules)
        {
            int totalShields = 0;
            foreach (KeyValuePair<string, int> entry in ClanChestProgress)
            {
                totalShields += entry.Value;
            }
            return rules.GetClanChestLevel(totalShields);
        }

        /// <summary>
        /// Before ChestEndTime the chest is ready only at max shields. After it, any level other
        /// than -1 counts as ready.
        /// </summary>
        public bool IsClanChestReady(ClanRuleset rules, DateTime now)
        {
            int totalShields = 0;
            foreach (KeyValuePair<string, int> entry in ClanChestProgress)
            {
                totalShields += entry.Value;
            }

            if (now > ChestEndTime)
            {
                return rules.GetClanChestLevel(totalShields) != -1;
            }

            return totalShields >= rules.GetMaxShields();
        }

        public static ClanMessage GeneratePlayerUpdateMessage(Player player)
        {
            // Causes lastwrite time of the clan information record to be updated.
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.PlayerUpdated,
                TargetPlayerId = player.PublicProfileID
            };
            return msg;
        }

        public static ClanMessage GenerateClanUpdateMessage()
        {
            // Causes lastwrite time of the clan information record to be updated.
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.ClanUpdated,
            };
            return msg;
        }

        /// <summary>
        /// These builders set only the type and the affected id. Callers fill in the clan, the
        /// initiator and the date.
        /// </summary>
        public ClanMessage GenerateLeaveClanMessage(Player leavingPlayer)
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.LeaveClan,
            };
            return msg;
        }

        public ClanMessage GenerateKickPlayerMessage(Player kickingPlayer, string kickeeID)
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.KickPlayer,
                affectedPlayerId = kickeeID
            };
            return msg;
        }

        public ClanMessage GeneratePromotePlayerMessage(Player promotingPlayer, string promoted)
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.PromotePlayer,
                affectedPlayerId = promoted
            };
            return msg;
        }

        public ClanMessage GenerateDemotePlayerMessage(Player demotingPlayer, string demoted)
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.DemotePlayer,
                affectedPlayerId = demoted
            };
            return msg;
        }

        public ClanMessage GenerateInvitePlayerMessage(Player invitingPlayer, string invited)
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.InvitePlayer,
                affectedPlayerId = invited
            };
            return msg;
        }

        public ClanMessage GenerateUpdateScoreMessage()
        {
            ClanMessage msg = new ClanMessage
            {
                messageType = ClanMessageType.UpdateClanScore
            };
            return msg;
        }

        public ClanMessage GenerateSpendRunePointsMessage(int runeId, int points)
        {
            ClanMessage msg = new ClanMessage()
            {
                messageType = ClanMessageType.SpendRunePoints,
                RuneId = runeId,
                RunePoints = points,
            };
            return msg;
        }

        /// <summary>
        /// A chest period lasts 7 days ending at ChestNextResetTime. A reset time within 7 days of
        /// MinValue returns MinValue because AddDays(-7) would go out of range.
        /// </summary>
        public DateTime CurrentChestPeriodStartTime() // Find the start of the current Chest period
        {
            if (ChestNextResetTime <= DateTime.MinValue + TimeSpan.FromDays(7))
            {
                return DateTime.MinValue;
            }
            return ChestNextResetTime.AddDays(-7);
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
