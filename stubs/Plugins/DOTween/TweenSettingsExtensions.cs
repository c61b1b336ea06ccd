// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Settings are chained and give back the receiver with its own static type.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.easeType = ease;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.customEase = animCurve;
            return t;
        }

        /// <summary>
        /// Ignored once the tween has started or when it sits in a sequence.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.startupDone || t.sequenceParent != null)
                return t;
            t.delay = delay < 0f ? 0f : delay;
            t.elapsedDelay = 0f;
            t.delayComplete = t.delay <= 0f;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return SetLoops(t, loops, LoopType.Restart);
        }

        /// <summary>
        /// -1 loops forever; ignored once the tween has started.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.startupDone)
                return t;
            if (loops < -1)
                loops = -1;
            else if (loops == 0)
                loops = 1;
            if (t.sequenceParent != null && loops < 0)
                loops = 1;
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// True runs the tween on unscaled time, independent of Time.timeScale.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            return SetRelative(t, true);
        }

        /// <summary>
        /// A relative tween's end value is an offset from the value it finds when it starts.
        /// </summary>
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (t == null || !t.active || t.startupDone || t is Sequence)
                return t;
            t.isRelative = isRelative;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.onPlay = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active)
                return t;
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null)
                s.DoAppend(t);
            return s;
        }

        /// <summary>
        /// Places the tween at the start of the last tween appended, joined or inserted.
        /// </summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null)
                s.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null)
                s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null)
                s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null)
                s.DoAppendCallback(callback);
            return s;
        }
    }
}
