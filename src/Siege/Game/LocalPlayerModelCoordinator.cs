/*
 * Runs one local player's model. Start waits for the meta ruleset, loads the player for playerId
 * from the provider, then builds that player's menu and gameplay UI. Each edit changes the model,
 * saves it through the provider under playerId, and refreshes the menu; card swaps refresh after a
 * short delay.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class LocalPlayerModelCoordinator : PlayerModelCoordinator
    {
        // 0 or 1
        public int playerId;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            // Waits one frame at a time until the meta ruleset is set, because the player model
            // and menus depend on it.
            while (GameMaster.instance.MetaRuleset == null)
            {
                yield return null;
            }

            player = playerModelProvider.GetPlayerModel(playerId);
            // Gives a loaded player without stats an empty stats object.
            if (player.Stats == null)
            {
                player.Stats = new PlayerStats();
            }
            // Waits for the menu coroutine to finish before reading the instantiated menu.
            yield return StartCoroutine(uiFactory.FactoryMainMenuUI(this));
            mainMenu = uiFactory.instantiatedMainMenuUI.GetComponent<MainMenuUI>();
            gameplayUI = uiFactory.FactoryGameUI();
        }

        public override void SetPlayerName(string newName)
        {
            player.DisplayName = newName;
            playerModelProvider.SavePlayer(playerId, player);
            PlayerNameUpdated(player, newName);
            LoginUI.instance.PlayerNameAccepted();
        }

        public override void SwapCardForCard(int newCardId, int cardIndex)
        {
            // Swaps act on the deck selected by CurrentDeck.
            player.Decks[player.CurrentDeck].SwapCardForCard(newCardId, cardIndex);

            playerModelProvider.SavePlayer(playerId, player);
            
            // Add some delay here for better UX execution of the swap
            StartCoroutine(WAitAndRefreshUIs());
        }

        public override void SwapTroop(int troopCardId, int troopIndex)
        {
            player.Decks[player.CurrentDeck].SwapTroop(troopCardId, troopIndex);

            playerModelProvider.SavePlayer(playerId, player);

            // Add some delay here for better UX execution of the swap
            StartCoroutine(WAitAndRefreshUIs());
        }

        IEnumerator WAitAndRefreshUIs()
        {
            // A 0.26-second delay before the menus refresh.
            yield return new WaitForSeconds(0.26f);
            mainMenu.RefreshUIs();
        }

        public override void AddAllCards()
        {
            player.AddAllMissingCards(GameMaster.instance.MetaRuleset);

            playerModelProvider.SavePlayer(playerId, player);

            mainMenu.RefreshUIs();
        }

        public override void LevelUpCard(int cardId, bool useGems)
        {
            player.LevelUpCard(GameMaster.instance.MetaRuleset, cardId, useGems);

            playerModelProvider.SavePlayer(playerId, player);

            mainMenu.RefreshUIs();
        }

        public override void SetPlayerKingdom(KingdomId kingdomId)
        {
            // Adds the kingdom only if it is new, so the awarded list never holds duplicates.
            if (!player.PlayerProgress.AwardedKingdoms.Contains(kingdomId))
            {
                player.PlayerProgress.AwardedKingdoms.Add(kingdomId);
            }
            player.CurrentKingdom = kingdomId;

            playerModelProvider.SavePlayer(playerId, player);

            mainMenu.RefreshUIs();
        }
    }
}
