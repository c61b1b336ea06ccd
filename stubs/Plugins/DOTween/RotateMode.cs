// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        LocalAxisAdd
    }
}
