/*
 * The player's inbox entries. The constructor starts the list empty rather than null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerInbox
    {
        public PlayerInbox()
        {
            entries = new List<PlayerInboxEntry>();
        }

        public List<PlayerInboxEntry> entries { get; set; }
    }
}
