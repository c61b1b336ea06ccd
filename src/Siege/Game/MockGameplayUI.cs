/*
 * Minimal IGameUI for a battle. It shows the local player's unit and card slots with sprites and
 * mana costs and turns clicks and keys into commands through the command forwarder. It also shows
 * one panel for a bad simulation state or the game result. InitializeGameUI must run first: it
 * stores the forwarder, camera and simulation context, fills the slots, registers itself with
 * GameCoordinator and subscribes to deck dealer events. Playing a card takes two steps, selecting
 * it and then clicking the playfield.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class MockGameplayUI : MonoBehaviour, IGameUI
	{
		public Button[] cardButtons;
		public Image[] cardImages;
		public Image[] unitImages;

		public Text manaText;
		public Slider manaSlider;

		public GameObject errorPanel;
		public Text errorText;

		/// <summary>
		/// The local player's index, copied from commandPlayerId at init; it indexes the deck slots
		/// and decides Won or Lost.
		/// </summary>
		int pIndex;

		Camera gameCamera;
		GameSimulationContext gameSimulationContext;
		ICommandForwarder commandForwarder;

		/// <summary>
		/// -1 means no card is selected; any other value is an index into cardButtons.
		/// </summary>
		int currentSelectedCard = -1;
		/// <summary>
		/// A horizontal plane through the origin with an upward normal; playfield clicks are
		/// projected onto it.
		/// </summary>
		Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

		public Color cardColor;
		/// <summary>
		/// Indexed directly by unit or card id, so it needs an entry for every id the deck dealer
		/// can return.
		/// </summary>
		public Sprite[] cardSprites;

		/// <summary>
		/// There is no menu to build; the coroutine waits one frame and ends.
		/// </summary>
		public IEnumerator InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam)
		{
			yield return null;
		}
		public void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext context)
		{
			this.commandForwarder = commandForwarder;
			this.gameCamera = cam;
			this.gameSimulationContext = context;

			pIndex = commandForwarder.commandPlayerId;

			for (int i = 0; i < unitImages.Length; i++)
			{
				// The id from slot i picks the sprite, and the child Text shows that id's mana
				// cost for this player.
				int unitId = gameSimulationContext.deckDealer.GetUnitInSlot(pIndex, i);
				unitImages[i].sprite = cardSprites[unitId];

				Text unitManaText = unitImages[i].GetComponentInChildren<Text>();
				unitManaText.text = gameSimulationContext.cardFactory.GetCardManaCost(unitId, pIndex).ToString();
			}

			for (int i = 0; i < cardImages.Length; i++)
			{
                int cardId = gameSimulationContext.deckDealer.GetCardInSlot(pIndex, i);
                cardImages[i].sprite = cardSprites[cardId];

                Text cardManaText = cardImages[i].GetComponentInChildren<Text>();
                cardManaText.text = gameSimulationContext.cardFactory.GetCardManaCost(cardId, pIndex).ToString();
            }

			GameCoordinator.instance.gameUI = this;

            // CardPlayed and UnitPlayed have empty bodies, so only CardEnteredHand changes the UI.
            gameSimulationContext.deckDealer.CardEnteredHand += CardEnteredHand;
			gameSimulationContext.deckDealer.CardPlayed += CardPlayed;
			gameSimulationContext.deckDealer.UnitPlayed += UnitPlayed;
		}

		/// <summary>
		/// Spawning a unit cancels any pending card selection before the command is sent.
		/// </summary>
		public void UnitClicked(int unitIndex)
		{
			UnSelectCurrentCard();
			commandForwarder.PlayerActionSpawnUnit(unitIndex);
		}

		/// <summary>
		/// Toggles the selection: with card 1 selected, clicking 1 leaves none selected and
		/// clicking 2 selects 2.
		/// </summary>
		public void CardClicked(int cardIndex)
		{
			if (currentSelectedCard != cardIndex)
			{
				UnSelectCurrentCard();
				SelectCard(cardIndex);
			}
			else
			{
				UnSelectCurrentCard();
			}
		}

		/// <summary>
		/// Acts only with a card selected. The mouse ray must hit the ground plane and the hit
		/// point, converted to fixed-point 2D, must lie inside unitBounds; otherwise the click is
		/// ignored and the selection is kept.
		/// </summary>
		public void PlayfieldClicked()
		{
			if (currentSelectedCard >= 0 && currentSelectedCard < cardButtons.Length)
			{
				Ray playfieldRay = gameCamera.ScreenPointToRay(Input.mousePosition);
				float distanceOut;
				if (groundPlane.Raycast(playfieldRay, out distanceOut))
				{
					Vector2Fixed targetPosition = playfieldRay.GetPoint(distanceOut).ToVector2Fixed();
					if (gameSimulationContext.unitBounds.PositionInBounds(targetPosition))
					{
						commandForwarder.PlayerActionPlayCard(currentSelectedCard, targetPosition);
						UnSelectCurrentCard();
					}
				}
			}
		}

		private void UnSelectCurrentCard()
		{
			if (currentSelectedCard >= 0 && currentSelectedCard < cardButtons.Length)
			{
				// Restores the normal tint of the previously selected button.
				cardButtons[currentSelectedCard].targetGraphic.color = cardColor;
			}
			currentSelectedCard = -1;
		}

		private void SelectCard(int cardIndex)
		{
			// An out-of-range index is ignored, and currentSelectedCard stays -1 because callers
			// unselect first.
			if (cardIndex >= 0 && cardIndex < cardButtons.Length)
			{
				currentSelectedCard = cardIndex;
				cardButtons[currentSelectedCard].targetGraphic.color = Color.green;
			}
		}

		public void CardPlayed(int playerIndex, int cardId, int index)
		{
		    
		}
		public void UnitPlayed(int playerIndex, int cardId, int index)
		{
			
		}

		/// <summary>
		/// Ignores other players' draws; index is the hand slot that receives the new card.
		/// </summary>
		public void CardEnteredHand(int playerIndex, int cardId, int index)
		{
			if (playerIndex != commandForwarder.commandPlayerId)
			{
				return;
			}

		    cardImages[index].sprite = cardSprites[cardId];

		    Text cardManaText = cardImages[index].GetComponentInChildren<Text>();
		    cardManaText.text = gameSimulationContext.cardFactory.GetCardManaCost(cardId, pIndex).ToString();
		}

		public void RestartGameClick()
		{
			GameCoordinator.instance.LeaveBattle();
			errorPanel.SetActive(false);
		}

		private void Update()
		{
			if (gameSimulationContext == null)
				return;
			// The panel serves for both errors and game over. Each branch fires only while the
			// panel is hidden, so the message is written once; on later frames Update continues
			// with the mana display and keys.
			if (gameSimulationContext.simulationManager.badStateDetected && !errorPanel.activeSelf)
			{
				errorPanel.SetActive(true);
				errorText.text = gameSimulationContext.simulationManager.badStateMessage;
				return;
			}
			else if (gameSimulationContext.gameComplete && !errorPanel.activeSelf)
			{
				errorPanel.SetActive(true);
				errorText.text = "Game Over!!\nYou ";
				switch (gameSimulationContext.winner)
				{
					case WinningPlayer.Draw:
						errorText.text += "Drew!";
						break;
					case WinningPlayer.Player0:
						// Won or Lost depends on whether the winning player index matches pIndex.
						errorText.text += pIndex == 0 ? "Won!" : "Lost!";
						break;
					case WinningPlayer.Player1:
						errorText.text += pIndex == 1 ? "Won!" : "Lost!";
						break;
				}
				return;
			}
			// The label shows whole mana left, total minus spent, floored at 0 (5 - 7 shows 0);
			// the slider uses the float values without clamping.
			manaText.text = Mathf.Max(gameSimulationContext.manaManager.playerMana[commandForwarder.commandPlayerId] - gameSimulationContext.manaManager.playerSpentMana[commandForwarder.commandPlayerId], 0).ToString();
			manaSlider.value = gameSimulationContext.manaManager.GetPlayerManaFloat(commandForwarder.commandPlayerId) - gameSimulationContext.manaManager.GetPlayerSpentManaFloat(commandForwarder.commandPlayerId);
			// Test keys: D marks the card in slot 0 as played directly on the deck dealer,
			// bypassing the command forwarder; Q to R spawn units 0 to 3 and 1 to 3 click cards 0
			// to 2.
			if (Input.GetKeyUp(KeyCode.D))
			{
				int commandPlayerId = commandForwarder.commandPlayerId;
				gameSimulationContext.deckDealer.CardWasPlayed(commandPlayerId, gameSimulationContext.deckDealer.GetCardInSlot(commandPlayerId, 0));
			}
			if (Input.GetKeyUp(KeyCode.Q))
			{
				UnitClicked(0);
			}
			if (Input.GetKeyUp(KeyCode.W))
			{
				UnitClicked(1);
			}
			if (Input.GetKeyUp(KeyCode.E))
			{
				UnitClicked(2);
			}
			if (Input.GetKeyUp(KeyCode.R))
			{
				UnitClicked(3);
			}
			if (Input.GetKeyUp(KeyCode.Alpha1))
			{
				CardClicked(0);
			}
			if (Input.GetKeyUp(KeyCode.Alpha2))
			{
				CardClicked(1);
			}
			if (Input.GetKeyUp(KeyCode.Alpha3))
			{
				CardClicked(2);
			}
		}
	}
}
