// Stand-in for the Prime31 Etcetera and Google Cloud Messaging plug-ins (Prime31): alerts and local notifications are written to the log; push registration succeeds with a token made here.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        static readonly HashSet<int> scheduledNotifications = new HashSet<int>();
        static int lastNotificationId;

        /// <summary>
        /// Nobody can press a button of the logged alert. An empty negativeButton shows a single
        /// button.
        /// </summary>
        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            string buttons = string.IsNullOrEmpty(negativeButton) ? "[" + positiveButton + "]" : "[" + positiveButton + "] [" + negativeButton + "]";
            Debug.Log("Native alert: " + title + " | " + message + " | " + buttons);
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
