/*
 * Reads one required per-level value, the armor percentage on spawn, after TitanStat's
 * parameterless constructor has run.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class PillBoxStat : TitanStat
    {
        public readonly int percentArmorOnSpawn;

        public PillBoxStat(UnitRule rule, UnitStats stats)
        {
            percentArmorOnSpawn = rule.Stats["percentArmorOnSpawn"][stats.level];
        }
    }
}
