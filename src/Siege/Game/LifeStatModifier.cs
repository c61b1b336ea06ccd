/*
 * Wraps maxHealth, isBuilding and isTitan in modifiers built from the stat, and adds a
 * spell-immunity modifier that always starts false because LifeStat holds no such value. The other
 * LifeStat fields get no modifier.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class LifeStatModifier
    {
        public LongModifier maxHealth;
        public BoolModifier isBuilding;
        public BoolModifier isTitan;
        public StackableBoolModifier isSpellImmune;

        public LifeStatModifier(LifeStat stat)
        {
            maxHealth = new LongModifier(stat.maxHealth);
            isBuilding = new BoolModifier(stat.isBuilding);
            isTitan = new BoolModifier(stat.isTitan);
            isSpellImmune = new StackableBoolModifier(false);
        }
    }
}
