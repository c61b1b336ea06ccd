/*
 * Empty base for death-effect stats; it only supplies the rule-and-stats constructor that
 * subclasses chain to.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class DeathStat
    {
        public DeathStat(UnitRule rule, UnitStats stats)
        {
        }
    }
}
