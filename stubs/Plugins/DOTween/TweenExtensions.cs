// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
namespace DG.Tweening
{
    /// <summary>
    /// Control of a running tween. A tween inside a sequence is controlled through its sequence.
    /// </summary>
    public static class TweenExtensions
    {
        static bool Controllable(Tween t)
        {
            return t != null && t.active && t.sequenceParent == null;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!Controllable(t) || t.isPlaying)
                return t;
            if (t.isComplete)
                return t;
            t.isPlaying = true;
            t.playPending = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (!Controllable(t))
                return t;
            t.isPlaying = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!Controllable(t))
                return;
            if (t.isBackwards)
            {
                t.isBackwards = false;
                t.RefreshComplete();
            }
            t.Play();
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Controllable(t))
                return;
            if (!t.isBackwards)
            {
                t.isBackwards = true;
                t.isPlaying = false;
                t.RefreshComplete();
            }
            t.Play();
        }

        /// <summary>
        /// Sends the tween to its end (its start when playing backwards) and fires OnComplete.
        /// A tween that loops forever can't complete.
        /// </summary>
        public static void Complete(this Tween t)
        {
            if (!Controllable(t) || t.loops < 0 || t.isComplete)
                return;
            t.delayComplete = true;
            t.GotoElapsed(t.isBackwards ? -1f : t.TotalDuration + 1f, Tween.UpdateMode.Complete);
            if (!t.active)
                return;
            t.isPlaying = false;
            if (t.autoKill)
                TweenManager.Despawn(t);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t))
            {
                if (t != null && t.sequenceParent != null)
                {
                    t.active = false;
                    t.isPlaying = false;
                }
                return;
            }
            if (complete)
            {
                t.autoKill = false;
                t.Complete();
            }
            TweenManager.Despawn(t);
        }

        /// <summary>
        /// Moves the tween to a time (delay excluded, loops included) without firing callbacks; it
        /// stays paused unless andPlay.
        /// </summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!Controllable(t))
                return;
            t.delayComplete = true;
            t.elapsedDelay = t.delay;
            t.GotoElapsed(to, Tween.UpdateMode.Goto);
            if (!t.active)
                return;
            t.isPlaying = false;
            if (andPlay)
                t.Play();
        }

        public static bool IsPlaying(this Tween t)
        {
            if (t == null || !t.active)
                return false;
            if (t.sequenceParent != null)
                return t.sequenceParent.active && t.sequenceParent.isPlaying && !t.isComplete;
            return t.isPlaying;
        }

        public static int CompletedLoops(this Tween t)
        {
            if (t == null || !t.active)
                return 0;
            return t.completedLoops;
        }
    }
}
