using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// An attack that vets the candidates of a target search itself.
    /// </summary>
    public interface ITargetVerification
    {
        bool VerifyTargetObject(ISpatialObject spatialObject);
    }
}
