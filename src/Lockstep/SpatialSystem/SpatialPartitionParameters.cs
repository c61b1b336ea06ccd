/*
 * Grid settings for SpatialPartition: square boxes of boxDimension, coordinates shifted by the
 * offsets, objects at minimumHugeObjectRadius or above kept outside the grid.
 */
namespace Dalvodor.Lockstep.SpatialSystem
{
    public class SpatialPartitionParameters
    {
        public long boxDimension;
        public int boxesPerRow;
        public int boxesPerColumn;
        public long xCoordinateOffset;
        public long yCoordinateOffset;
        public long maximumSmallObjectRadius;
        public long minimumHugeObjectRadius;
        public bool doDistanceCheckForNeighbors;
    }
}
