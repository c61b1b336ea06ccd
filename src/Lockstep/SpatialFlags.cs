using System;

namespace Dalvodor.Lockstep
{
    /// <summary>
    /// The layer bits of a spatial object's flags; the team bits below them are SpatialTeamFlags.
    /// </summary>
    [Flags]
    public enum SpatialFlags
    {
        GROUND = 4,
        IN_AIR = 8,
        WALL = 16
    }
}
