// Stand-in for the Prime31 Etcetera and Google Cloud Messaging plug-ins (Prime31): alerts and local notifications are written to the log; push registration succeeds with a token made here.
using System;
using UnityEngine;

namespace Prime31
{
    public class EtceteraAndroidManager : MonoBehaviour
    {
        /// <summary>
        /// Raised with the text of the alert button that was pressed: never, as nobody presses one,
        /// so no handler is kept.
        /// </summary>
        public static event Action<string> alertButtonClickedEvent { add { } remove { } }
    }
}
