/*
 * Asks the server to level up a card, paid with gems or not, then shows the upgrade and the
 * experience it earned. The handler reads the XP needed for the current level and the current XP
 * before applying the returned player. From these it works out the XP gained even across a
 * level-up. If the server reports failure or sends no payload, nothing changes.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class LevelUpCardWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Set by Send, but the handler reads the card id from the info panel instead.
        /// </summary>
        int leveledUpCard;
        
        public LevelUpCardWebRequest()
        {
        }

		public void Send(int cardId, bool spendGems)
		{
            leveledUpCard = cardId;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(
					string.Format(
                        serverPaths.APIUrl + "player/{0}/levelupcard/{1}/{2}",
						GameMaster.instance.pmc.sessionToken, cardId, spendGems),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

				SendRequest();
		}
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            UpgradeCardPayload payload = JsonConvert.DeserializeObject<UpgradeCardPayload>(resp.DataAsText);
            MetaRuleset ruleset = GameMaster.instance.MetaRuleset;

            // Both XP values come from the player as it stood before RefreshRemotePlayer below,
            // which keeps the gain calculation correct.
            int needXP = ruleset.ProgressionRules[pmc.player.PlayerProgress.Level];
            int existingXP = pmc.player.PlayerProgress.Experience;
            
            if (payload != null && payload.Succeeded)
            {
                // Without a level-up this is new XP minus old XP. With one, the old level's
                // requirement is added back. For example, needing 100 and having 80, then ending
                // at 30 on the next level gives 30 - 80 + 100 = 50.
                int earnedXP = payload.Player.PlayerProgress.Experience - existingXP + (payload.PlayerLeveledUp ? needXP : 0);

                Card currentCard = null;

                if (pmc.mainMenu != null)
                {
                    // The card shown in the info panel is looked up before the refresh, and that
                    // object is passed to ShowUpgrade.
                    currentCard = pmc.player.GetCardById(pmc.mainMenu.infoPanel.cardId, false);
                }
                
                HeaderStatAnimationUI.instance.AddXPDiff(earnedXP);
                
                pmc.ReportAchievements(payload.achievementPayloads);
                pmc.RefreshRemotePlayer(payload.Player);
                
                if (pmc.mainMenu != null)
                {
                    pmc.mainMenu.unlockChestPopup.Hide();
                    pmc.mainMenu.infoPanel.ShowUpgrade(earnedXP, currentCard);
                    if (payload.PlayerLeveledUp)
                    {
                        // This only marks the level-up as pending on the main menu, and nothing is
                        // shown here.
                        pmc.mainMenu.levelUpPending = true;
                    }
                }
                
            }
        }
    }
}
