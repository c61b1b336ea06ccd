// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
namespace DG.Tweening
{
    /// <summary>
    /// A tween of one value from the value it finds when it starts to its end value.
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            easeType = Ease.OutQuad;
        }

        internal abstract void ApplyEased(float easedTime);

        internal override void Apply(int prevLoop, float prevPosition, int newLoop, float newPosition, bool firstRender, UpdateMode mode)
        {
            float t;
            if (duration <= 0f)
                t = zeroDurationAtEnd ? 1f : 0f;
            else
                t = LoopTime(newLoop, newPosition) / duration;
            ApplyEased(Ease01(t));
        }
    }
}
