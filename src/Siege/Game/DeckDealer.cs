using System;
using System.Collections.Generic;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Manage and dequeue cards to the Card Hand
    /// </summary>
    public class DeckDealer : IHashContributor
    {
        public Action DeckInitialized;
        public Action<int, int, int> CardPlayed;        // args: playerindex, cardId, cardIndex
        public Action<int, int, int> UnitPlayed;        // args: playerindex, cardId, cardIndex
        public Action<int, int, int> CardEnteredHand;   // args: playerindex, cardId, cardIndex

        /// <summary>
        /// Each hand has 4 fixed unit slots and 3 spell slots that rotate.
        /// </summary>
        class PlayerHand
        {	
			public int[] unitIdentifiers = new int[4];
			public int[] currentCardIdentifiers = new int[3];			
		}

        private PlayerHand[] playerHands = new PlayerHand[2];

        private List<int>[] playerDecks = new List<int>[2];	

        public DeckDealer()
        {
        }

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            for (int playerIndex = 0; playerIndex < 2; playerIndex++)
            {
                playerHands [playerIndex] = new PlayerHand ();

				playerDecks [playerIndex] = new List<int> ();

				PublicDeck playerPublicDeck = gameSimulationContext.playerProfiles [playerIndex].ActiveDeck;
				int unitCounter = 0;
				// Assumes at most 4 troop cards. A fifth would overflow unitIdentifiers.
				for (int index = 0; index < playerPublicDeck.TroopCards.Length; index++){
					
					int unitTypeIdentifier = playerPublicDeck.TroopCards [index].CardId;

					playerHands[playerIndex].unitIdentifiers[unitCounter] = unitTypeIdentifier;
					unitCounter ++;
				}
					
                for (int index = 0; index < playerPublicDeck.SpellCards.Length; index++)
                {                    
                    int spellTypeIdentifier = playerPublicDeck.SpellCards[index].CardId;
                    playerDecks[playerIndex].Add(spellTypeIdentifier);
				}

                // do a little shuffling
                ShuffleSpells(playerIndex, gameSimulationContext);

                // Needs at least 3 spell cards. A smaller deck throws on [0].
                for (int currentCardIndex = 0; currentCardIndex < 3; currentCardIndex++)
                {
                    playerHands[playerIndex].currentCardIdentifiers [currentCardIndex] = playerDecks[playerIndex][0];
                    playerDecks[playerIndex].RemoveAt(0);
                }
            }

            if (DeckInitialized != null)
            {
                DeckInitialized();
            }
        }

		/// <summary>
		/// Gets the unit id in slot.
		/// </summary>
		/// <returns>The unit in slot.</returns>
		/// <param name="unitIndex">Unit index to retrieve a unitId for, must be 0 to 3.</param>
		public int GetUnitInSlot(int playerIndex, int unitIndex)
		{
			return this.playerHands [playerIndex].unitIdentifiers [unitIndex];
		}


		/// <summary>
		/// Gets the card id in a slot.
		/// </summary>
		/// <returns>The card id in slot.</returns>
		/// <param name="playerIndex">The player associated with the hand.</param>
		/// <param name="cardIndex">Index into the player hand, must be 0 to 2.</param>
		public int GetCardInSlot(int playerIndex, int cardIndex)
		{
			return playerHands[playerIndex].currentCardIdentifiers [cardIndex];
		}

        /// <summary>
        /// Returns whether the card identifier exists in the given players hand.
        /// </summary>
        /// <param name="playerIndex">Player index.</param>
        /// <param name="cardId">Card identifier.</param>
        public bool CardInHand(int playerIndex, int cardId)
        {
            for (int i = 0; i < playerHands [playerIndex].currentCardIdentifiers.Length; i++)
            {
                if (playerHands [playerIndex].currentCardIdentifiers[i] == cardId)
                {
                    return true;
                }
            }

            for (int i = 0; i < playerHands[playerIndex].unitIdentifiers.Length; i++)
            {
                if (playerHands[playerIndex].unitIdentifiers[i] == cardId)
                {
                    return true;
                }
            }

            return false;
        }
			

        /// <summary>
        /// Records that a card was played from the player's hand, replacing it with the next card of the
        /// deck and notifying listeners.
        /// </summary>
        /// <param name="cardIdentifier">Card identifier to look for.</param>
        public void CardWasPlayed(int playerIndex, int cardIdentifier){
            PlayerHand playerHand = this.playerHands [playerIndex];
            
            
            for (int i = 0; i < playerHand.currentCardIdentifiers.Length; i++)
            {
                // The loop keeps going after a match. Duplicate copies of the same id in the hand
                // would each be replaced.
                if (playerHand.currentCardIdentifiers[i] == cardIdentifier)
                {
                    if (CardPlayed != null)
                    {
                        CardPlayed(playerIndex, cardIdentifier, i);
                    }

                    playerHand.currentCardIdentifiers[i] = playerDecks [playerIndex][0];
                    if (CardEnteredHand != null)
                    {
                        // The event is raised before RemoveAt, so [0] is still the card entering
                        // the hand.
                        CardEnteredHand(playerIndex, playerDecks[playerIndex][0], i);
                    }
                   
					playerDecks [playerIndex].RemoveAt (0);
					// The played card goes to the bottom, so the deck cycles and keeps the same
					// total size.
					playerDecks [playerIndex].Add (cardIdentifier);
                }
            }

            // Unit slots never change. Playing a unit only raises the event.
            for (int i = 0; i < playerHand.unitIdentifiers.Length; i++)
			{
                if (playerHand.unitIdentifiers[i] == cardIdentifier)
                {
                    if (UnitPlayed != null)
                    {
                        UnitPlayed(playerIndex, cardIdentifier, i);
                    }
                }
			}
        }

        /// <summary>
        /// Shuffle the spells that are available.
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <param name="gameSimulationContext"></param>
        private void ShuffleSpells(int playerIndex, GameSimulationContext gameSimulationContext)
        {
            int n = playerDecks[playerIndex].Count;
            while (n > 1)
            {
                n--;
                // Fisher–Yates shuffle: k is drawn from 0 to n, so every order is equally likely.
                int k = (int)gameSimulationContext.randomSystem.genrand_intToN(n+1);
                int value = playerDecks[playerIndex][k];
                playerDecks[playerIndex][k] = playerDecks[playerIndex][n];
                playerDecks[playerIndex][n] = value;
            }
        }


		public void SetHandForTutorial(int playerIndex, int[] units, int[] handAndDeckSpells)
		{
			// units needs at least 4 entries and handAndDeckSpells at least 3, or slots are left
			// as they were.
			for (int i = 0; i < 4; i++){
				playerHands[playerIndex].unitIdentifiers[i] = units[i];
			}

			this.playerDecks [playerIndex].Clear ();
			for (int i = 0; i < handAndDeckSpells.Length; i++){
				if (i < 3){
					playerHands[playerIndex].currentCardIdentifiers[i] = handAndDeckSpells[i];
				}
				else {
					playerDecks[playerIndex].Add(handAndDeckSpells[i]);
				}
			}

			if (DeckInitialized != null)
			{
				DeckInitialized();
			}
		}
			

		public void CardLevelsChanged()
		{
			//This is a pretty heavy handed way of signaling out of band deck updates.
			if (DeckInitialized != null){
				DeckInitialized();
			}
		}


		#region IHashContributor implementation

		/// <summary>
		/// The order is fixed (player, units, hand, deck) so matching states produce the same hash
		/// on every client.
		/// </summary>
		public ulong ContributeToHash (ulong hashValue)
		{
			for (int i = 0; i < 2; i++){
				PlayerHand playerHand = this.playerHands [i];
				for (int j = 0; j < playerHand.unitIdentifiers.Length; j++){
					hashValue = FNVIncrementalHash.CalculateIncrementalHash(playerHand.unitIdentifiers[j], hashValue);
				}

				for (int j = 0; j < playerHand.currentCardIdentifiers.Length; j++){
					hashValue = FNVIncrementalHash.CalculateIncrementalHash(playerHand.currentCardIdentifiers[j], hashValue);
				}

				List<int>  deck = playerDecks[i];
				for (int j = 0; j < deck.Count; j++){
					hashValue = FNVIncrementalHash.CalculateIncrementalHash(deck[j], hashValue);
				}
			}

			return hashValue;
		}

		#endregion
    }
}
