// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens and callbacks placed on one timeline. Nested tweens stop updating on their own and
    /// are rendered by the sequence at its position.
    /// </summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            internal float start;
            internal Tween tween;
            internal TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsertTime;

        internal Sequence()
        {
            easeType = Ease.Linear;
            TweenManager.Spawn(this);
        }

        /// <summary>
        /// This stub refuses a tween without a word, where DOTween logs a warning when it refuses
        /// to nest one.
        /// </summary>
        bool CanAdd(Tween t)
        {
            if (!active || startupDone)
                return false;
            if (t == null || !t.active || t.sequenceParent != null || t == this)
                return false;
            return true;
        }

        internal void DoInsert(float atPosition, Tween t)
        {
            if (!CanAdd(t))
                return;
            TweenManager.Adopt(t);
            t.sequenceParent = this;
            t.autoKill = false;
            if (t.loops < 0)
                t.loops = 1;
            atPosition += t.delay;
            t.delay = 0f;
            t.delayComplete = true;
            lastInsertTime = atPosition;
            items.Add(new Item { start = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.TotalDuration);
        }

        internal void DoAppend(Tween t)
        {
            DoInsert(duration, t);
        }

        internal void DoJoin(Tween t)
        {
            DoInsert(lastInsertTime, t);
        }

        internal void DoAppendInterval(float interval)
        {
            if (!active || startupDone)
                return;
            duration += interval;
        }

        internal void DoAppendCallback(TweenCallback callback)
        {
            if (!active || startupDone || callback == null)
                return;
            items.Add(new Item { start = duration, callback = callback });
        }

        internal void KillNested()
        {
            foreach (Item item in items)
            {
                if (item.tween != null)
                {
                    item.tween.active = false;
                    item.tween.isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Startup does nothing here, so items render in the order they were added; DOTween's
        /// sequence startup sorts them by insert time first.
        /// </summary>
        internal override void Startup()
        {
        }

        float ContentTime(int loop, float position)
        {
            if (duration <= 0f)
                return zeroDurationAtEnd ? 0f : -1f;
            return Ease01(LoopTime(loop, position) / duration) * duration;
        }

        internal override void Apply(int prevLoop, float prevPosition, int newLoop, float newPosition, bool firstRender, UpdateMode mode)
        {
            bool callbacks = mode == UpdateMode.Update;
            if (duration <= 0f)
            {
                if (zeroDurationAtEnd)
                    RenderContent(-1f, 0f, callbacks);
                else
                    RenderContent(0f, -1f, callbacks);
                return;
            }
            float from = firstRender ? -1f : ContentTime(prevLoop, prevPosition);
            float to = ContentTime(newLoop, newPosition);
            if (prevLoop == newLoop || firstRender)
            {
                RenderContent(from, to, callbacks);
                return;
            }
            bool forward = newLoop > prevLoop;
            RenderContent(from, ContentTime(prevLoop, forward ? duration : 0f), callbacks);
            float loopStart = ContentTime(newLoop, forward ? 0f : duration);
            // A restarted loop begins before its first instant, so callbacks placed there fire again.
            if (forward && loopStart <= 0f)
                loopStart = -1f;
            RenderContent(loopStart, to, callbacks);
        }

        /// <summary>
        /// Renders the content at time to, having been at from, firing the callbacks passed on the way.
        /// </summary>
        void RenderContent(float from, float to, bool callbacks)
        {
            bool forward = to >= from;
            float at = Math.Max(to, 0f);
            int count = items.Count;
            for (int k = 0; k < count && active; k++)
            {
                Item item = items[forward ? k : count - 1 - k];
                if (item.callback != null)
                {
                    if (!callbacks)
                        continue;
                    bool passed = forward
                        ? item.start > from && item.start <= to
                        : item.start <= from && item.start > to;
                    if (passed)
                        TweenManager.Invoke(item.callback);
                    continue;
                }
                Tween tween = item.tween;
                if (!tween.active)
                    continue;
                if (tween.IsTargetDestroyed)
                {
                    tween.active = false;
                    continue;
                }
                if (!tween.startupDone && (to < item.start || (!forward && to <= item.start)))
                    continue;
                float local = to >= duration ? float.MaxValue : at - item.start;
                if (tween.duration <= 0f)
                    local = (forward ? to >= item.start : to > item.start) ? 1f : -1f;
                tween.GotoElapsed(local, callbacks ? UpdateMode.Update : UpdateMode.Goto);
            }
        }
    }
}
