/*
 * Reads a single required per-level turn speed from the rule and stores it as an int.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FacingStat
    {
        public readonly int turnSpeed;

        public FacingStat(UnitRule rule, UnitStats stats)
        {
            turnSpeed = rule.Stats["turnSpeed"][stats.level];
        }
    }
}
