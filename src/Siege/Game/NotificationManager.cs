/*
 * Schedules and cancels local Android notifications for the player and forwards the device push
 * token to the server. Awake sets the single instance and restores the ids of earlier
 * notifications from PlayerPrefs, so they can still be cancelled after a restart. Once Initialize
 * has run, losing focus or quitting cancels all pending notifications and schedules reminders from
 * chests, the champion chest, the clan donation timer and rune cooldowns, and regaining focus
 * cancels them again. Tokens from the iOS callback and from cloud messaging registration land in
 * one static field that UpdatePushToken reads.
 */
using UnityEngine;
using Newtonsoft.Json;
using Prime31;
using System;
using System.Collections; 
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class NotificationManager : MonoBehaviour
    {
        public static NotificationManager instance;

        public bool hasInitialized { get; set; }

        private List<int> androidNotificationIDs = new List<int>();

        private static string _pushRegistration;

        void Awake()
        {
            instance = this;

            // ScheduleNotification stores the ids as a JSON int list. When the key is absent, the
            // empty list from the field initializer stays.
            string androidIds = PlayerPrefs.GetString("android_notifications", string.Empty);
            if (!string.IsNullOrEmpty(androidIds))
            {
                androidNotificationIDs = JsonConvert.DeserializeObject<List<int>>(androidIds);
            }
        }

        public void Initialize()
        {
            // Setting this flag is what lets OnApplicationFocus and OnApplicationQuit start
            // scheduling notifications.
            hasInitialized = true;
            // Once per menu build: a restart builds the menus again.
            GoogleCloudMessagingManager.registrationSucceededEvent -= OnGMCRegistration;
            GoogleCloudMessagingManager.registrationSucceededEvent += OnGMCRegistration;
            // Registration finishes asynchronously through registrationSucceededEvent, which leads
            // to OnGMCRegistration.
            GoogleCloudMessaging.register("YOUR_GCM_SENDER_ID");
        }

        public void RegisterForNotification()
        {
        }

        private IEnumerator CheckForIosPushTokenRoutine()
        {
            yield break;
        }

        /// <summary>
        /// BitConverter gives dash-separated hex pairs, so the bytes {0xAB, 0x01} become "AB-01"
        /// and are stored as "AB01". A null array returns early and leaves the stored token
        /// unchanged.
        /// </summary>
        public static void OnIosPushTokenRetrieved(byte[] bytes)
        {
            if (bytes == null)
            {
                Debug.Log("No token loaded");
                return;
            }

            string hex = System.BitConverter.ToString(bytes);
            Debug.Log("byteconversioncomplete");
            if (!string.IsNullOrEmpty(hex))
            {
                _pushRegistration = hex.Replace("-", string.Empty);
            }
            Debug.Log("bytereplacecomplete");
            if (instance != null)
            {
                instance.UpdatePushToken();
            }
        }

        /// <summary>
        /// This is static so the event can reach it without an instance. The token is kept in the
        /// static field even when no instance exists yet.
        /// </summary>
        public static void OnGMCRegistration(string gcm)
        {
            _pushRegistration = gcm;
            if (NotificationManager.instance != null)
            {
                NotificationManager.instance.UpdatePushToken();
            }
        }

        /// <summary>
        /// Sends only when a token is known, the player is loaded, and no battle is running or
        /// being rejoined. The token is compared with both the iOS and the cloud messaging ids on
        /// the player and is sent only if it matches neither.
        /// </summary>
        public void UpdatePushToken()
        {
            if (_pushRegistration != null && GameMaster.instance.pmc.player != null && !GameMaster.instance.IsInABattle() && !GameMaster.instance.pmc.isReJoiningBattle)
            {
                Debug.Log("updatecheck1complete");
                if (GameMaster.instance.pmc.player.iOSPushToken != _pushRegistration && GameMaster.instance.pmc.player.GcmRegistrationID != _pushRegistration)
                {
                    Debug.Log("sendingtokenrequest");
                    new PushTokenUpdateWebRequest().Send(GameMaster.GetPlatform(), _pushRegistration);
                }
            }
        }

        private void remoteRegistrationSucceeded(string deviceToken)
        {
            Debug.Log("remoteRegistrationSucceeded with deviceToken: " + deviceToken);
        }


        private void remoteRegistrationFailed(string error)
        {
            Debug.Log("remoteRegistrationFailed : " + error);
        }


        /// <summary>
        /// Cancels each tracked id one by one, then clears the list and also issues the cancel-all
        /// call.
        /// </summary>
        public void CancelAllNotifications()
        {
            foreach (int androidNotificationID in androidNotificationIDs)
            {
                Prime31.EtceteraAndroid.cancelNotification(androidNotificationID);
            }
            androidNotificationIDs.Clear();
            Prime31.EtceteraAndroid.cancelAllNotifications();
        }

        /// <summary>
        /// Cancels first, so repeated calls replace the schedule instead of stacking duplicates. It
        /// schedules one notification per unlocking chest at its remaining open time, a 30-second
        /// reminder when chests exist but none is unlocking, one when the champion chest count is
        /// below 1, one while a clan member's next donation request time is still ahead, and one
        /// per rune still on cooldown.
        /// </summary>
        public void SchedulePlayerNotifications(Player player)
        {
            CancelAllNotifications();
            Debug.Log("SchedulePlayerNotifications called");
            if (player == null || GameMaster.instance == null)
            {
                Debug.Log("Player or Gamemaster instance is null");
                return;
            }

            bool chestState = false;
            bool unlockableChestState = false;
            Debug.Log("Checking chests");
            var forgoters = 0;
            foreach (ChestSlot chestSlot in player.PlayerProgress.CurrentChests)
            {
                if (chestSlot == null)
                {
                    forgoters++;
                    continue;
                }

                chestState = true;
                if (chestSlot.IsUnlocking)
                {
                    TimeSpan span = chestSlot.TimeToOpen(GameMaster.instance.MetaRuleset, player, GameMaster.instance.ClientTimeUTC());
                    // The chest's ChestName plus "_Name" is the subterm that fills the placeholder
                    // in the ChestUnlocked text.
                    ScheduleLocalNotification(span, "ChestUnlocked", GameMaster.instance.MetaRuleset.GetChestById(chestSlot.Rarity).ChestName + "_Name");
                    unlockableChestState = true;
                }
                    forgoters++;
            }

            Debug.Log("Checking forgot");
            // For example, two filled slots with neither unlocking give chestState true and
            // unlockableChestState false, so the ForgotUnlock reminder is scheduled for 30
            // seconds.
            if (chestState && !unlockableChestState)
            {
                ScheduleLocalNotification(TimeSpan.FromSeconds(30), "ForgotUnlock");
            }
            
            Debug.Log("Checking champion chests");
            if (player.ChampionChestCount < 1)
            {
                TimeSpan span = player.NextChampionChest - GameMaster.instance.ClientTimeUTC();
                ScheduleLocalNotification(span, "ChampionChestReady");
            }

            Debug.Log("Checking donation requests");
            if (!String.IsNullOrEmpty(player.ClanName))
            {
                if (player.NextDonationRequestTime > GameMaster.instance.ClientTimeUTC())
                {
                TimeSpan span = player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();
                    ScheduleLocalNotification(span, "DonationRequestAvailable");
                }
            }

            Debug.Log("Checking runes");
            foreach (var runestat in player.Season.Runes)
            {
                var rule = GameMaster.instance.MetaRuleset.GetRuneRule(runestat.RuneId);
                TimeSpan span = player.GetRuneCooldownRemaining(GameMaster.instance.MetaRuleset, rule, runestat.RuneId, GameMaster.instance.ClientTimeUTC());
                // Runes with no remaining cooldown get no notification.
                if (span > TimeSpan.Zero)
                {
                    ScheduleNotification(span, string.Format(I2.Loc.ScriptLocalization.Get("RuneReadyNotif"), I2.Loc.ScriptLocalization.Get("RuneName_" + runestat.RuneId)));
                }
            }
        }

        /// <summary>
        /// The localized term acts as a format string, and its placeholder receives the localized
        /// subterm.
        /// </summary>
        public void ScheduleLocalNotification(TimeSpan span, string term, string subterm)
        {
            Debug.Log("Scheduling notification: " + term + " " + subterm + " in : " + span);
            string notificationString = string.Format(I2.Loc.ScriptLocalization.Get(term), I2.Loc.ScriptLocalization.Get(subterm));
            ScheduleNotification(span, notificationString);
        }

        public void ScheduleLocalNotification(TimeSpan span, string term)
        {
            Debug.Log("Scheduling notification: " + term + " in : " + span);
            string notificationString = I2.Loc.ScriptLocalization.Get(term);
            ScheduleNotification(span, notificationString);
        }

        private void ScheduleNotification(TimeSpan span, string notificationString)
        {
            // The delay is cut to whole seconds, so 90.7 seconds becomes 90. The same localized
            // text fills both text arguments.
            var configuration = new AndroidNotificationConfiguration((int)span.TotalSeconds, "SIEGE: World War II", notificationString, notificationString);
            configuration.largeIcon = "notification_icon";
            configuration.smallIcon = "notification_icon";
            // Each returned id is kept, and the whole list is rewritten to PlayerPrefs so Awake
            // can reload it and CancelAllNotifications can cancel it later.
            androidNotificationIDs.Add(EtceteraAndroid.scheduleNotification(configuration));
            PlayerPrefs.SetString("android_notifications", JsonConvert.SerializeObject(androidNotificationIDs));
        }

        /// <summary>
        /// Gaining focus clears pending notifications. Losing focus reschedules them for the
        /// current player, but only if GameMaster, its pmc and the player all exist.
        /// </summary>
        void OnApplicationFocus(bool isFocused)
        {
            Debug.Log("Application gaining focus: " + isFocused);

            if (!this.hasInitialized)
                return;

            if (isFocused)
            {
                CancelAllNotifications();
            }
            else
            {
                if (GameMaster.instance == null || 
                    GameMaster.instance.pmc == null || 
                    GameMaster.instance.pmc.player == null)
                {
                    return;
                }

                Debug.Log("Application not focused and initialized");
                SchedulePlayerNotifications(GameMaster.instance.pmc.player);
            }
        }

        /// <summary>
        /// Quitting schedules reminders for the current player the same way losing focus does, once
        /// Initialize has run.
        /// </summary>
        void OnApplicationQuit()
        {
            Debug.Log("Application quitting");
            if (!this.hasInitialized)
                return;

            SchedulePlayerNotifications(GameMaster.instance.pmc.player);
        }
    }
}
