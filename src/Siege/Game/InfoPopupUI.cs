/*
 * Awake puts the component in a static field; ShowInfo fills both labels and opens the popup
 * through its handler, and Close hides it.
 */
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A message with a header and an OK button.
    /// </summary>
    public class InfoPopupUI : MonoBehaviour
    {
        public static InfoPopupUI instance;

        public PopupHandler disabler;
        public GameObject dimmer;
        public TextMeshProUGUI headerLabel;
        public TextMeshProUGUI messageLabel;

        void Awake()
        {
            instance = this;
        }

        public void ShowInfo(string message, string header, bool dimBackground = true)
        {
            headerLabel.text = header;
            messageLabel.text = message;
            // Passing false turns the dimmer off, so the screen behind the popup is not darkened.
            dimmer.SetActive(dimBackground);
            disabler.Show();
        }

        public void Close()
        {
            disabler.Hide();
        }
    }
}
