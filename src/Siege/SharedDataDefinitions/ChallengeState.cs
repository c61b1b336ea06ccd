namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChallengeState
    {
        public ChallengeState()
        {
        }
    }
}
