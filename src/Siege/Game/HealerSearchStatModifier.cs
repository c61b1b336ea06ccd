/*
 * Copies the stat's predicate reference, so the modifier and the stat share one delegate and one
 * flag mask; the base builds the priority-search modifiers.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;
using System;

namespace Dalvodor.Siege.Game
{
    public class HealerSearchStatModifier : PriorityTargetSearchStatModifier
    {
        public Predicate<int> allyVerificationPredicate;

        public HealerSearchStatModifier(HealerSearchStat stat) : base(stat)
        {
            allyVerificationPredicate = stat.allyVerificationPredicate;
        }
    }
}
