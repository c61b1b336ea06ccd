// Stand-in for the Prime31 Etcetera and Google Cloud Messaging plug-ins (Prime31): alerts and local notifications are written to the log; push registration succeeds with a token made here.
using System;
using UnityEngine;

namespace Prime31
{
    public class GoogleCloudMessagingManager : MonoBehaviour
    {
        /// <summary>
        /// Raised with the registration id (the push token) once registration succeeds.
        /// </summary>
        public static event Action<string> registrationSucceededEvent;

        internal static void RaiseRegistrationSucceeded(string registrationId)
        {
            Action<string> handler = registrationSucceededEvent;
            if (handler != null)
                handler(registrationId);
        }
    }
}
