// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Holds the running top-level tweens and advances them once per frame on EngineLoop.Tick.
    /// </summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Spawn(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.Tick += Update;
            }
            tweens.Add(t);
        }

        /// <summary>
        /// A tween placed in a sequence is no longer updated by itself.
        /// </summary>
        internal static void Adopt(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void Despawn(Tween t)
        {
            if (!t.active)
                return;
            t.active = false;
            t.isPlaying = false;
            Sequence sequence = t as Sequence;
            if (sequence != null)
                sequence.KillNested();
            tweens.Remove(t);
        }

        /// <summary>
        /// Callbacks are guarded as DOTween's safe mode does: a failing callback is logged and the
        /// tween goes on.
        /// </summary>
        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        static void Update()
        {
            if (tweens.Count == 0)
                return;
            Tween[] running = tweens.ToArray();
            foreach (Tween t in running)
            {
                if (!t.active || t.sequenceParent != null)
                    continue;
                if (t.IsTargetDestroyed)
                {
                    Despawn(t);
                    continue;
                }
                if (!t.isPlaying)
                    continue;
                float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay)
                        continue;
                    dt = t.elapsedDelay - t.delay;
                    t.delayComplete = true;
                }
                if (t.playPending)
                {
                    t.playPending = false;
                    Invoke(t.onPlay);
                    if (!t.active || !t.isPlaying)
                        continue;
                }
                t.GotoElapsed(t.isBackwards ? t.elapsed - dt : t.elapsed + dt, Tween.UpdateMode.Update);
                if (t.active && t.isComplete)
                {
                    t.isPlaying = false;
                    if (t.autoKill)
                        Despawn(t);
                }
            }
        }
    }
}
