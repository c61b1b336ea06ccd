/*
 * Pairs a clan message with flags for player and clan updates.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class PendingRuneUpgradeMessage
    {
        public ClanMessage clanMessage;
        public bool playerUpdated;
        public bool clanUpdated;
    }
}
