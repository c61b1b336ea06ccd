/*
 * Base class for effects that expire. Each update subtracts the elapsed time from
 * millisecondsTillEffectExpires and returns false, requesting removal, once the remaining time
 * reaches zero or below.
 */
namespace Dalvodor.Siege.Game
{
	public abstract class TimeLimitedEffect : IUnitEffect
	{
		public long millisecondsTillEffectExpires;
		
		public abstract void EffectAdded (Unit unit);
		
		public abstract void EffectRemoved (Unit unit);
		
		protected TimeLimitedEffect () { }
		
		public virtual bool UpdateEffect (Unit unit, long elapsedMilliseconds)
		{
			millisecondsTillEffectExpires -= elapsedMilliseconds;
			
			if (millisecondsTillEffectExpires <= 0)
			{
				return false;
			}
			
			return true;
		}
	}
}
