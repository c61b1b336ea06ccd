/*
 * Buys a daily-deal slot with gems or not, and plays the reward animations. On success, currency
 * rewards animate into the header. Chest and card rewards are queued after that animation. When
 * both kinds arrive together, input and scrolling are locked until the queue takes over.
 * Achievements, the player refresh and the tutorial event run whether or not the purchase
 * succeeded.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PurchaseDailyDealWebRequest : QueuedWebAPIRequest
    {
        public PurchaseDailyDealWebRequest()
        {
        }

        public void Send(int slot, int rotation, bool useGems)
        {
            // Purchases use ErrorRestart, while most other requests here use
            // TimeoutRetryErrorRestart.
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            // The path order is token, slot, useGems, rotation, which differs from the parameter
            // order of Send.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "purchasedailydeal/{0}/{1}/{2}/{3}",
                        GameMaster.instance.pmc.sessionToken, slot, useGems, rotation),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
            
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PurchaseDailyDealPayload payload = JsonConvert.DeserializeObject<PurchaseDailyDealPayload>(resp.DataAsText);
            
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (payload.Succeeded)
            {
                // True only when some currency was awarded and at least one chest or card payload
                // came too. Gold 50 with one card locks, while gold 50 alone or a card alone does
                // not.
                bool lockForSecondaryReward =
                    (payload.DustAwarded > 0 || payload.GoldAwarded > 0 || payload.GemsAwarded > 0 ||
                    payload.RunesAwarded > 0) && (payload.ChestPayloads != null && payload.ChestPayloads.Count > 0 ||
                    payload.CardPayloads != null && payload.CardPayloads.Count > 0);
                
                if (lockForSecondaryReward)
                {
                    TutorialUI.instance.clickBlock.SetActive(true);
                    // The lock is released in the callback below, so the header animation and the
                    // queued chest or card rewards do not overlap user input.
                    pmc.mainMenu.SetScrollLock(true, -100);
                }

                pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, 
                    payload.DustAwarded, payload.RunesAwarded, Vector3.zero, new Vector3(1.5f, -1f, 0), 
                    Vector3.zero, new Vector3(1.5f, 1f, 0), Vector3.zero, () =>
                {
                    if (lockForSecondaryReward)
                    {
                        // The click block is lifted only when no tutorial is active, so a running
                        // tutorial keeps its own block. Scrolling is always unlocked.
                        if (pmc.player.currentActiveTutorial == Tutorial.TutorialUnknown)
                        {
                            TutorialUI.instance.clickBlock.SetActive(false);
                        }

                        pmc.mainMenu.SetScrollLock(false, -100);
                    }
                    // Chest and card rewards are queued only after the header stats callback runs,
                    // whether or not the lock was used.
                    pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player);
                });
            }
            else
            {
                // A failed purchase shows a popup only when the server sent an error message.
                // Otherwise it fails silently.
                if (!string.IsNullOrEmpty(payload.ErrorMessage))
                {
                    InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, I2.Loc.ScriptLocalization.Get("IAPErrorTitle"), false);
                }
            }

            // These run for failures too, so the player model always follows the server's reply.
            GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);

            TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardPurchased);
        }
    }
}
