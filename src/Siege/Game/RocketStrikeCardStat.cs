/*
 * Adds the fear duration and fear radius, read for the card level, to the bomb stats.
 * RocketStrikeCard uses the radius for its second target query.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RocketStrikeCardStat : BombCardStat 
	{
		public long fearEffectDuration;	
		public long fearEffectRadius;	
		
		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);
			fearEffectDuration = rule.Stats ["fearEffectDuration"] [cardLevel];
			fearEffectRadius = rule.Stats ["fearEffectRadius"] [cardLevel];

		}
		
	}
}
