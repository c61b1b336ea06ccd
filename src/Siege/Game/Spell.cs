/*
 * Base for cards that run as simulants in the lockstep simulation. Initialize registers the spell
 * at once. SimulationPreUpdate calls CardStart while accumulatedMilliseconds is still 0, and
 * SimulationPostUpdate adds the elapsed time. Subclasses override SimulationUpdate and read that
 * total as time since the card started.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class Spell : ILockstepSimulant
	{
		protected GameSimulationContext gameSimulationContext;		
		public int ownerIndex {get; private set;}
		public CardStat cardStats;

		protected long accumulatedMilliseconds = 0;
		public Vector2Fixed position;

		public ISpellVisualizer visualization;

		public virtual void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
		{		
			this.gameSimulationContext = gameSimulationContext;
			this.position = position;
			this.cardStats = cardStats;
			gameSimulationContext.lockstepSimulation.AddSimulant (this);
			this.ownerIndex = playerIndex;
		}

		public void DestroyCard()
		{
			gameSimulationContext.lockstepSimulation.RemoveSimulant (this);
		}

		public virtual void CleanupReferences(IList<Dalvodor.Lockstep.Simulation.ILockstepSimulant> others)
		{
		}
		
		public virtual void RemovedFromSimulation()
		{
		}

		public virtual void SimulationPostUpdate(long elapsedMilliseconds)
		{
			this.accumulatedMilliseconds += elapsedMilliseconds;
		}

		public virtual void SimulationPreUpdate(long elapsedMilliseconds)
		{
			// CardStart runs on every pre-update until some elapsed time has been added, so a
			// first update of 0 ms would start the card again.
			if (accumulatedMilliseconds == 0)
			{
				CardStart ();
			}
		}

		public virtual void CardStart()
		{
			
		}
		
		public virtual void SimulationUpdate(long elapsedMilliseconds)
		{
		}

		/// <summary>
		/// Registers with the given context without setting position, stats or owner.
		/// </summary>
		public void AddToSimulation(GameSimulationContext simulationContext)
		{
			this.gameSimulationContext = simulationContext;
			simulationContext.lockstepSimulation.AddSimulant(this);
		}
	}
}
