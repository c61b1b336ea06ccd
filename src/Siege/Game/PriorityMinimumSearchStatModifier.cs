/*
 * Wraps the minimum search radius, which may be 0, in a LongModifier beside the priority-search
 * modifiers from the base.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class PriorityMinimumSearchStatModifier : PriorityTargetSearchStatModifier
	{
		public LongModifier minimumSearchRadius;

		public PriorityMinimumSearchStatModifier(PriorityMinimumSearchStat stat) : base(stat)
		{
			minimumSearchRadius = new LongModifier(stat.minimumSearchRadius);
		}
	}
}
