/*
 * Removes an inbox message on the server and grants any rewards attached to it, then runs an
 * optional callback. On success, currency animates into the header, and chests or cards are queued
 * once that animation ends. Input is locked while both kinds are pending. Achievements and the
 * player refresh follow, then the callback. On failure only an error popup may appear, and the
 * callback does not run. JoinClanWebRequest uses this to consume an invitation.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using System;

namespace Dalvodor.Siege.Game
{
    public class RemoveInboxMessageRequest : QueuedWebAPIRequest
    {
        private Action callback;

        public RemoveInboxMessageRequest()
        {
        }

        public void Send(string messageid, Action callback = null)
        {
            this.callback = callback;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/removeinboxmessage/{1}",
                        GameMaster.instance.pmc.sessionToken, messageid),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            RemoveInboxMessagePayload payload = JsonConvert.DeserializeObject<RemoveInboxMessagePayload>(resp.DataAsText);
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (payload.Succeeded)
            {
                // Animations run only when the message carried a currency or any chest or card
                // list. A plain message goes straight to the refresh below.
                if (payload.DustAwarded > 0 || payload.GoldAwarded > 0 || payload.GemsAwarded > 0 ||
                   payload.RunesAwarded > 0 || payload.ChestPayloads != null || payload.CardPayloads != null)
                {

                    // The lock needs both a currency award and a non-empty chest or card list, the
                    // same as for daily deals.
                    bool lockForSecondaryReward =
                        (payload.DustAwarded > 0 || payload.GoldAwarded > 0 || payload.GemsAwarded > 0 ||
                        payload.RunesAwarded > 0) && (payload.ChestPayloads != null && payload.ChestPayloads.Count > 0 ||
                        payload.CardPayloads != null && payload.CardPayloads.Count > 0);
                    
                    if (lockForSecondaryReward)
                    {
                        TutorialUI.instance.clickBlock.SetActive(true);
                        pmc.mainMenu.SetScrollLock(true, -100);
                    }

                    pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0,
                        payload.DustAwarded, payload.RunesAwarded, Vector3.zero, new Vector3(1.5f, -1f, 0),
                        Vector3.zero, new Vector3(1.5f, 1f, 0), Vector3.zero, () =>
                        {
                            if (lockForSecondaryReward)
                            {
                                // Unlike the daily deal, the click block is lifted here whatever
                                // tutorial is active.
                                TutorialUI.instance.clickBlock.SetActive(false);
                                pmc.mainMenu.SetScrollLock(false, -100);
                            }

                            // Rewards are queued only when the payload includes a player, and then
                            // only if a chest or card list is present.
                            if (payload.Player != null)
                            {
                                if (payload.ChestPayloads != null || payload.CardPayloads != null)
                                {
                                    pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player);

                                }
                            }
                        });

                    
                }

                pmc.ReportAchievements(payload.AchievementPayloads);
                pmc.RefreshRemotePlayer(payload.Player);

                // The callback runs after the refresh but before the header animation's callback,
                // which may still be pending.
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                // On failure the player is not refreshed and the callback is skipped.
                if (!string.IsNullOrEmpty(payload.ErrorMessage))
                {
                    InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, I2.Loc.ScriptLocalization.Get("IAPErrorTitle"), false);
                }
            }
        }
    }
}
