/*
 * Carries no data: it has only an empty public constructor.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerStoreDealState
    {
        public PlayerStoreDealState()
        {
        }
    }
}
