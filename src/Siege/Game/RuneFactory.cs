/*
 * Runs each player's rune inside the lockstep simulation. Initialize sizes the per-player state
 * and prepares each player's deck rune. PlayRune checks the play flag, the ruleset entry, the
 * match time window and mana, then hands activation to the rune implementation. A successful play
 * registers a frame handler that drains the remaining display time and removes itself at zero, and
 * raises RuneActivated with the frame at which the display ends.
 */
using UnityEngine;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Rune factory.
	/// Owns the rune specific runtime implementation details
	/// and rune activation time tracking.
	/// </summary>
	public class RuneFactory
	{
		/// <summary>
		/// Receives the player index and the simulation frame at which the rune display ends, not a
		/// millisecond value.
		/// </summary>
		public System.Action<int, long> RuneActivated;

		private GameSimulationContext gameSimulationContext;
		private IGameRuneImplementation runeImplementation;

		/// <summary>
		/// Indexed by player; PlayRune sets an entry on success and ignores further requests for
		/// that player while it is true.
		/// </summary>
		public bool[] runePlayed;

		/// <summary>
		/// Set from displayDuration on a successful play, then reduced by the frame handler each
		/// frame begin until clamped at zero.
		/// </summary>
		public int[] runeActivationMsRemaining;

		public RuneFactory()
		{
		}


		/// <summary>
		/// Must run before PlayRune, which indexes both arrays by player index.
		/// </summary>
		public void Initialize( GameSimulationContext gameSimulationContext, IGameRuneImplementation runeImplementation )
		{
			this.gameSimulationContext = gameSimulationContext;
			this.runeImplementation = runeImplementation;
			this.runePlayed = new bool[ gameSimulationContext.playerProfiles.Length ];
			this.runeActivationMsRemaining = new int[ gameSimulationContext.playerProfiles.Length ];

			for ( int i = 0; i < gameSimulationContext.playerProfiles.Length; i++ )
			{
				runeImplementation.InitializeForRune( gameSimulationContext, i, gameSimulationContext.playerProfiles[ i ].ActiveDeck.RuneId, gameSimulationContext.playerProfiles[ i ].ActiveDeck.RuneLevel );
			}
		}

		/// <summary>
		/// Each early return leaves mana and state untouched; mana spent before ActivateRune is
		/// given back if activation returns false.
		/// </summary>
		public void PlayRune( int playerIndex )
		{	
			if ( runePlayed[ playerIndex ] )
				return;

			int runeId = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.RuneId;
			int runeLevel = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.RuneLevel;

			RuneRule rule = gameSimulationContext.ruleset.GetRuneRule( runeId );
			if ( rule == null )
				return;

			long currentTimeMs = gameSimulationContext.lockstepSimulation.SimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame;
			if ( currentTimeMs < gameSimulationContext.ruleset.MatchRuleset.StartRunePlayableTime || currentTimeMs > gameSimulationContext.ruleset.MatchRuleset.EndRunePlayableTime )
				return;
			
			if ( !gameSimulationContext.manaManager.SpendMana( playerIndex, rule.ManaCost ) )
				return;

			// Mana has already been taken at this point, so a false result falls to the refund
			// branch below.
			bool isRunePlayed = runeImplementation.ActivateRune( gameSimulationContext, playerIndex, runeId, runeLevel );
			if ( isRunePlayed )
			{
				int runeActivationTimeMs = rule.Stats["displayDuration"][runeLevel];
				runePlayed[playerIndex] = isRunePlayed;
				runeActivationMsRemaining[playerIndex] = runeActivationTimeMs;

				gameSimulationContext.lockstepSimulation.AddFrameHandler(new RuneActivactionCounter { runeFactory=this, playerIndex=playerIndex } );

				// Uses integer division, so any remainder is dropped; e.g. at 50 ms per frame, a
				// 1000 ms duration starting at frame 200 ends at frame 220.
				long activeUntilFrame = gameSimulationContext.lockstepSimulation.SimulationFrame + runeActivationTimeMs / GameConstants.millisecondsOfSimulationTimePerFrame;
				if ( RuneActivated != null )
					RuneActivated( playerIndex, activeUntilFrame );
			}
			else
			{
				gameSimulationContext.manaManager.AddMana( playerIndex, rule.ManaCost );
			}
		}

		class RuneActivactionCounter : ILockstepFrameHandler
		{
			public RuneFactory runeFactory;
			public int playerIndex;

			public void FrameBegin()
			{
				// Subtracts a fixed 50 each frame begin; e.g. 120 ms goes to 70, then 20, then
				// -30, which is clamped and removed on the third frame.
				runeFactory.runeActivationMsRemaining[playerIndex] -= 50;
				if ( runeFactory.runeActivationMsRemaining[playerIndex] <= 0 )
				{
					runeFactory.runeActivationMsRemaining[playerIndex] = 0;	// don't track negative runeActivationMsRemaining
					runeFactory.gameSimulationContext.lockstepSimulation.RemoveFrameHandler( this );
				}
				
				return;
			}

			public void FrameEnd()
			{
				return;
			}
		}

	}
}
