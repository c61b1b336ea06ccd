using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One rune of the season. Level is zero-based; below zero the rune is listed but locked.
    /// </summary>
    public class RuneStat
    {
        public RuneStat()
        {
        }

        public int RuneId { get; set; }
        public int Level { get; set; }
        public bool CooldownBoosted { get; set; }
        public DateTime LastUsed { get; set; }
    }
}
