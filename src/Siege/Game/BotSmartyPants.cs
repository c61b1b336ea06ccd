/*
 * Plays a match as a computer opponent, adding emotes on top of the base bot's action logic.
 * ThinkFrame runs every frame. CheckBuildingState turns tower deaths and castle health into
 * one-time events for BotEmoteAI, which may call back into LoadNextEmote to hold one emote and the
 * frame to send it on. The emote goes out through the network messenger only on frames where no
 * action is performed. Actions are picked and performed by the base class once
 * nextActionSimulationFrame is reached and enough mana is available.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class BotSmartyPants : BotBase
    {
        private long nextEmoteSimulationFrame;
        private const int laughEmoteTargetAmount = 10;
        private BotEmoteAI emoteAI;
        /// <summary>
        /// Single emote slot, -1 when empty. Loading a new emote replaces any emote still waiting.
        /// </summary>
        private int loadedEmoteIndex = -1;
        /// <summary>
        /// Each flag makes its event fire once per match, even though the checks run every frame.
        /// </summary>
        private bool lostFrontTower = false, lostBackTower = false, destroyedFrontTower = false, destroyedBackTower = false
            , gameStartEmoteTrigger = false, gameOverImminent = false;
        private const long castleLossThreshhold = 50;
        private const long gameStartEventDelay = 500;

        public BotSmartyPants(GameSimulationContext c, ICommandForwarder commandForwarder):
            base(c, commandForwarder)
        {
            // The first action comes after 1500 to 3999 milliseconds of simulation time, converted
            // to frames by integer division.
            nextActionSimulationFrame = (1500 + rng.Next(2500)) / (int)GameConstants.millisecondsOfSimulationTimePerFrame;
            // Lower display tiers get a larger extra wait range: tier 3 gives 600, and tier 8 or
            // higher gets the floor of 100.
            millisecondExtraWaitRange = Math.Max(9 - DisplayTier, 1) * 100;
            
            emoteAI = new BotEmoteAI();
            emoteAI.Initialize(this);

            int wins = HumanPlayerProfile.Wins;
            // Fewer than 5 wins gives a nonzero AIGimpLevel. For example, 2 wins gives level 3 and
            // an extra wait of 4500 milliseconds, while 5 or more wins gives 0.
            AIGimpLevel = wins < 5 ? 5 - wins : 0;

            millisecondExtraGimpWait = AIGimpLevel * 1500;
        }

        private string nextActionName => nextActionType == NextActionType.Card ? "cast" : "spawn";
        private string nextActionNameIC => nextActionType == NextActionType.Card ? "Cast" : "Spawn";

        public override void ThinkFrame()
        {
            // Runs before the early return so that tower and castle events are seen on every
            // frame, including waiting frames.
            CheckBuildingState();
            if (context.lockstepSimulation.SimulationFrame < nextActionSimulationFrame)
            {
                if (loadedEmoteIndex >= 0 && context.lockstepSimulation.SimulationFrame >= nextEmoteSimulationFrame)
                {
                    context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, loadedEmoteIndex);
                    loadedEmoteIndex = -1;
                }
                return;
            }

            if (nextActionIndex == -1)
                PickNextAction();

            // When the action is performed, the pending emote waits for a later frame. When mana
            // is short, the chosen action stays pending and only the emote can go out.
            if (nextActionManaNeeded <= Mana)
                DoNextAction();
            else if (loadedEmoteIndex >= 0 && context.lockstepSimulation.SimulationFrame >= nextEmoteSimulationFrame)
            {
                context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, loadedEmoteIndex);
                loadedEmoteIndex = -1;
            }
        }

        private void CheckBuildingState()
        {
            // Raised once, at frame 10 or on the first frame after it that this runs.
            if (!gameStartEmoteTrigger && context.lockstepSimulation.SimulationFrame >= 10)
            {
                emoteAI.OnEmoteEvent(EmoteEvent.MatchBegin);
                gameStartEmoteTrigger = true;
            }
            // Player index 0 owns the red towers; any other index is treated as blue.
            if (pindex == 0) // Red team: Mine = Red
            {
                if (!lostFrontTower && !context.redForeTowerUnit.Alive)
                {
                    lostFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower);
                }
                if (!lostBackTower && !context.redBackTowerUnit.Alive)
                {
                    lostBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower);
                }
                if (!destroyedFrontTower && !context.blueForeTowerUnit.Alive)
                {
                    destroyedFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower);
                }
                if (!destroyedBackTower && !context.blueBackTowerUnit.Alive)
                {
                    destroyedBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower);
                }
            }
            else // My team = Blue
            {
                if (!lostFrontTower && !context.blueForeTowerUnit.Alive)
                {
                    lostFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower);
                }
                if (!lostBackTower && !context.blueBackTowerUnit.Alive)
                {
                    lostBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower);
                }
                if (!destroyedFrontTower && !context.redForeTowerUnit.Alive)
                {
                    destroyedFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower);
                }
                if (!destroyedBackTower && !context.redBackTowerUnit.Alive)
                {
                    destroyedBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower);
                }
            }
            // Raised once, as soon as either castle drops below the threshold, whichever side it
            // is.
            if (!gameOverImminent)
            {
                if (context.redCastleUnit.unitLife.currentLifeFraction < castleLossThreshhold
                        || context.blueCastleUnit.unitLife.currentLifeFraction < castleLossThreshhold)
                {
                    gameOverImminent = true; // Hardly accurate, but close enough to not mind
                    emoteAI.OnEmoteEvent(EmoteEvent.MatchEnd);
                }
            }
        }

        private void CheckLikelyTargetCount()
        {
            context.commandQueue.GetCommandForFrame(context.lockstepSimulation);
        }

        public override void EmoteReceived(int playerIndex, int emoteIndex)
        {
            if (pindex == playerIndex)
                return; // We trigger this ourselves! It's not like when a human sends it.
            
            emoteAI.OnEmoteEvent(EmoteEvent.EmoteReceived, emoteIndex);
        }

        public void LoadNextEmote(int ndx, long targetFrame)
        {
            loadedEmoteIndex = ndx;
            nextEmoteSimulationFrame = targetFrame;
        }
    }
}
