/*
 * Moves a panel between two anchored positions through a small state machine: None, Expanding,
 * Delaying, Retracting, and back to None. Tween completion callbacks advance the state after each
 * move, and Update counts the Delaying state down and then retracts. Every move first kills the
 * tween in progress, so a new move starts from wherever the panel is at that moment.
 */
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A slide-out control panel (replay and trainer controls). Opening it starts a countdown after
    /// which it retracts by itself; setting autoRetractDelay while it waits restarts the countdown,
    /// so using a control keeps the panel open. Timing ignores timeScale, so it works while a
    /// replay is paused.
    /// </summary>
    public class ExpandingMenuUI : MonoBehaviour
    {
        public enum AnimState
        {
            None,
            Expanding,
            Delaying,
            Retracting
        }

        public RectTransform menuRect;
        public Vector2 retractedPosition;
        public Vector2 expandedPosition;
        public float animDuration = 0.25f;
        public Ease animEase = Ease.OutCubic;
        [SerializeField]
        private float retractDelay = 3f;

        /// <summary>
        /// Expanding and Retracting last only while a move tween runs; Update counts down only in
        /// Delaying.
        /// </summary>
        public AnimState retractState { get; private set; }

        private float retractTimer;
        private Tweener moveTween;

        /// <summary>
        /// Only a panel that is already waiting has its countdown restarted; while it is expanding,
        /// the completion callback reads the new retractDelay itself.
        /// </summary>
        public float autoRetractDelay
        {
            get { return retractDelay; }
            set
            {
                retractDelay = value;
                if (retractState == AnimState.Delaying)
                {
                    retractTimer = value;
                }
            }
        }

        public void ToggleDisplay()
        {
            // A press during a retraction reverses it from its current position; a press while the
            // panel is expanding or waiting retracts it.
            if (retractState == AnimState.None || retractState == AnimState.Retracting)
            {
                Expand();
            }
            else
            {
                Retract();
            }
        }

        /// <summary>
        /// Snaps to the retracted position at once, with no animation.
        /// </summary>
        public void Reset()
        {
            KillTween();
            retractState = AnimState.None;
            retractTimer = 0f;
            if (menuRect != null)
            {
                menuRect.anchoredPosition = retractedPosition;
            }
        }

        private void Expand()
        {
            KillTween();
            retractState = AnimState.Expanding;
            if (menuRect == null)
            {
                // Without a rect there is nothing to move, so the countdown starts straight away.
                retractState = AnimState.Delaying;
                retractTimer = retractDelay;
                return;
            }
            // The countdown starts only once the move has finished: with the defaults the panel
            // stays fully open 3s after its 0.25s slide.
            moveTween = menuRect.DOAnchorPos(expandedPosition, animDuration).SetEase(animEase).SetUpdate(true).OnComplete(() =>
            {
                moveTween = null;
                retractState = AnimState.Delaying;
                retractTimer = retractDelay;
            });
        }

        private void Retract()
        {
            KillTween();
            retractState = AnimState.Retracting;
            if (menuRect == null)
            {
                // Without a rect the panel is closed at once.
                retractState = AnimState.None;
                return;
            }
            moveTween = menuRect.DOAnchorPos(retractedPosition, animDuration).SetEase(animEase).SetUpdate(true).OnComplete(() =>
            {
                moveTween = null;
                retractState = AnimState.None;
            });
        }

        private void KillTween()
        {
            if (moveTween != null)
            {
                moveTween.Kill();
                moveTween = null;
            }
        }

        private void Update()
        {
            if (retractState != AnimState.Delaying)
            {
                return;
            }

            // Unscaled time, so a paused replay still counts down; with 3s at 60 frames a second
            // the panel retracts after about 180 frames.
            retractTimer -= Time.unscaledDeltaTime;
            if (retractTimer <= 0f)
            {
                Retract();
            }
        }
    }
}
