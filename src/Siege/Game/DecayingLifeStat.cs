/*
 * Extends LifeStat with one more required per-level value, read after the base constructor has
 * filled the life fields; the mana value is passed through unchanged.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class DecayingLifeStat : LifeStat
    {
        public readonly long millihealthRemovedPerSecond;

        public DecayingLifeStat(UnitRule rule, UnitStats stats, int milliManaValue)
            : base(rule, stats, milliManaValue)
        {
            millihealthRemovedPerSecond = rule.Stats["millihealthRemovedPerSecond"][stats.level];
        }
    }
}
