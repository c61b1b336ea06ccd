namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Stats for the artillery barrage and centurion barrage cards, read per level on top of the
	/// radius spell stats.
	/// </summary>
	public class ArtilleryBarrageCardStat : Dalvodor.Siege.Game.RadiusSpellCardStat
	{
		public int damage;
		public int titanDamage;
		public int damageVsBuilding;

		public int damageRadius;
		public int durationUntilDamage;
		public int durationUntilNextShot;
		public int numberOfShots;

		public int knockbackDuration;
		public int knockbackSpeed;

		// how far artillery will travel when moving along XZ plane
		public int runDistance;
		// pick a random value between +- this amount to change the angle of motion
		public int maxAngleOffset;
		// pick a random value between +- this amount to change the starting position
		public int maxPosOffset;

		public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
		{
			// Base first so player, level, mana cost, bounds and the radius fields are set before
			// the barrage fields.
			base.Initialize(rule, playerIndex, cardLevel);

			// Each stat is an array indexed by card level; a missing key throws
			// KeyNotFoundException and a level past the array's end throws
			// IndexOutOfRangeException.
			damage = rule.Stats["damage"][cardLevel];
			titanDamage = rule.Stats["damageVsTitan"][cardLevel];
			damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];

			damageRadius = rule.Stats["damageRadius"][cardLevel];

			durationUntilDamage = rule.Stats["durationUntilDamage"][cardLevel];
			durationUntilNextShot = rule.Stats["durationUntilNextShot"][cardLevel];
			numberOfShots = rule.Stats["numberOfShots"][cardLevel];

			knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
			knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];

			runDistance = rule.Stats["runDistance"][cardLevel];
			maxAngleOffset = rule.Stats["maxAngleOffset"][cardLevel];
			maxPosOffset = rule.Stats["maxPosOffset"][cardLevel];
		}
	}
}
