using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Put on a button that sends a server request: while a request is on its way, every such
    /// button is made non-interactable, so a second tap cannot send a second request.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonLimiter : MonoBehaviour
    {
        private static readonly List<ButtonLimiter> limiters = new List<ButtonLimiter>();
        private static bool serverButtonsDisabled;

        private Button button;

        void Awake()
        {
            button = GetComponent<Button>();
            limiters.Add(this);
        }

        void OnEnable()
        {
            Apply();
        }

        void OnDestroy()
        {
            limiters.Remove(this);
        }

        private void Apply()
        {
            if (button != null)
            {
                button.interactable = !serverButtonsDisabled;
            }
        }

        public static void DisableServerButtons(string requestUrl)
        {
            serverButtonsDisabled = true;
            for (int i = 0; i < limiters.Count; i++)
            {
                limiters[i].Apply();
            }
        }

        public static void EnableServerButtons()
        {
            if (!serverButtonsDisabled)
            {
                return;
            }
            serverButtonsDisabled = false;
            for (int i = 0; i < limiters.Count; i++)
            {
                limiters[i].Apply();
            }
        }
    }
}
