/*
 * Tracks up to mechanics.Length mechanic units in a fixed slot array, where null marks a free slot
 * and currentCount is recounted after each add or remove. The array must be allocated before
 * EffectAdded, which empties it.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class MechanicLimiterEffect : IUnitEffect
	{
		public Unit[] mechanics;
		public int currentCount;

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] != null)
				{
					// A slot is freed when its mechanic has died, and every slot is freed once
					// this unit's currentLifeFraction reaches 1000.
					if (mechanics[i].Alive == false ||
						unit.unitLife.currentLifeFraction >= 1000L)
					{
						RemoveMechanic(mechanics[i]);
					}
				}
			}
			return true;
		}

		public void EffectAdded(Unit unit)
		{
			for (int i = 0; i < mechanics.Length; i++)
			{
				mechanics[i] = null;
			}
		}

		public void EffectRemoved(Unit unit)
		{
		}

		public bool ContainsMechanic(Unit mechanic)
		{
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] == mechanic)
				{
					return true;
				}
			}
			return false;
		}

		public bool AtMaxCapacity()
		{
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] == null)
				{
					return false;
				}
			}
			return true;
		}

		public void AddMechanic(Unit mechanic)
		{
			// A mechanic already held is not added twice, and when no slot is free the call does
			// nothing.
			if (ContainsMechanic(mechanic))
			{
				return;
			}
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] == null)
				{
					mechanics[i] = mechanic;
					UpdateCurrentCount();
					return;
				}
			}
		}

		public void RemoveMechanic(Unit mechanic)
		{
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] == mechanic)
				{
					mechanics[i] = null;
					UpdateCurrentCount();
					return;
				}
			}
		}

		private void UpdateCurrentCount()
		{
			int currCount = 0;
			for (int i = 0; i < mechanics.Length; i++)
			{
				if (mechanics[i] != null)
				{
					currCount++;
				}
			}
			currentCount = currCount;
		}
	}
}
