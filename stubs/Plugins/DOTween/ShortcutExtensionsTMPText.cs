// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOColor(this TextMeshProUGUI target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(target, () => target.color, x => target.color = x, endValue, duration,
                TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener DOFade(this TextMeshProUGUI target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.color.a, x =>
            {
                Color color = target.color;
                color.a = x;
                target.color = color;
            }, endValue, duration, TweenValues.Lerp, TweenValues.Add);
        }
    }
}
