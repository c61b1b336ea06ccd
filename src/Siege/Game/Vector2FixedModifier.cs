/*
 * Holds a base fixed-point vector and an overridable current one, exposing its components and an
 * implicit conversion to the current vector. Unlike the numeric modifiers it does no scaling, only
 * replacement, and ResetToBaseStat puts the base back.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class Vector2FixedModifier
    {
        protected Vector2Fixed vector2FixedStat;
        protected Vector2Fixed currentValue;

        public Vector2FixedModifier(Vector2Fixed stat)
        {
            vector2FixedStat = stat;
            currentValue = stat;
        }

        public virtual void SetValue(Vector2Fixed value)
        {
            currentValue = value;
        }

        public long GetValueX()
        {
            return currentValue.X;
        }

        public long GetValueY()
        {
            return currentValue.Y;
        }

        public void ResetToBaseStat()
        {
            currentValue = vector2FixedStat;
        }

        public static implicit operator Vector2Fixed(Vector2FixedModifier modifier)
        {
            return modifier.currentValue;
        }
    }
}
