/*
 * Registers a unit as a mana tower with the mana manager for its owning player, and keeps that
 * registration with the owner. Registration happens on the first update where the unit is alive. A
 * change of playerIndex moves it, as from player 0 to 1 through ManaTowerRemoved(0) then
 * ManaTowerAdded(1), and removal takes it off. Only indices 0 and 1 are ever registered.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class ManaTowerEffect : IUnitEffect
	{
		private bool manaTowerActive;
		private int currentPlayerIndex;

		public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (unit.Alive && !manaTowerActive)
			{
				currentPlayerIndex = unit.playerIndex;
				if (currentPlayerIndex == 0 || currentPlayerIndex == 1)
				{
					unit.gameSimulationContext.manaManager.ManaTowerAdded(currentPlayerIndex);
				}
				manaTowerActive = true;
			}
			if (manaTowerActive && unit.playerIndex != currentPlayerIndex)
			{
				if (currentPlayerIndex == 0 || currentPlayerIndex == 1)
				{
					unit.gameSimulationContext.manaManager.ManaTowerRemoved(currentPlayerIndex);
				}
				currentPlayerIndex = unit.playerIndex;
				if (currentPlayerIndex == 0 || currentPlayerIndex == 1)
				{
					unit.gameSimulationContext.manaManager.ManaTowerAdded(currentPlayerIndex);
				}
			}
			return true;
		}

		public virtual void EffectAdded(Unit unit)
		{
		}

		public virtual void EffectRemoved(Unit unit)
		{
			if (manaTowerActive)
			{
				manaTowerActive = false;
				if (currentPlayerIndex == 0 || currentPlayerIndex == 1)
				{
					unit.gameSimulationContext.manaManager.ManaTowerRemoved(currentPlayerIndex);
				}
			}
		}
	}

}
