using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows whether the player is signed in to Google Play Games, and links devices by a code:
    /// the code asked for here, entered on another device, makes that device this player's.
    /// </summary>
    public class GPGSUI : MonoBehaviour
    {
        public static GPGSUI instance;

        public GameObject signedInDisplay;
        public GameObject signedOutDisplay;
        public InputField linkCodeField;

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

        public void OnGenerateLinkPress()
        {
            new GenerateDeviceLinkWebRequest().Send();
        }

        public void OnLinkDevicePress()
        {
            new LinkDeviceWebRequest().Send(linkCodeField.text);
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
