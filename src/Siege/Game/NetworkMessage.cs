using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Every message uses the same shape. Which properties matter depends on messageType.
    /// </summary>
    public class NetworkMessage
    {

        public enum MessageType
        {
            /// <summary>
            /// Values travel as integers, so the order must stay the same. New entries go at the
            /// end, and the unused entry keeps later values in place.
            /// </summary>
            KeepAlive = 0
            , Identification
            , StartGame
            , StartBattle
            , RequestConfirmCommand
            , NotifyConfirmCommand
            , EndBattle
            , HashValueCommand
            , PlayerActionCommand
            , PlayerDisconnected
            , PlayerJoined
            , PlayerActionAcknowledged
            , PlayerHashAcknowledged
            , CatchUpQuickly
            , StartGates
            , UnusedDummyEntry1 // this used to be a skip match and has since been removed
            , Emote
            , InvalidMatch
        }

		/// <summary>
		/// Both arrays are indexed by player index.
		/// </summary>
		public class CompletionInfo {	// data blob to help the server determine rematch, trophies, etc

			public BattleCompletedReason completedReason;
			public WinningPlayer winner;

			/// <summary>
			/// This is a percentage, not raw points.
			/// </summary>
			public int[] playerDestructionPoints;	// as a percentage of total possible destruction points right now
			public bool[] playerUsedRune;	// if they played their active rune once during this match
		};
		

        public NetworkMessage.MessageType messageType
        {
            get;
            set;
        }

        public uint gameSeed
        {
            get;
            set;
        }

        public int playerIndex
        {
            get;
            set;
        }

        public int lockStepTurnID
        {
            get;
            set;
        }

        public ComboCommand command
        {
            get;
            set;
        }

        public string player0Identification
        {
            get;
            set;
        }

        public string player1Identification
        {
            get;
            set;
        }

        public string playerAddress
        {
            get;
            set;

        }

        public ulong simulationHashValue
        {
            get;
            set;
        }

        public GameAction playerAction
        {
            get;
            set;
        }

        public CompletionInfo gameCompletionInfo
        {
            get;
            set;
        }
    }
}
