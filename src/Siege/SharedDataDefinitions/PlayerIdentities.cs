/*
 * Player identity record; it declares no fields and its constructor does nothing.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerIdentities
    {
        public PlayerIdentities()
        {
        }
    }
}
