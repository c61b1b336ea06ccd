/*
 * Checks whether a spatial object lies in an axis-aligned rectangle centred on centerPoint, by
 * building its four corners and passing them to the partition's rectangle test.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using UnityEngine;


namespace Dalvodor.Lockstep.SpatialSystem
{
    public class OverlapRect : IOverlapShape
    {
        public Vector2Fixed centerPoint { get; set; }
        public long shapeRadius { get; set; }
        public long height { get; set; }
        public long width { get; set; }
        
        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            // Corners are passed as (+,+), (-,-), (-,+), (+,-) offsets; integer halving truncates
            // toward zero, so a width of 5 gives x offsets of 2 and -2.
            return SpatialPartition.ObjectInRectangle(
                centerPoint + new Vector2Fixed(width / 2, height / 2),
                centerPoint + new Vector2Fixed(-width / 2, -height / 2),
                centerPoint + new Vector2Fixed(-width / 2, height / 2),
                centerPoint + new Vector2Fixed(width / 2, -height / 2),
                spatialObject);
        }
    }
}
