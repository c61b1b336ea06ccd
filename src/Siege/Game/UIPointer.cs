/*
 * Runs one looping tween on the pointing hand's RectTransform, chosen by the action passed to
 * Initialize. A tap is a yoyo scale pulse; a swipe is a vertical slide from the hand's current
 * anchored position that snaps back and repeats. Only one loop is kept at a time: Initialize and
 * OnDestroy both go through KillTween, so calling Initialize again replaces the old loop instead
 * of stacking a second one.
 */
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The tutorial's pointing hand: it taps in place or swipes up or down from where it was put,
    /// looping until it is destroyed. It ignores timeScale because the tutorial may pause the
    /// battle.
    /// </summary>
    public class UIPointer : MonoBehaviour
    {
        public enum UIPointerAction
        {
            Tap,
            SwipeUp,
            SwipeDown
        }

        public RectTransform hand;
        public float tapScale = 0.8f;
        public float tapDuration = 0.4f;
        public float swipeDistance = 200f;
        public float swipeDuration = 0.8f;

        private Tweener loopTween;

        public void Initialize(UIPointerAction action)
        {
            KillTween();
            if (hand == null)
            {
                hand = GetComponent<RectTransform>();
            }

            // Swipes start from the position at the time of the call. For example, y 100 with
            // swipeDistance 200 slides to 300 for SwipeUp or to -100 for SwipeDown.
            Vector2 start = hand.anchoredPosition;
            switch (action)
            {
                case UIPointerAction.Tap:
                    // The hand shrinks to tapScale of the scale it has at this call and grows
                    // back, forever. With the defaults, a scale of 1 goes to 0.8 and back every
                    // 0.8 seconds.
                    loopTween = hand.DOScale(hand.localScale * tapScale, tapDuration).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo);
                    break;
                case UIPointerAction.SwipeUp:
                    // Restart snaps the hand back to start.y at the end of each loop instead of
                    // sliding back, so it reads as repeated upward swipes.
                    loopTween = hand.DOAnchorPosY(start.y + swipeDistance, swipeDuration).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Restart);
                    break;
                case UIPointerAction.SwipeDown:
                    loopTween = hand.DOAnchorPosY(start.y - swipeDistance, swipeDuration).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Restart);
                    break;
            }

            // Applied after the switch so that one call covers whichever of the three loops was
            // built.
            loopTween.SetUpdate(true);
        }

        private void KillTween()
        {
            if (loopTween != null)
            {
                loopTween.Kill();
                loopTween = null;
            }
        }

        private void OnDestroy()
        {
            KillTween();
        }
    }
}
