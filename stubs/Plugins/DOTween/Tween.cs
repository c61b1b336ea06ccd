// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween's time is kept as the elapsed time over all its loops (delay excluded); every
    /// update, goto and completion moves that time and renders the tween there.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal AnimationCurve customEase;
        internal bool isRelative;
        internal bool autoKill = true;
        internal bool isIndependentUpdate;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool playPending = true;
        internal bool isBackwards;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool rendered;
        internal float elapsed;
        internal bool zeroDurationAtEnd;
        internal int completedLoops;
        internal Sequence sequenceParent;
        internal TweenCallback onStart;
        internal TweenCallback onPlay;
        internal TweenCallback onUpdate;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;

        internal enum UpdateMode
        {
            Update,
            Goto,
            Complete
        }

        internal float TotalDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal bool IsTargetDestroyed
        {
            get
            {
                UnityEngine.Object unityTarget = target as UnityEngine.Object;
                return !ReferenceEquals(unityTarget, null) && unityTarget == null;
            }
        }

        internal abstract void Startup();

        /// <summary>
        /// Renders the tween at newPosition inside loop newLoop, coming from prevPosition inside prevLoop.
        /// </summary>
        internal abstract void Apply(int prevLoop, float prevPosition, int newLoop, float newPosition, bool firstRender, UpdateMode mode);

        /// <summary>
        /// A curve with no keys (a curve field nobody set) counts as no curve, so the tween keeps
        /// its ease instead of standing still at 0.
        /// </summary>
        internal float Ease01(float t)
        {
            if (customEase != null && customEase.length > 0)
                return customEase.Evaluate(t);
            return EaseManager.Evaluate(easeType, t);
        }

        /// <summary>
        /// The position inside one loop as seen by the content, mirrored on the backward legs of a yoyo.
        /// </summary>
        internal float LoopTime(int loop, float position)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                return duration - position;
            return position;
        }

        void Locate(float time, bool atEnd, out int loop, out float position, out int completed)
        {
            if (duration <= 0f)
            {
                loop = 0;
                position = 0f;
                completed = atEnd ? Math.Max(loops, 1) : 0;
                return;
            }
            if (loops >= 0 && time >= TotalDuration)
            {
                completed = loops;
                loop = loops - 1;
                position = duration;
                return;
            }
            completed = (int)(time / duration);
            loop = completed;
            position = time - completed * duration;
            if (position < 0f)
                position = 0f;
        }

        internal void RefreshComplete()
        {
            if (isBackwards)
                isComplete = duration <= 0f ? !zeroDurationAtEnd : elapsed <= 0f;
            else
                isComplete = loops >= 0 && (duration <= 0f ? zeroDurationAtEnd : elapsed >= TotalDuration);
        }

        /// <summary>
        /// Moves the tween to the given elapsed time (clamped to its length) and renders it; a
        /// zero-length tween is at its end for any time above zero.
        /// </summary>
        internal void GotoElapsed(float time, UpdateMode mode)
        {
            if (!active)
                return;
            if (!startupDone)
            {
                startupDone = true;
                try
                {
                    Startup();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween's getter failed and the tween was killed: " + e.Message);
                    TweenManager.Despawn(this);
                    return;
                }
            }
            bool callbacks = mode == UpdateMode.Update;
            if (callbacks && !playedOnce)
            {
                playedOnce = true;
                TweenManager.Invoke(onStart);
            }

            bool atEnd = false;
            if (duration <= 0f)
            {
                atEnd = time > 0f;
                time = 0f;
            }
            else if (time < 0f)
            {
                time = 0f;
            }
            else if (loops >= 0 && time > TotalDuration)
            {
                time = TotalDuration;
            }

            bool first = !rendered;
            if (!first && time == elapsed && atEnd == zeroDurationAtEnd)
                return;
            rendered = true;

            int prevLoop, newLoop, prevCompleted, newCompleted;
            float prevPosition, newPosition;
            Locate(elapsed, zeroDurationAtEnd, out prevLoop, out prevPosition, out prevCompleted);
            Locate(time, atEnd, out newLoop, out newPosition, out newCompleted);
            elapsed = time;
            zeroDurationAtEnd = atEnd;
            completedLoops = newCompleted;

            try
            {
                Apply(prevLoop, prevPosition, newLoop, newPosition, first, mode);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target could not be set and the tween was killed: " + e.Message);
                TweenManager.Despawn(this);
                return;
            }
            if (!active)
                return;

            if (callbacks)
            {
                TweenManager.Invoke(onUpdate);
                if (newCompleted != prevCompleted)
                    TweenManager.Invoke(onStepComplete);
            }
            bool wasComplete = isComplete;
            RefreshComplete();
            if (isComplete && !wasComplete && mode != UpdateMode.Goto)
                TweenManager.Invoke(onComplete);
        }
    }
}
