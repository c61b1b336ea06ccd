/*
 * Reads an aura's radius, tick duration and target kinds for the unit's level, and builds two
 * checks that filter aura targets. The ally and enemy settings become a bit mask chosen by the
 * owning player's index, and FlagValidityCheck tests an object's flags against that mask through
 * GameConstants.DoesTargetObjectMatchSearchFlags. UnitValidityCheck binds to the virtual
 * IsTargetUnitValidForEffect, so subclasses can add their own rules.
 */
using System;

namespace Dalvodor.Siege.Game
{
    public class AuraStat : TitanStat
    {
        public readonly int auraEffectRadius;
        public readonly int auraTickDuration;
        public readonly bool auraCanTargetBuildings;
        public readonly bool auraCanTargetTroops;
        public readonly bool auraCanTargetTitans;
        /// <summary>
        /// Built once in the constructor: bits 1 and 2 are chosen per player index, and bits 4, 8
        /// and 16 are set in every case.
        /// </summary>
        private int targetSearchFlags;
        public readonly Predicate<int> FlagValidityCheck;
        public readonly Predicate<Unit> UnitValidityCheck;

        public AuraStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
        {
            auraEffectRadius = rule.Stats["auraEffectRadius"][stats.level];
            auraTickDuration = rule.Stats["auraTickDuration"][stats.level];
            auraCanTargetBuildings = rule.Stats["auraCanTargetBuildings"][stats.level] != 0 ? true : false;
            auraCanTargetTroops = rule.Stats["auraCanTargetTroops"][stats.level] != 0 ? true : false;
            auraCanTargetTitans = rule.Stats["auraCanTargetTitans"][stats.level] != 0 ? true : false;
            // Allies map to the owner's own bit: player 0 sets bit 1 and player 1 sets bit 2,
            // while any other index adds no side bit.
            if (rule.Stats["auraCanTargetAllies"][stats.level] != 0)
            {
                if (stats.playerIndex == 0)
                {
                    targetSearchFlags |= 1;
                }
                else if (stats.playerIndex == 1)
                {
                    targetSearchFlags |= 2;
                }
            }
            // Enemies map to the other player's bit, mirroring the ally case; with both enabled,
            // both bits end up set.
            if (rule.Stats["auraCanTargetEnemies"][stats.level] != 0)
            {
                if (stats.playerIndex == 0)
                {
                    targetSearchFlags |= 2;
                }
                else if (stats.playerIndex == 1)
                {
                    targetSearchFlags |= 1;
                }
            }
            targetSearchFlags |= 4;
            targetSearchFlags |= 8;
            targetSearchFlags |= 16;
            // The delegate reads the field through this instance, so it sees the mask as it stands
            // when called, which is the finished constructor value.
            FlagValidityCheck = delegate (int targetObjectFlags)
            {
                return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
            };
            // A method group binds virtually, so this delegate calls a subclass override when
            // there is one.
            UnitValidityCheck = IsTargetUnitValidForEffect;
        }

        public virtual bool IsTargetUnitValidForEffect(Unit targetUnit)
        {
            if (!targetUnit.Alive)
            {
                // dead unit
                return false;
            }

            if (!auraCanTargetBuildings && targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                // can't target buildings when aura doesn't target buildings
                return false;
            }

            if (!auraCanTargetTitans && targetUnit.unitStatsModifier.lifeStat.isTitan)
            {
                // can't target titans when aura doesn't target titans
                return false;
            }

            // Every non-building, titans included, is rejected here when troops are disabled,
            // whatever auraCanTargetTitans says.
            if (!auraCanTargetTroops && !targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                // can't target soldiers/non-buildings when aura doesn't target soldiers/non-buildings
                return false;
            }

            return true;
        }
    }
}
