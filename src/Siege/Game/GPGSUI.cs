using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows whether the player is signed in to Google Play Games.
    /// </summary>
    public class GPGSUI : MonoBehaviour
    {
        public static GPGSUI instance;

        public GameObject signedInDisplay;
        public GameObject signedOutDisplay;

        void Awake()
        {
            instance = this;
            SetGPGConnectionState(false);
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void SetGPGConnectionState(bool connected)
        {
            if (signedInDisplay != null)
            {
                signedInDisplay.SetActive(connected);
            }
            if (signedOutDisplay != null)
            {
                signedOutDisplay.SetActive(!connected);
            }
        }
    }
}
