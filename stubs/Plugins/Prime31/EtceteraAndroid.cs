// Stand-in for the Prime31 Etcetera and Google Cloud Messaging plug-ins (Prime31): alerts and local notifications are written to the log; push registration succeeds with a token made here.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        sealed class Alert
        {
            internal string positiveButton;
            internal string negativeButton;
        }

        static readonly List<Alert> openAlerts = new List<Alert>();
        static readonly HashSet<int> scheduledNotifications = new HashSet<int>();
        static int lastNotificationId;

        /// <summary>
        /// Nobody can press a button of the logged alert: it stays open until AnswerAlert.
        /// An empty negativeButton shows a single button.
        /// </summary>
        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            string buttons = string.IsNullOrEmpty(negativeButton) ? "[" + positiveButton + "]" : "[" + positiveButton + "] [" + negativeButton + "]";
            Debug.Log("Native alert: " + title + " | " + message + " | " + buttons);
            openAlerts.Add(new Alert { positiveButton = positiveButton, negativeButton = negativeButton });
        }

        /// <summary>
        /// For tests only: presses the button with this text on the newest open alert that has it,
        /// and raises EtceteraAndroidManager.alertButtonClickedEvent. False when no open alert has it.
        /// </summary>
        public static bool AnswerAlert(string button)
        {
            for (int i = openAlerts.Count - 1; i >= 0; i--)
            {
                Alert alert = openAlerts[i];
                bool matches = alert.positiveButton == button || (!string.IsNullOrEmpty(alert.negativeButton) && alert.negativeButton == button);
                if (!matches)
                    continue;
                openAlerts.RemoveAt(i);
                Debug.Log("Native alert answered: [" + button + "]");
                EtceteraAndroidManager.RaiseAlertButtonClicked(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the notification to the log and gives back its id.
        /// </summary>
        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            int id = ++lastNotificationId;
            scheduledNotifications.Add(id);
            Debug.Log("Local notification " + id + " in " + config.secondsFromNow + " s: " + config.title + " | " + config.subtitle);
            return id;
        }

        public static void cancelNotification(int notificationId)
        {
            if (scheduledNotifications.Remove(notificationId))
                Debug.Log("Local notification " + notificationId + " cancelled");
        }

        public static void cancelAllNotifications()
        {
            scheduledNotifications.Clear();
            Debug.Log("All local notifications cancelled");
        }
    }
}
