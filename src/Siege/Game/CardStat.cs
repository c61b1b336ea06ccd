/*
 * Holds the fields that card stats share, filled from a card rule for one player and level.
 * Subclasses call this Initialize before reading their own stats.
 */
namespace Dalvodor.Siege.Game
{
	public class CardStat
	{
		// generic
		public int playerIndex;
		public int cardLevel;
		public int manaCost;
		public Dalvodor.Siege.SharedDataDefinitions.CardBounds bounds;

		public virtual void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
		{
			this.playerIndex = playerIndex;
			this.cardLevel = cardLevel;
			manaCost = rule.ManaCost;
			bounds = rule.Bounds;
		}
	}
}
