/*
 * Reads a bomb card's damage values, impact delay and knockback at the card's level, after the
 * radius base fills the shared fields. Every key must exist in rule.Stats, and each list must
 * reach cardLevel.
 */
namespace Dalvodor.Siege.Game
{
	public class BombCardStat : Dalvodor.Siege.Game.RadiusSpellCardStat
	{
		public int damage;
		public int titanDamage;
		public int damageVsBuilding;
		public int impactDelay;
		public int knockbackDuration;
		public int knockbackSpeed;

		public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize(rule, playerIndex, cardLevel);

			damage = rule.Stats["damage"][cardLevel];
			titanDamage = rule.Stats["damageVsTitan"][cardLevel];
			damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
			impactDelay = rule.Stats["impactDelay"][cardLevel];

			knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
			knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
		}
	}
}
