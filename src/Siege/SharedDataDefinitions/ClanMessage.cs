using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Clan event or chat entry exchanged between client and server. Which fields are filled
    /// depends on messageType.
    /// </summary>
    public class ClanMessage
    {
        public string id { get; set; }
        public ClanMessageType messageType { get; set; }

        // Common parameters
        public string ClanId { get; set; } // Regardless of message type, this is set on "Send" so your telling the server your intent
        public string InitiatingPlayer { get; set; } // This is the ID of the player that causes the message, may be the affected player.
        public ClanRank InitiatingPlayerRank { get; set; } // Joining is Guest, everything else is the rank of the player who took the action
        public DateTime Date { get; set; } // SendDate for messages sent by clients, usually ServerTime for messages returned by server.

        // Specialized Message Parameters
        public string MessageHeader { get; set; } // Some notifications define a message type with a header and body text. We aren't localizing these for the server-client interface.
        public string MessageText { get; set; }
        public string PlayerName { get; set; }    // Name of the player who initiated the message   Used by InviteAccept, Chat, and donations
        public string ReplayID { get; set; }      // Used by ShareReplay as a pointer to a history entry in the DB.
        public int CardRequest { get; set; }      // Used by DonationRequest as the card being requested.
        public int TotalAllowed { get; set; }     // Used by DonationRequest as the number of cards that can be asked for.
        public int TotalDonated { get; set; }     // Total number of cards donated by other front in response to a donation request

        // Targetted Player Messages (but not other parameters)
        public string TargetPlayerId { get; set; } // Used by InvitePlayer

        // Ephemeral Chat Elements
        public string chatGUID { get; set; } // Sent by the client, returned by the server. Used to match a sent message with that local UI element to cancel the timeout so ShowSendMessage English can be changed out and replaced with a new chat message.
        public string sessionToken { get; set; } // Only used by server

        public string affectedPlayerId { get; set; }
        public string affectedPlayerName { get; set; }
        public ClanRank affectedPlayerRank { get; set; }

        // Publish changes that marked a post invalidated by another message
        public string targetClanMessageId { get; set; } // A post that was edited or deleted

        // ClanOptions changes
        public ClanOptions newClanOptions { get; set; }
        public bool isHistoricalMessage { get; set; }          // Is this specific message from the pagination get, SendClanHistoryRequest, call.
                                                               // By default the local message cache, MessageList, removes old messages to that only the most 
                                                               // recent messages are shown. To get older message use SendClanHistoryRequest. This call will
                                                               // update MessageList but we need to know what messages are new to append and scroll to the end
                                                               // of if from those that are old and need to be prepended to the beginning of the list.

        public int RuneId { get; set; }
        public int RunePoints { get; set; }
        public int RuneLevel { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only these types return true. Every other type returns false.
        /// </summary>
        public static bool IsPersistentMessage(ClanMessage message)
        {
            switch (message.messageType)
            {
                case ClanMessageType.Chat:
                case ClanMessageType.ShareReplay:
                case ClanMessageType.DonationRequest:
                case ClanMessageType.SystemNotification:
                case ClanMessageType.RuneUpgraded:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Clan settings that a member can change, carried in ClanMessage.newClanOptions.
    /// </summary>
    public class ClanOptions
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Icon { get; set; }
        public int Background { get; set; }
        public int Border { get; set; }
        public int MinimumTier { get; set; }
        public ClanLocationType LocationType { get; set; }
        public string Location { get; set; }
        public ClanRecruitmentType Recruitment { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
