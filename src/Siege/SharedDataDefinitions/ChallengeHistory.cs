/*
 * The player's challenge entry counts and claimed challenge rewards. The constructor leaves both
 * collections null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChallengeHistory
    {
        public ChallengeHistory()
        {
        }

        public Dictionary<string, int> ChallengeEntryCount { get; set; } // challenge Id -> times entered
        public List<string> ClaimedChallengeRewards { get; set; }
    }
}
