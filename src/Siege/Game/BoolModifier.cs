/*
 * Holds a base boolean and a current value that can be overridden and later restored; the implicit
 * conversion to bool yields the current value.
 */
namespace Dalvodor.Siege.Game
{
    public class BoolModifier
    {
        protected bool boolStat;
        protected bool currentValue;

        public BoolModifier(bool stat)
        {
            boolStat = stat;
            currentValue = stat;
        }

        /// <summary>
        /// Virtual so StackableBoolModifier can count nested overrides.
        /// </summary>
        public virtual void SetValue(bool value)
        {
            currentValue = value;
        }

        public void ResetToBaseStat()
        {
            currentValue = boolStat;
        }

        public static implicit operator bool(BoolModifier modifier)
        {
            return modifier.currentValue;
        }
    }
}
