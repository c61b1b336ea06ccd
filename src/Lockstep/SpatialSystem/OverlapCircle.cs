/*
 * Checks whether a spatial object falls inside a fixed-point circle, testing either its centre
 * position alone or the whole object.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using UnityEngine;


namespace Dalvodor.Lockstep.SpatialSystem
{
    public class OverlapCircle : IOverlapShape
    {
        public Vector2Fixed centerPoint { get; set; }
        public long shapeRadius { get; set; }
        public bool requireCenterOverlap { get; set; }

        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            // With requireCenterOverlap set, only the object's spPosition counts, measured by
            // GetDnDStyleDistance from centerPoint; otherwise SpatialPartition.ObjectInRadius
            // decides.
            return requireCenterOverlap
                ? SpatialPartition.GetDnDStyleDistance(centerPoint - spatialObject.spPosition) <= shapeRadius
                : SpatialPartition.ObjectInRadius(centerPoint, shapeRadius, spatialObject);
        }
    }
}
