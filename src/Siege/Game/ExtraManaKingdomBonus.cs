/*
 * Gives a player extra mana at a fixed interval while their kingdom bonus is active. The interval
 * and the amount come from the kingdom rule's stats, and the base class calls OnFrameBegin only
 * while bonus time remains.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    using ILockstepFrameHandler = Dalvodor.Lockstep.Simulation.ILockstepFrameHandler;
    using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
    using KingdomId = Dalvodor.Siege.SharedDataDefinitions.KingdomId;
    using KingdomRule = Dalvodor.Siege.SharedDataDefinitions.KingdomRule;
    using SimulationContext = Dalvodor.Lockstep.Simulation.SimulationContext;

    public class ExtraManaKingdomBonus : KingdomBonusFrameHandler
    {
        private int tickDuration;
        private int manaIncreasePerTick;

        private int manaTickCooldown;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            this.tickDuration = kingdomRule.Stats["tickDuration"];
            this.manaIncreasePerTick = kingdomRule.Stats["manaIncreasePerTick"];
            manaTickCooldown = tickDuration;
        }

        public override void OnFrameBegin()
        {
            // The check runs before the decrement. With tickDuration 1000 the cooldown falls 1000,
            // 950, ... 0, so mana is first added on the 21st frame and then every 20 frames. Any
            // overshoot below zero is dropped by the reset.
            if (manaTickCooldown <= 0)
            {
                context.manaManager.AddMana(playerIndex, manaIncreasePerTick);
                manaTickCooldown = tickDuration;
            }
            manaTickCooldown -= GameConstants.GameFrameTurnLength;
        }

        public override void OnKingdomBonusEnd()
        {
        }

        public override void OnUnitSpawn(Unit unit)
        {
        }
    }
}
