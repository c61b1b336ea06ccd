using System;

namespace Dalvodor.Lockstep
{
    /// <summary>
    /// The team bits of a spatial object's flags.
    /// </summary>
    [Flags]
    public enum SpatialTeamFlags
    {
        RED_TEAM = 1,
        BLUE_TEAM = 2
    }
}
