// Stand-in for the Prime31 Etcetera and Google Cloud Messaging plug-ins (Prime31): alerts and local notifications are written to the log; push registration succeeds with a token made here.
using System;
using UnityEngine;

namespace Prime31
{
    public static class GoogleCloudMessaging
    {
        static string registrationId;

        /// <summary>
        /// Registration always succeeds, on a later frame, with one token for the whole run.
        /// </summary>
        public static void register(string gcmSenderId)
        {
            if (registrationId == null)
                registrationId = "local-" + Guid.NewGuid().ToString("N");
            string token = registrationId;
            EngineLoop.Post(() => GoogleCloudMessagingManager.RaiseRegistrationSucceeded(token));
        }
    }
}
