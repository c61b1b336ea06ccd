/*
 * Plain configuration holders with no behaviour of their own: the thresholds and contact links
 * tied to asking a player for a review, and victory-point bracket segments with a bucket size and
 * matching range. ServerRuleset carries no members of its own and prints itself as indented JSON
 * through Newtonsoft.Json.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ReviewAskCriteriaRules
    {
        public int DaysSinceFirstLogin;
        public int DaysSinceLastReview;
        public int MinimumWins;
        public float MinWinRatio;
        public int MinimumDisplayTier;
        public int MinimumDisplayLevel;
        public int MinimumGames;
        public int MinimumWinStreak;
        public int MinimumWinsSession;
        public string supportEmail;
        public string privacyPolicyLink;
        public string TOSLink;

        public ReviewAskCriteriaRules()
        {
        }
    }

    public class BracketSegment
    {
        public int StartingVP;
        public int BucketSize;
        public int MatchingRange;

        public BracketSegment()
        {
        }
    }

    public class ServerRuleset
    {

        public ServerRuleset()
        {
        } 
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

    }

}
