// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}
