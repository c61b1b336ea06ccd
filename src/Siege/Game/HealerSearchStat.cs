/*
 * Builds a search-flag mask from the unit's player index and flying setting, and exposes it
 * through a predicate that tests a target's flags against that mask with
 * GameConstants.DoesTargetObjectMatchSearchFlags.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;
using System;

namespace Dalvodor.Siege.Game
{
    public class HealerSearchStat : PriorityTargetSearchStat
    {
        private readonly int allySearchFlags = 0;
        public readonly Predicate<int> allyVerificationPredicate;

        public HealerSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            // Player index 0 adds PLAYER and every other index adds ENEMY. UNIT is always added,
            // and FLYING is added only when canAttackFlying is nonzero for this level.
            allySearchFlags |= stats.playerIndex == 0
                ? (int)GameConstants.TargetObjectFlags.PLAYER
                : (int)GameConstants.TargetObjectFlags.ENEMY;
            allySearchFlags |= (int)GameConstants.TargetObjectFlags.UNIT;

            if (rule.Stats["canAttackFlying"][stats.level] != 0)
            {
                allySearchFlags |= (int)GameConstants.TargetObjectFlags.FLYING;
            }

            // The lambda reads the instance field each time it is called, and that field cannot
            // change once the constructor ends because it is readonly.
            allyVerificationPredicate = (targetObjectFlags) =>
            {
                return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, allySearchFlags);
            };
        }
    }
}
