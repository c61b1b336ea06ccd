using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The boot scene's error panels for a failed version check and for a server that is down.
    /// </summary>
    public class BootErrorCanvas : MonoBehaviour
    {
        public static BootErrorCanvas instance;

        public GameObject versionErrorDisplay;
        public GameObject serverStatusDisplay;

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
