// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> evaluate;
        readonly Func<T, T, T> add;
        T startValue;
        T endValue;

        /// <summary>
        /// evaluate gives the value at an eased time from the start and end values; add, when
        /// given, lets the tween be relative (end = start + end).
        /// </summary>
        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
                             Func<T, T, float, T> evaluate, Func<T, T, T> add)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            this.evaluate = evaluate;
            this.add = add;
            TweenManager.Spawn(this);
        }

        internal override void Startup()
        {
            startValue = getter();
            if (isRelative && add != null)
                endValue = add(startValue, endValue);
        }

        internal override void ApplyEased(float easedTime)
        {
            setter(evaluate(startValue, endValue, easedTime));
        }
    }
}
