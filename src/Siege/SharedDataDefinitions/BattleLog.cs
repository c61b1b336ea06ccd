using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class GameAction
	{
		public GameAction()
		{
		}

		public int playerId;
		public long actionPositionX;
		public long actionPositionY;
		/// <summary>
		/// Frame the action takes effect on, which can come later than the frame it was sent in.
		/// </summary>
		public int targetSimulationFrame;
		public int actionId;
		public ActionType actionType;
		public int actionNumber;
	}

	public class BattleHeader
	{
		/// <summary>
		/// Written into every new header; readers can compare it to tell old header layouts apart.
		/// </summary>
		public const int CurrentHeaderVersion = 0;

		public BattleHeader()
		{
			headerVersion = CurrentHeaderVersion;
		}

		public int headerVersion { get; set; }

		public DateTime matchTime { get; set; }
		public String matchBracket { get; set; }
		public string matchGUID { get; set; }
		public int boostedCard { get; set; }
		public PlayerProfile[] players { get; set; }
		public BattleCompletedReason completionReason { get; set; }
		public WinningPlayer winningPlayer{ get; set; }
		public int[] playerDestructionPoints { get; set; }
		/// <summary>
		/// One entry per player, in the same order as players; matches RuneFactory.runePlayed.
		/// </summary>
		public bool[] playerUsedRune { get; set; }
		public int[] playerVictoryPointDelta { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public partial class BattleLog
	{
		/// <summary>
		/// Player actions grouped by the lockstep frame they apply to; replay uses these together
		/// with gameSeed and rulesetId to run the match again.
		/// </summary>
		public class LockstepFrameActions
		{
			public LockstepFrameActions()
			{
			}
			public int lockstepFrameNumber { get; set; }
			public List<GameAction> frameActions { get; set; }
		}

		public class PlayerConnectionEvent
		{
			public PlayerConnectionEvent()
			{
			}
			/// <summary>
			/// Connection events are kept apart from frame actions so that replaying a match does
			/// not depend on them.
			/// </summary>
			public int lockstepFrameNumber { get; set; }
			public int playerIndex { get; set; }
			public bool disconnect { get; set; }
		}

		public class PlayerEmoteEvent
		{
			public PlayerEmoteEvent()
			{
			}
			public int lockstepFrameNumber { get; set; }
			public int playerIndex { get; set; }
			public int emoteIndex { get; set; }
		}
	}

	public partial class BattleLog
	{
		/// <summary>
		/// Set in the constructor, so deserialising an older log overwrites it with the version
		/// that was stored.
		/// </summary>
		public const int CurrentLogVersion = 1;

		public BattleLog()
		{
			logVersion = CurrentLogVersion;
		}

		// Log version number - for compatiblity checks on the client side
		public int logVersion { get; set; }

		// Battle header info for the battle log (match time, players, etc...)
		public BattleHeader header { get; set; }

		// The id of the ruleset for the battle
		public string rulesetId { get; set; }

		// The game seed used for random number generation
		public uint gameSeed { get; set; }

		// The list of all of the player actions for each lockstep frame during the simulation
		public List<LockstepFrameActions> lockstepFrameActions { get; set; }

		// The total number of lockstep frames in the battle
		public long lastSimulationFrame { get; set; }

		// The list of player connection events
		public List<PlayerConnectionEvent> playerConnectionEvents { get; set; }

		// The list of player emote events
		public List<PlayerEmoteEvent> playerEmoteEvents { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
