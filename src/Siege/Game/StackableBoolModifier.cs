/*
 * Counts nested overrides of a boolean: each SetValue must move it away from the base, and the
 * base comes back only when matching UnsetValue calls bring the count to zero.
 */
using System;

namespace Dalvodor.Siege.Game
{
    public class StackableBoolModifier : BoolModifier
    {
        private int stackCount;

        public StackableBoolModifier(bool stat) : base(stat)
        {
        }

        public override void SetValue(bool value)
        {
            if (value != boolStat)
            {
                base.SetValue(value);
                stackCount++;
            }
            else
            {
				throw new Exception();
            }
        }

        public void UnsetValue()
        {
            stackCount--;
            if (stackCount == 0)
            {
                ResetToBaseStat();
            }
            else if (stackCount < 0)
            {
				// More unsets than sets throws, after the count has already gone negative.
				throw new Exception();
            }
        }
    }
}
