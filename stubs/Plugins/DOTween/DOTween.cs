// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>
        /// Only Vector2 and int overloads here; DOTween's To takes many more types.
        /// </summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(null, getter, setter, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int>(null, getter, setter, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }
    }
}
