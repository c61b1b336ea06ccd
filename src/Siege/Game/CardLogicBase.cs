/*
 * Default card logic: card id 0, never reasonable to play.
 */
namespace Dalvodor.Siege.Game
{
    public class CardLogicBase
    {
        public virtual int CardID => 0;
        public virtual bool ReasonableToPlayNow()
        {
            return false;
        }
    }
}
