using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Class to encapsulate validating the correct behavior states of tutorial steps.
	/// This allows client or server to validate player state for cheating.
	/// 
	/// Valid tutorial steps have null or no-execution-side-effect client logic.
	/// Example: Closing the tutorial window would be a valid client step, but transitioning to
	///          a game sub-state because we are on a step for a victory condition would not be.
	///          
	/// Tutorial step valudation code must never make game sim server specific code calls that might result in a different simulation outcome.
	/// </summary>
	public class B17TutorialProvider : IGameTutorialProvider
	{
		public B17TutorialProvider ()
		{
		}

		/// <summary>
		/// Maps the total number of steps done to the count of finished tutorials, e.g. 40 steps
		/// gives 2 and 9 steps gives 0.
		/// </summary>
		public int GetTutorialsCompleted( int stepsCompleted )
		{
			if ( stepsCompleted >= 67 )
				return 4;
			else if ( stepsCompleted >= 42 )
				return 3;
			else if ( stepsCompleted >= 35 )
				return 2;
			else if ( stepsCompleted >= 10 )
				return 1;

			return 0;
		}

		/// <summary>
		/// Starting step of each tutorial; the thresholds in GetTutorialsCompleted follow these
		/// values. Returns -1 for any tutorial not listed.
		/// </summary>
		public static int GetFirstTutorialStep( Tutorial tutorial )
		{
			switch( tutorial )
			{
			case Tutorial.None:
				return 200;
			case Tutorial.TutorialFirstMatch:
				return 0;
			case Tutorial.TutorialSecondMatch:
				return 35;
			case Tutorial.TutorialFirstMetagame:
				return 10;
			case Tutorial.TutorialSecondMetagame:
				return 42;
			}

			return -1;
		}

		/// <summary>
		/// Validates the tutorial state used by both the client and server.
		/// 
		/// </summary>
		/// <returns><c>true</c>, if tutorial state is valid, <c>false</c> otherwise.</returns>
		/// <param name="rules">Rules.</param>
		/// <param name="player">Player.</param>
		/// <param name="currentTutorial">Current tutorial.</param>
		/// <param name="currentStep">Current step.</param>
		/// <param name="currentTime">Current time.</param>
		public bool TutorialStateIsValid( MetaRuleset rules, Player player, Tutorial currentTutorial, int currentStep, DateTime currentTime )
		{

			// Each branch checks only the steps it names; any other step, or any other tutorial,
			// is accepted as valid.
			if ( currentTutorial == Tutorial.TutorialFirstMatch )
			{
				// The first match needs this spell in the current deck at every step, not just the
				// first one.
				if ( !player.Decks[ player.CurrentDeck ].ContainsCard( 82, CardType.Spell ) )
					return false; // Required card is in deck
			}
			else if ( currentTutorial == Tutorial.TutorialFirstMetagame )
			{
				// Step 10 starts the metagame tutorial, so all four chest slots must be empty.
				if ( currentStep == 10 ) // All chest slots empty
				{
					if ( player.PlayerProgress.CurrentChests == null )
						return false;
					if ( player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] != null || 
						player.PlayerProgress.CurrentChests[1] != null || 
						player.PlayerProgress.CurrentChests[2] != null || 
						player.PlayerProgress.CurrentChests[3] != null )
					{
						return false;
					}
				}
				// The chest checks below look at slot 0 only and also require exactly four slots;
				// they go from not started, to unlocking, to unlocked as the step rises.
				if ( currentStep >= 11 && currentStep <= 13 ) // Free chest in slot 0 with the timer not yet active
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Free ||
						player.PlayerProgress.CurrentChests[0].IsUnlocking || 
						player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) )
					{
						return false;
					}
				}
				if ( currentStep == 14 ) // started opening free chest in slot 0
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Free ||
						!player.PlayerProgress.CurrentChests[0].IsUnlocking || 
						player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) ) 
					{
						return false;
					}
				}
				if ( currentStep >= 15 && currentStep <= 16 ) // opened free chest in slot 0
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Free ||
						!player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) ) 
					{
						return false;
					}
				}
				// Card owned but not yet in deck
				if ( currentStep >= 19 && currentStep <= 22 )
				{
					if ( !player.PlayerProgress.HasCard( 77 ) || 
						!player.Decks[player.CurrentDeck].ContainsCard( 0, CardType.Spell ) ||
						player.Decks[player.CurrentDeck].ContainsCard( 77, CardType.Spell ) )
					{
						return false;
					}
				}

				if ( currentStep == 34 ) // Card to be in deck
				{
					if ( !player.Decks[player.CurrentDeck].ContainsCard( 77, CardType.Spell ) )
					{
						return false;
					}
				}
				// Both upgrade blocks apply to step 25, so both cards must be upgradable and
				// affordable at once. Each one only checks its own cost against gold, not the two
				// costs added together.
				if ( currentStep == 25 )
				{
					// Checked only after HasCard, thanks to short-circuit evaluation, so card is
					// not used when the card is not owned.
					Card card = player.PlayerProgress.GetCardById( 82, false );
					if ( !player.PlayerProgress.HasCard( 82 ) ||
						!player.Decks[player.CurrentDeck].ContainsCard( 82, CardType.Spell ) ||
						!card.CanUpgrade( rules ) ||
						card.IsMaxLevel() ||
						rules.GetNextCardUpgradeCost( 82, card.DisplayLevel() + 1 ) > player.PlayerProgress.Gold )
					{
						return false;
					}
				}
				if ( currentStep == 25 )
				{
					Card card = player.PlayerProgress.GetCardById( 70, false );
					if ( !player.PlayerProgress.HasCard( 70 ) ||
						!player.Decks[player.CurrentDeck].ContainsCard( 70, CardType.Troop ) ||
						!card.CanUpgrade( rules ) ||
						card.IsMaxLevel() ||
						rules.GetNextCardUpgradeCost( 70, card.DisplayLevel() + 1 ) > player.PlayerProgress.Gold )
					{
						return false;
					}
				}
			}
			else if ( currentTutorial == Tutorial.TutorialSecondMatch )
			{
				if ( currentStep == 35 )
				{
					if ( !player.Decks[player.CurrentDeck].ContainsCard( 83, CardType.Spell ) )
						return false; // Required card is in deck
				}
			}
			else if ( currentTutorial == Tutorial.TutorialSecondMetagame )
			{
				if ( currentStep == 42 ) // All chest slots empty
				{
					if ( player.PlayerProgress.CurrentChests == null )
						return false;
					if ( player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] != null || 
						player.PlayerProgress.CurrentChests[1] != null || 
						player.PlayerProgress.CurrentChests[2] != null || 
						player.PlayerProgress.CurrentChests[3] != null )
					{
						return false;
					}
				}
				if ( currentStep >= 43 && currentStep <= 45 ) // Medium chest in slot 0 with the timer not yet active
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Medium ||
						player.PlayerProgress.CurrentChests[0].IsUnlocking || 
						player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) )
					{
						return false;
					}
				}
				if ( currentStep == 46 ) // started opening medium chest in slot 0
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Medium ||
						!player.PlayerProgress.CurrentChests[0].IsUnlocking || 
						player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) ) 
					{
						return false;
					}
				}
				// Steps 47 to 50 and 53 to 56 have no check, so any state passes there.
				if ( currentStep >= 51 && currentStep <= 52 ) // player has enough gems to open the unlocking chest in slot 0
				{
					if ( player.PlayerProgress.CurrentChests == null || 
						player.PlayerProgress.CurrentChests.Length != 4 || 
						player.PlayerProgress.CurrentChests[0] == null || 
						player.PlayerProgress.CurrentChests[0].Rarity != (int)ChestRarity.Medium ||
						!player.PlayerProgress.CurrentChests[0].IsUnlocking || 
						player.PlayerProgress.CurrentChests[0].IsUnlocked( rules, player, currentTime ) || 
						player.PlayerProgress.CurrentChests[0].GemsToOpen( rules, player, currentTime ) > player.PlayerProgress.Gems ) 
					{
						return false;
					}
				}
				if ( currentStep == 57 ) // Player has enough gold to buy the card in the third daily deal
				{
					// DailyDeals must hold at least three entries; the third one must be this card
					// at a price the player can afford in gold.
					if ( player.StoreContents == null || 
						player.StoreContents.DailyDeals[2] == null ||
						player.StoreContents.DailyDeals[2].CardId != 79 ||
						player.StoreContents.DailyDeals[2].Price > player.PlayerProgress.Gold )
					{
						return false;
					}
				}
				if ( currentStep == 62 ) // Card owned but not yet in deck
				{
					if ( !player.PlayerProgress.HasCard( 79 ) || 
						!player.Decks[player.CurrentDeck].ContainsCard( 0, CardType.Spell ) ||
						player.Decks[player.CurrentDeck].ContainsCard( 79, CardType.Spell ) )
					{
						return false;
					}
				}
			}
				
			return true;
		}
		
	}
}
