namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The player's run of a challenge: which challenge, and its wins and losses so far. No
    /// ChallengeId: not on a run.
    /// </summary>
    public class ChallengeState
    {
        public ChallengeState()
        {
        }

        public string ChallengeId { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
    }
}
