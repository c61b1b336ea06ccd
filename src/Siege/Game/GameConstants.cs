/*
 * Holds the fixed rules of a match as constants and static readonly values: player and deck sizes,
 * the timing of game frames against lockstep turns, castle, tower and navigation blocker
 * positions, spawn offset tables, spatial grid sizes and movement tuning. It also defines the
 * object flag bits and the static helpers that test an object's flags against a search mask. The
 * full helper combines a team test and a layer test. The kingdom bonuses read GameFrameTurnLength
 * from here to count down their remaining time once per frame.
 */
using System;

namespace Dalvodor.Siege.Game
{

	using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
	using Vector2Fixed = Dalvodor.Lockstep.Math.Vector2Fixed;

	public class GameConstants
	{

		public const int menuScene = 1;
		public const int relayScene = 2;
		public const int trainerScene = 3;
		public const int replayScene = 4;
		public const int noMansLandScene = 5;

		/// <summary>
		/// player0Index and player1Index are the only indices below playerCount. The kingdom
		/// bonuses compare these indices against unit stats.
		/// </summary>
		public const int playerCount = 2;
		public const int player0Index = 0;
		public const int player1Index = 1;
		public const int unitsInDeck = 4;
		public const int spellsInDeck = 8;
		public const int cardsInHand = 3;
		public const long maximumMilliMana = 10000L;
		/// <summary>
		/// Multipliers use 1000 for 100%, the scale behind autoStatMultiplier below, where 1100
		/// means 110%; 1500 would mean 150%.
		/// </summary>
		public const long statMultiplierScale = 1000L;
		/// <summary>
		/// These are two separate per-frame counts, 40 and 10. At 20 frames a second they come to
		/// 800 and 200 a second.
		/// </summary>
		public const int targetSearchesPerFrame = 40;
		public const int optionalTargetSearchesPerFrame = 10;
		public const int towerCount = 2;
		/// <summary>
		/// unitBounds holds the same two numbers as xCoordinateOffset and yCoordinateOffset below,
		/// 10000 and 80000.
		/// </summary>
		public static readonly Vector2Fixed unitBounds = new Vector2Fixed(10000L, 80000L);
		/// <summary>
		/// There are eight blockers, all with radius 3000, in four pairs. Entry k and entry k + 4
		/// are the same point with both coordinates negated, for example (-11000, 16000) and
		/// (11000, -16000).
		/// </summary>
		public static readonly GameConstants.NavigationBlockerDetail[] navigationBlockerDetails = new GameConstants.NavigationBlockerDetail[] {new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(-11000L, 16000L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(11000L, 37500L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(-11000L, 23000L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(11000L, 44000L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(11000L, -16000L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(-11000L, -37500L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(11000L, -23000L), radius = 3000L}, new GameConstants.NavigationBlockerDetail {position = new Vector2Fixed(-11000L, -44000L), radius = 3000L}};

		/// <summary>
		/// Each blue position is the matching red one with x and y negated. The castles sit at (0,
		/// -70000) and (0, 70000), and the front towers at (9000, -20000) and (-9000, 20000).
		/// </summary>
		public static readonly Vector2Fixed redCastlePosition = new Vector2Fixed(0L, -70000L);
		public static readonly Vector2Fixed redFrontTowerPosition = new Vector2Fixed(9000L, -20000L);
		public static readonly Vector2Fixed redBackTowerPosition = new Vector2Fixed(-9000L, -41000L);
		public static readonly Vector2Fixed blueCastlePosition = new Vector2Fixed(0L, 70000L);
		public static readonly Vector2Fixed blueFrontTowerPosition = new Vector2Fixed(-9000L, 20000L);
		public static readonly Vector2Fixed blueBackTowerPosition = new Vector2Fixed(9000L, 41000L);

		/// <summary>
		/// A jagged array of eleven offset groups of differing lengths, from one entry in group 1
		/// to 26 in group 2. In every group, each offset with a nonzero x has a partner with x
		/// negated, so each set is mirror-symmetric about the y axis. Group 0 is a 5 by 5 grid with
		/// spacing 100. Group 6 is a row from 3000 down to -3000 in steps of 500 that skips 0.
		/// </summary>
		public static readonly Vector2Fixed[][] spawnPointOffsets = new Vector2Fixed[][]
		{
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 13200L), 
				new Vector2Fixed(-100L, 13200L), 
				new Vector2Fixed(100L, 13200L), 
				new Vector2Fixed(-200L, 13200L), 
				new Vector2Fixed(200L, 13200L), 
				new Vector2Fixed(0L, 13100L), 
				new Vector2Fixed(-100L, 13100L), 
				new Vector2Fixed(100L, 13100L), 
				new Vector2Fixed(-200L, 13100L), 
				new Vector2Fixed(200L, 13100L), 
				new Vector2Fixed(0L, 13000L), 
				new Vector2Fixed(-100L, 13000L), 
				new Vector2Fixed(100L, 13000L), 
				new Vector2Fixed(-200L, 13000L), 
				new Vector2Fixed(200L, 13000L), 
				new Vector2Fixed(0L, 12900L), 
				new Vector2Fixed(-100L, 12900L), 
				new Vector2Fixed(100L, 12900L), 
				new Vector2Fixed(-200L, 12900L), 
				new Vector2Fixed(200L, 12900L), 
				new Vector2Fixed(0L, 12800L), 
				new Vector2Fixed(-100L, 12800L), 
				new Vector2Fixed(100L, 12800L), 
				new Vector2Fixed(-200L, 12800L), 
				new Vector2Fixed(200L, 12800L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 9750L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 3100L), 
				new Vector2Fixed(-1600L, 3100L), 
				new Vector2Fixed(1600L, 3100L), 
				new Vector2Fixed(-3200L, 3100L), 
				new Vector2Fixed(3200L, 3100L), 

				new Vector2Fixed(0L, 1500L), 
				new Vector2Fixed(-1600L, 1500L), 
				new Vector2Fixed(1600L, 1500L), 
				new Vector2Fixed(-3200L, 1500L), 
				new Vector2Fixed(3200L, 1500L), 

				new Vector2Fixed(0L, 0L), 
				new Vector2Fixed(-1500L, 0L), 
				new Vector2Fixed(1500L, 0L), 
				new Vector2Fixed(-3000L, 0L), 
				new Vector2Fixed(3000L, 0L), 
				new Vector2Fixed(-4500L, 1500L), 
				new Vector2Fixed(4500L, 1500L), 
				new Vector2Fixed(-4500L, 0L), 
				new Vector2Fixed(4500L, 0L), 

				new Vector2Fixed(0L, -1500L), 
				new Vector2Fixed(-1500L, -1500L), 
				new Vector2Fixed(1500L, -1500L), 
				new Vector2Fixed(-3000L, -1500L), 
				new Vector2Fixed(3000L, -1500L), 
				new Vector2Fixed(-4500L, -1500L), 
				new Vector2Fixed(4500L, -1500L), 
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 1500L), 
				new Vector2Fixed(-1500L, 1500L), 
				new Vector2Fixed(1500L, 1500L), 
				new Vector2Fixed(-3000L, 1500L), 
				new Vector2Fixed(3000L, 1500L), 

				new Vector2Fixed(0L, 0L), 
				new Vector2Fixed(-1500L, 0L), 
				new Vector2Fixed(1500L, 0L), 
				new Vector2Fixed(-3000L, 0L), 
				new Vector2Fixed(3000L, 0L), 

				new Vector2Fixed(0L, -1500L), 
				new Vector2Fixed(-1500L, -1500L), 
				new Vector2Fixed(1500L, -1500L), 
				new Vector2Fixed(-3000L, -1500L), 
				new Vector2Fixed(3000L, -1500L) 
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 3000L), 
				new Vector2Fixed(-1500L, 3000L), 
				new Vector2Fixed(1500L, 3000L), 
				new Vector2Fixed(-3000L, 3000L), 
				new Vector2Fixed(3000L, 3000L), 
				new Vector2Fixed(-4500L, 3000L), 
				new Vector2Fixed(4500L, 3000L), 

				new Vector2Fixed(0L, 1500L), 
				new Vector2Fixed(-1500L, 1500L), 
				new Vector2Fixed(1500L, 1500L), 
				new Vector2Fixed(-3000L, 1500L), 
				new Vector2Fixed(3000L, 1500L), 
				new Vector2Fixed(-4500L, 1500L), 
				new Vector2Fixed(4500L, 1500L), 

				new Vector2Fixed(0L, 0L), 
				new Vector2Fixed(-1500L, 0L), 
				new Vector2Fixed(1500L, 0L), 
				new Vector2Fixed(-3000L, 0L), 
				new Vector2Fixed(3000L, 0L), 
				new Vector2Fixed(-4500L, 0L), 
				new Vector2Fixed(4500L, 0L), 
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(-1500L, 1500L), 
				new Vector2Fixed(1500L, 1500L), 
				new Vector2Fixed(0L, 1500L), 
				new Vector2Fixed(0L, 0L), 
				new Vector2Fixed(-1500L, 0L), 
				new Vector2Fixed(1500L, 0L), 
				new Vector2Fixed(0L, -1500L), 
				new Vector2Fixed(-1500L, -1500L), 
				new Vector2Fixed(1500L, -1500L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(3000L, 0L), 
				new Vector2Fixed(2500L, 0L), 
				new Vector2Fixed(2000L, 0L), 
				new Vector2Fixed(1500L, 0L), 
				new Vector2Fixed(1000L, 0L), 
				new Vector2Fixed(500L, 0L), 
				new Vector2Fixed(-500L, 0L), 
				new Vector2Fixed(-1000L, 0L), 
				new Vector2Fixed(-1500L, 0L), 
				new Vector2Fixed(-2000L, 0L), 
				new Vector2Fixed(-2500L, 0L), 
				new Vector2Fixed(-3000L, 0L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(180L, 0L), 
				new Vector2Fixed(-180L, 0L), 
				new Vector2Fixed(0L, 180L), 
				new Vector2Fixed(0L, -180L), 
				new Vector2Fixed(250L, 250L), 
				new Vector2Fixed(250L, -250L), 
				new Vector2Fixed(-250L, 250L), 
				new Vector2Fixed(-250L, -250L), 
				new Vector2Fixed(440L, 0L), 
				new Vector2Fixed(-440L, 0L), 
				new Vector2Fixed(0L, 440L), 
				new Vector2Fixed(0L, -440L), 
				new Vector2Fixed(500L, 250L), 
				new Vector2Fixed(500L, -250L), 
				new Vector2Fixed(-500L, 250L), 
				new Vector2Fixed(-500L, -250L), 
				new Vector2Fixed(250L, 500L), 
				new Vector2Fixed(250L, -500L), 
				new Vector2Fixed(-250L, 500L), 
				new Vector2Fixed(-250L, -500L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(0L, 400L), 
				new Vector2Fixed(0L, -400L), 
				new Vector2Fixed(400L, 0L), 
				new Vector2Fixed(-400L, 0L), 

				new Vector2Fixed(900L, 400L), 
				new Vector2Fixed(900L, -400L), 
				new Vector2Fixed(-900L, 400L), 
				new Vector2Fixed(-900L, -400L), 
				new Vector2Fixed(400L, 900L), 
				new Vector2Fixed(-400L, 900L), 
				new Vector2Fixed(-400L, -900L), 
				new Vector2Fixed(400L, -900L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(200L, 0L), 
				new Vector2Fixed(-200L, 0L), 
				new Vector2Fixed(550L, 0L), 
				new Vector2Fixed(-550L, 0L), 

				new Vector2Fixed(200L, 400L), 
				new Vector2Fixed(-200L, 400L), 
				new Vector2Fixed(550L, 400L), 
				new Vector2Fixed(-550L, 400L), 

				new Vector2Fixed(200L, -400L), 
				new Vector2Fixed(-200L, -400L), 
				new Vector2Fixed(550L, -400L), 
				new Vector2Fixed(-550L, -400L)
			}, 
			new Vector2Fixed[]
			{
				new Vector2Fixed(6000L, 0L), 
				new Vector2Fixed(-6000L, 0L), 
				new Vector2Fixed(8000L, 0L), 
				new Vector2Fixed(-8000L, 0L), 
				new Vector2Fixed(10000L, 0L), 
				new Vector2Fixed(-10000L, 0L), 

				new Vector2Fixed(6000L, -2000L), 
				new Vector2Fixed(-6000L, -2000L), 
				new Vector2Fixed(8000L, -2000L), 
				new Vector2Fixed(-8000L, -2000L), 
				new Vector2Fixed(10000L, -2000L), 
				new Vector2Fixed(-10000L, -2000L), 

				new Vector2Fixed(6000L, -4000L), 
				new Vector2Fixed(-6000L, -4000L), 
				new Vector2Fixed(8000L, -4000L), 
				new Vector2Fixed(-8000L, -4000L), 
				new Vector2Fixed(10000L, -4000L), 
				new Vector2Fixed(-10000L, -4000L), 

				new Vector2Fixed(6000L, -6000L), 
				new Vector2Fixed(-6000L, -6000L), 
				new Vector2Fixed(8000L, -6000L), 
				new Vector2Fixed(-8000L, -6000L), 
				new Vector2Fixed(10000L, -6000L), 
				new Vector2Fixed(-10000L, -6000L)
			}
		};

		public const int autoStatMultiplier = 1100; // If it's 110%, it's 1100
		public const int LockstepTurnLength = 200; // One turn for every lockstep is 200ms
		public const int GameFrameTurnLength = 50; // Frame runs every 50ms
		public const int GameFramesPerLockstepTurn = 4; // Game client frames processed every lockstep. x4 === 200
		public const int LockstepsPerSecond = 5; // 200 * 5 == 1000ms == 1 second
		public const int GameFramesPerSecond = 20; // Ticks 4x of the lockstep turns per second. 50 * 20 = 1000ms == 1 second
		public const int RelayGameFramesPerLockstepTurn = 8;
		/// <summary>
		/// Equals GameFrameTurnLength. The kingdom bonuses subtract that 50 once per frame, so a
		/// 10000 ms bonus lasts 200 frames, or 10 seconds.
		/// </summary>
		public const long millisecondsOfSimulationTimePerFrame = 50L;
		/// <summary>
		/// Team index of a capture point that no player holds.
		/// </summary>
		public const int TEAM_NONE = -1;

		/// <summary>
		/// A circle given by a centre and a radius, the type of each entry in
		/// navigationBlockerDetails.
		/// </summary>
		public struct NavigationBlockerDetail
		{
			public Vector2Fixed position;
			public long radius;
		}

		/// <summary>
		/// The grid numbers agree with each other. Ten boxes per row of 2000 span 20000, twice
		/// xCoordinateOffset, and 80 boxes per column span 160000, twice yCoordinateOffset.
		/// </summary>
		public const long xCoordinateOffset = 10000L;
		public const long yCoordinateOffset = 80000L;
		public const long boxDimension = 2000L;
		public const int boxesPerRow = 10;
		public const int boxesPerColumn = 80;
		/// <summary>
		/// maximumSmallObjectRadius 1000 is half of boxDimension, and minimumHugeObjectRadius 4000
		/// equals two box widths.
		/// </summary>
		public const long maximumSmallObjectRadius = 1000L;
		public const long minimumHugeObjectRadius = 4000L;
		public const bool doDistanceCheckForNeighbors = true;
		public const long enableAvoidanceY = 65000L;
		public const long minimumPlayableZone = 45000L;
		public const long playableZoneOffset = 7000L;
		public const long extendedPlayableZoneOffset = 55000L;
		public const long movementSlop = 250L;
		public const long rotationMillidegreeSlop = 500L;
		/// <summary>
		/// Acceleration is 1500 against a deceleration of 2000, and titanMinMoveSpeed 600 is twice
		/// baseMinMoveSpeed 300.
		/// </summary>
		public const int baseAccelerationRate = 1500;
		public const int baseDecelerationRate = 2000;
		public const int baseDecelDist = 3000;
		public const int baseMinMoveSpeed = 300;
		public const int titanMinMoveSpeed = 600;
		public const long spawnCycleResetMilliseconds = 1000L;

		[Flags]
		public enum ObjectFlags
		{
			/// <summary>
			/// TeamMask is 3 (Team1 | Team2) and LayerMask is 28 (4 | 8 | 16). The search helpers
			/// below mask with ~TeamMask, not LayerMask, so they treat any bit outside TeamMask as
			/// a layer bit.
			/// </summary>
			None = 0, Team1 = 1, Team2 = 2, TeamMask = Team1 | Team2, OnGround = 4, InAir = 8, WispPhase = 16, LayerMask = OnGround | InAir | WispPhase
		}

		/// <summary>
		/// The ObjectFlags bits under the names the target searches use: PLAYER and ENEMY are the
		/// red and blue team bits, UNIT the ground layer and FLYING the air layer.
		/// </summary>
		[Flags]
		public enum TargetObjectFlags
		{
			PLAYER = 1, ENEMY = 2, UNIT = 4, FLYING = 8
		}

		/// <summary>
		/// The team bits of ObjectFlags as plain ints, for writing gameUnitObjectFlags directly.
		/// </summary>
		public static class PathingHandlerFlags
		{
			public const int redTeamUnit = 1;
			public const int blueTeamUnit = 2;
			public const int TeamFlagsMask = redTeamUnit | blueTeamUnit;
		}

		/// <summary>
		/// The damageType values of Unit.AddTypeSpecificDamageMultiplier; ANTI_ARMOR raises damage
		/// against titans.
		/// </summary>
		public static class DamageMultiplierType
		{
			public const int ANTI_ARMOR = 2;
		}

		/// <summary>
		/// Both tests must pass: search and object must share a team bit and also share a non-team
		/// bit. Take a search of ENEMY | UNIT = 6 against an object of Team2 | OnGround = 6: 6
		/// &amp; ~3 &amp; 6 = 4 and 6 &amp; 3 &amp; 6 = 2, so it matches. An object of Team2 |
		/// InAir = 10 gives 6 &amp; ~3 &amp; 10 = 0 on the layer test and fails.
		/// </summary>
		public static bool DoesTargetObjectMatchSearchFlags(int targetObjectFlags, int targetSearchFlags)
		{
			return (targetSearchFlags & ~(int)ObjectFlags.TeamMask & targetObjectFlags) != 0 && (targetSearchFlags & (int)ObjectFlags.TeamMask & targetObjectFlags) != 0;
		}

		/// <summary>
		/// This is only the team half of DoesTargetObjectMatchSearchFlags. It is true when search
		/// and object share Team1 or Team2, whatever their layers, and false when either mask is
		/// zero.
		/// </summary>
		public static bool DoesTargetObjectMatchTeamSearchFlags(int targetObjectFlags, int targetSearchFlags)
		{
			return !((targetSearchFlags & (int)ObjectFlags.TeamMask & targetObjectFlags) == 0);
		}

		/// <summary>
		/// This is only the layer half. It is true when any bit outside TeamMask is set in both
		/// masks, so OnGround, InAir, WispPhase or any higher bit can produce a match.
		/// </summary>
		public static bool DoesTargetObjectMatchPhysicalSearchFlags(int targetObjectFlags, int targetSearchFlags)
		{
			return !((targetSearchFlags & ~(int)ObjectFlags.TeamMask & targetObjectFlags) == 0);
		}

		/// <summary>
		/// None and NONE are two names for the value 0. They compare equal, and a switch cannot
		/// list both as case labels.
		/// </summary>
		public enum UnitEffectId
		{
			None = 0,
			NONE = None,
			Frozen = 1,
			Burning = 2,
			Healing = 3,
			NinjaBlink = 4,
			SpawnAndDie = 5,
			Wisp = 6,
			Fear = 7,
			Corrupted = 8,
			Berserk = 9,
			SpellImmunity = 10,
			Stun = 11,
			Contagion = 12,
			DamageIncrease = 13,
			Grow = 14,
			Haste = 15,
			HoldTheLine = 16,
			Slow = 17,
			Petrify = 18,
			GravityWell = 19,
			CorruptDamage = 20,
			CorruptRadius = 21,
			MartyrHeal = 22,
			DamageTakenIncrease = 23,
			Crystallize = 24,
			BoarTowerBurn = 25,
			Blizzard = 26,
			Protection = 27,
			HealingCircle = 28,
			PortalSpawn = 29,
			ValkyrieBuff = 30,
			ReverseDamage = 31,
			Confusion = 32,
			Parachute = 33,
			CapturePoint = 34,
			DamageIncreaseAura = 35,
			CapturePointUnit = 36,
			DeathImmune = 37,
			HealDamage = 38
		}
	}
}
