// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localScale, x => target.localScale = x, endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.localScale.x, x =>
            {
                Vector3 scale = target.localScale;
                scale.x = x;
                target.localScale = scale;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.localScale.y, x =>
            {
                Vector3 scale = target.localScale;
                scale.y = x;
                target.localScale = scale;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector3>(target, () => target.localPosition, x => target.localPosition = TweenValues.Snap(x, snapping),
                endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.position.x, x =>
            {
                Vector3 position = target.position;
                position.x = TweenValues.Snap(x, snapping);
                target.position = position;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.position.y, x =>
            {
                Vector3 position = target.position;
                position.y = TweenValues.Snap(x, snapping);
                target.position = position;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        /// <summary>
        /// Fast turns each axis the shorter way to the end angles; LocalAxisAdd turns by the given
        /// angles around the transform's own axes.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // This stub's RotateMode has only Fast and LocalAxisAdd; DOTween's also has
            // FastBeyond360 and WorldAxisAdd.
            if (mode == RotateMode.LocalAxisAdd)
            {
                return new TweenerCore<Quaternion>(target, () => target.rotation, x => target.rotation = x, Quaternion.identity, duration,
                    (start, end, t) => start * Quaternion.Euler(endValue.x * t, endValue.y * t, endValue.z * t), null);
            }
            return new TweenerCore<Vector3>(target, () => target.rotation.eulerAngles, x => target.rotation = Quaternion.Euler(x.x, x.y, x.z),
                endValue, duration, (start, end, t) => new Vector3(
                    start.x + ShortestAngle(start.x, end.x) * t,
                    start.y + ShortestAngle(start.y, end.y) * t,
                    start.z + ShortestAngle(start.z, end.z) * t), TweenValues.Add);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return new TweenerCore<Quaternion>(target, () => target.localRotation, x => target.localRotation = x, endValue, duration,
                TweenValues.Lerp, null);
        }

        /// <summary>
        /// Punches the scale towards punch and back, vibrating vibrato times a second and ending
        /// where it began; elasticity (0 to 1) is how far it swings back past the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int swings = Math.Max(2, (int)(vibrato * duration));
            if (elasticity < 0f)
                elasticity = 0f;
            else if (elasticity > 1f)
                elasticity = 1f;
            return new TweenerCore<Vector3>(target, () => target.localScale, x => target.localScale = x, punch, duration,
                (start, end, t) =>
                {
                    if (t >= 1f)
                        return start;
                    float wave = (float)Math.Sin(t * Math.PI * swings) * (1f - t);
                    if (wave < 0f)
                        wave *= elasticity;
                    return new Vector3(start.x + end.x * wave, start.y + end.y * wave, start.z + end.z * wave);
                }, null);
        }

        static float ShortestAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f)
                delta -= 360f;
            else if (delta < -180f)
                delta += 360f;
            return delta;
        }
    }
}
