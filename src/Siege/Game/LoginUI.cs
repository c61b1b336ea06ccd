/*
 * Handles the username entry screen. The input field's text is mirrored into an emoji-rendering
 * text, checked for 3 to 16 characters, and sent to the player model coordinator. The outcome
 * comes back through PlayerNameAccepted, which hides the screen, or PlayerNameRejected, which
 * shows a localized error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game {
	public class LoginUI : MonoBehaviour {
		public static LoginUI instance;

        public InputField usernameField;
        public ui.EmojiText emojiText;
        public Button loginButton;

        public string defaultUsername;

		public TMPro.TextMeshProUGUI errorText;

        private PlayerModelCoordinator pmc;
        public GameObject disabler;

        private bool needsclear = false;

		void Awake() {
			// Only the first instance registers. A later one keeps running but does not replace it
			// or clear its own error text.
			if (instance != null) {
				return;
			}

			instance = this;
            errorText.text = string.Empty;
		}

		void Start() {
            // Prefills from the stored "Username" preference, which PlayerPrefs returns as empty
            // when it was never set.
            usernameField.text = PlayerPrefs.GetString("Username");
            emojiText.text = usernameField.text;
		}

        public void Show() {
            disabler.SetActive(true);
			//Move the input caret next to the emoji text
			GameObject usernameCaret = GameObject.Find("UsernameInputField Input Caret");
			if (usernameCaret != null) {
				Transform parent = emojiText.transform.parent;			
				usernameCaret.transform.SetParent(parent, true);
			}
        }

		public void OnLoginButtonClick() {
			var newUsername = usernameField.text;
			// For example, a 2-character name is rejected and a 16-character name is sent.
			if (newUsername.Length < 3 || newUsername.Length > 16) {
				errorText.text = ScriptLocalization.Get("NameLengthIssue");
				return;
			}

			errorText.text = string.Empty;
			GameMaster.instance.pmc.SetPlayerName(newUsername);
		}


		public void PlayerNameAccepted() {
			if (TutorialUI.instance != null) {
				TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.PlayerLogin);
			}

			disabler.SetActive(false);
		}

		public void PlayerNameRejected(string errorCode) {
			// The error code is used directly as the localization key.
			errorText.text = ScriptLocalization.Get(errorCode);
		}

        public void ValueChanged() {
            string val = usernameField.text;
            // Line breaks are stripped so the name stays on a single line in both the field and
            // the emoji text.
            val = val.Replace("\n", string.Empty);
            val = val.Replace("\r", string.Empty);
            usernameField.text = val;
            emojiText.text = val;
            errorText.text = string.Empty;
            needsclear = true;
		}
        private void Update()
        {
            // Stays pending until the field becomes empty. Then the emoji mesh is cleared
            // explicitly before the empty text is applied.
            if (needsclear)
            {
                if (string.IsNullOrEmpty(usernameField.text))
                {
                    needsclear = false;
                    emojiText.ClearEmojiMesh();
                    emojiText.text = usernameField.text;
                }
            }
        }
    }
}
