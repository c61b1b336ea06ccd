// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.alpha, x => target.alpha = x, endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.color.a, x =>
            {
                Color color = target.color;
                color.a = x;
                target.color = color;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(target, () => target.color, x => target.color = x, endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f)
                endValue = 1f;
            else if (endValue < 0f)
                endValue = 0f;
            return new TweenerCore<float>(target, () => target.fillAmount, x => target.fillAmount = x, endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector2>(target, () => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                Vector2 size = TweenValues.Snap(x, snapping);
                target.preferredWidth = size.x;
                target.preferredHeight = size.y;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.verticalNormalizedPosition,
                x => target.verticalNormalizedPosition = TweenValues.Snap(x, snapping), endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector2>(target, () => target.anchoredPosition, x => target.anchoredPosition = TweenValues.Snap(x, snapping),
                endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 position = target.anchoredPosition;
                position.x = TweenValues.Snap(x, snapping);
                target.anchoredPosition = position;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.anchoredPosition.y, x =>
            {
                Vector2 position = target.anchoredPosition;
                position.y = TweenValues.Snap(x, snapping);
                target.anchoredPosition = position;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector2>(target, () => target.sizeDelta, x => target.sizeDelta = TweenValues.Snap(x, snapping),
                endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        /// <summary>
        /// Shakes the anchored position around where it began and ends there: vibrato shakes a
        /// second, each turned at most randomness degrees from the opposite of the last, fading
        /// out when fadeOut.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10,
                                               float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // Each shake here gets an equal share of the duration, and its angles come from
            // System.Random; DOTween draws the angles from UnityEngine.Random and, with fadeOut,
            // gives later shakes longer spans.
            int shakes = Math.Max(2, (int)(vibrato * duration));
            Vector2[] points = new Vector2[shakes + 1];
            System.Random random = new System.Random();
            double angle = random.NextDouble() * 360.0;
            for (int i = 0; i < shakes; i++)
            {
                float amplitude = fadeOut ? strength * (1f - (float)i / shakes) : strength;
                points[i] = new Vector2((float)(Math.Cos(angle * Math.PI / 180.0) * amplitude), (float)(Math.Sin(angle * Math.PI / 180.0) * amplitude));
                angle = angle + 180.0 + (random.NextDouble() * 2.0 - 1.0) * randomness;
            }
            points[shakes] = new Vector2(0f, 0f);
            return new TweenerCore<Vector2>(target, () => target.anchoredPosition, x => target.anchoredPosition = TweenValues.Snap(x, snapping),
                target.anchoredPosition, duration, (start, end, t) =>
                {
                    if (t <= 0f)
                        return start;
                    if (t >= 1f)
                        return start;
                    float along = t * shakes;
                    int index = (int)along;
                    Vector2 from = index == 0 ? new Vector2(0f, 0f) : points[index - 1];
                    Vector2 offset = TweenValues.Lerp(from, points[index], along - index);
                    return new Vector2(start.x + offset.x, start.y + offset.y);
                }, null);
        }
    }
}
