using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// A shape for SpatialPartition.ListOverlappedObjects. The partition looks only at objects
    /// within shapeRadius of centerPoint, then asks the shape about each of them.
    /// </summary>
    public interface IOverlapShape
    {
        Vector2Fixed centerPoint { get; }
        long shapeRadius { get; }

        bool ObjectInShape(ISpatialObject spatialObject);
    }
}
