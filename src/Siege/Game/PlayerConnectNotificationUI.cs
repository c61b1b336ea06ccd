/*
 * Shows a localized banner when the opponent drops out or comes back, using one DOTween sequence
 * at a time. Show and ClearText both kill any running sequence first, so a new notice replaces the
 * old fade instead of racing it. The disconnect notice fades in and stays at full alpha. The
 * reconnect notice fades in, holds, fades out and then blanks its text.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The banner that tells the player the opponent dropped out or came back. The disconnect
    /// notice stays up; the reconnect notice fades after a few seconds.
    /// </summary>
    public class PlayerConnectNotificationUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. OnDestroy clears it only while it still points at this object, so
        /// destroying an older banner does not unregister a newer one.
        /// </summary>
        public static PlayerConnectNotificationUI instance;

        public TextMeshProUGUI notificationText;
        public CanvasGroup notificationGroup;
        public float fadeDuration = 0.3f;
        public float reconnectDisplayTime = 3f;

        private Sequence fadeSequence;

        private void Awake()
        {
            instance = this;
            // Starts hidden, with empty text and zero alpha, until the first notice arrives.
            ClearText();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            // Killing the sequence stops its tweens and its blanking callback from touching this
            // object after it is destroyed.
            KillFade();
        }

        public void OnOpponentDisconnect()
        {
            Show(ScriptLocalization.Get("OpponentDisconnected"), false);
        }

        public void OnOpponentReconnect()
        {
            Show(ScriptLocalization.Get("OpponentReconnected"), true);
        }

        public void ClearText()
        {
            KillFade();
            if (notificationText != null)
            {
                notificationText.text = string.Empty;
            }
            if (notificationGroup != null)
            {
                notificationGroup.alpha = 0f;
            }
        }

        private void Show(string message, bool fadeAway)
        {
            // Without this kill, an earlier reconnect sequence could still fade out and blank the
            // new message partway through.
            KillFade();
            if (notificationText == null)
            {
                return;
            }

            notificationText.text = message;
            // With no canvas group the text changes but nothing fades, and alpha stays at whatever
            // value it had.
            if (notificationGroup == null)
            {
                return;
            }

            fadeSequence = DOTween.Sequence();
            fadeSequence.Append(notificationGroup.DOFade(1f, fadeDuration));
            // With the defaults the reconnect run is 0.3 s fade in, 3 s hold and 0.3 s fade out,
            // about 3.6 s in all.
            if (fadeAway)
            {
                fadeSequence.AppendInterval(reconnectDisplayTime);
                fadeSequence.Append(notificationGroup.DOFade(0f, fadeDuration));
                fadeSequence.AppendCallback(() => notificationText.text = string.Empty);
            }
            // Runs on unscaled time, so the banner still animates while Time.timeScale is zero.
            fadeSequence.SetUpdate(true);
            fadeSequence.Play();
        }

        private void KillFade()
        {
            if (fadeSequence != null)
            {
                fadeSequence.Kill();
                // Nulling the field lets KillFade be called again safely once the sequence is
                // gone.
                fadeSequence = null;
            }
        }
    }
}
