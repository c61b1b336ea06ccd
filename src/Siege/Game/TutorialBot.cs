/*
 * Scripts the opponent for tutorial matches. The constructor rebuilds both players' hands for the
 * chosen tutorial and sets up a looping chain of planned actions, and the first ThinkFrame weakens
 * the blue castle and player 1's towers once. Each frame, ThinkFrame first runs queued one-shot
 * actions, which are added through AddOneShotAction and run even while paused. Unless paused or
 * before frame 180, it then advances the planned chain, but only while player 0 has more active
 * units than player 1. Both kinds of action share the nextActionMilliseconds timer.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class TutorialBot : BotBase
    {
        /// <summary>
        /// Node in a singly linked action list. The planned lists built here loop back to their
        /// start, while the one-shot list ends in null.
        /// </summary>
        private class PlannedAction
        {
            public int millisecondDelayBeforeAction;
            public NextActionType actionType;
            public int actionIndex;
            public Vector2Fixed actionPosition;
            public PlannedAction nextAction;
        }
        
        /// <summary>
        /// Absolute simulation time in milliseconds after which the current one-shot or planned
        /// action is due; both lists reuse it.
        /// </summary>
        private int nextActionMilliseconds;
        /// <summary>
        /// Makes ApplyDamage run once, on the first ThinkFrame.
        /// </summary>
        private bool appliedDamage;
        private int tutorialIndex;
        private const int delayUntilFirstAction = 180;
        /// <summary>
        /// In tutorials 0 and 1 the chain is a cycle, so it never becomes null and the base action
        /// logic never runs. Other tutorial indices leave it null.
        /// </summary>
        private PlannedAction plannedAction;
        private PlannedAction oneShotAction;

        public TutorialBot(GameSimulationContext c, ICommandForwarder commandForwarder, int tutorialIndex) : base(c, commandForwarder)
        {
            this.tutorialIndex = tutorialIndex;
            AdjustDecksAndRules();
        }
        public bool pauseTutorialAI { get; set; }
        /// <summary>
        /// Player 1 gets its own troops and spells back as a fixed hand. Player 0 gets a four-slot
        /// troop hand and a spell list that depends on the tutorial index.
        /// </summary>
        private void AdjustDecksAndRules()
        {
            List<int> clericDeck = new List<int>();
            List<int> clericSpellDeck = new List<int>();
            foreach (PublicCard c in context.playerProfiles[1].ActiveDeck.TroopCards)
            {
                clericDeck.Add(c.CardId);
            }
            foreach (PublicCard c in context.playerProfiles[1].ActiveDeck.SpellCards)
            {
                clericSpellDeck.Add(c.CardId);
            }
            context.deckDealer.SetHandForTutorial(1, clericDeck.ToArray(), clericSpellDeck.ToArray());
            PublicDeck pd0 = context.playerProfiles[0].ActiveDeck;
            // Slots hold cards 70, 71, 81 and 73, in that order, when the player owns them; a zero
            // marks a slot still to fill.
            int[] playerDeckTown = new int[4] { 0, 0, 0, 0 };
            foreach (PublicCard c in pd0.TroopCards)
            {
                if (c != null && c.CardId != 0)
                {
                    if(c.CardId == 70) // Warrior
                        playerDeckTown[0] = 70;

                    if (c.CardId == 71) // Archer
                        playerDeckTown[1] = 71;
                    
                    if (c.CardId == 81) // Pike
                        playerDeckTown[2] = 81;
                        
                    if (c.CardId == 73) // Sworder
                        playerDeckTown[3] = 73;
                }
            }
            int troopNdx = 0;
            // Empty slots take the player's other troop cards in deck order, each used once via
            // troopNdx. Example: a deck of 70, 90, 81, 95 yields 70, 90, 81, 95. A slot stays 0 if
            // no such card is left.
            for (int i = 0; i < playerDeckTown.Length; i++) // Fill missing
            {
                if (playerDeckTown[i] == 0)
                {
                    for (int j = troopNdx; j < pd0.TroopCards.Length; j++)
                    {
                        if (pd0.TroopCards[j] != null && pd0.TroopCards[j].CardId != 0 && pd0.TroopCards[j].CardId != 70
                                && pd0.TroopCards[j].CardId != 81 && pd0.TroopCards[j].CardId != 71 && pd0.TroopCards[j].CardId != 73)
                        {
                            playerDeckTown[i] = pd0.TroopCards[j].CardId;
                            troopNdx = j + 1;
                            break;
                        }
                    }
                }
            }

            switch(tutorialIndex)
            {
                case 0:
                    // Tutorial 0 lifts the game time limit, puts card 82 first in the spell list,
                    // and alternates between two planned spawns.
                    context.gameTimeFrameHandler.OverrideGameTimeLimitForTutorial();

                    List<int> swordsmanDeck = new List<int>();
                    swordsmanDeck.Add(82);
                    // deckCount starts at 1 to count card 82, so at most nine spell cards are
                    // passed.
                    int deckCount = 1;
                    foreach (PublicCard c in context.playerProfiles[0].ActiveDeck.SpellCards)
                    {
                        if (c != null && c.CardId != 0
                                && c.CardId != 82 && deckCount <= 8)
                        {
                            swordsmanDeck.Add(c.CardId);
                            deckCount++;
                        }
                    }
                    context.deckDealer.SetHandForTutorial(0, playerDeckTown, swordsmanDeck.ToArray());

                    // The index 0 spawn waits 30000 milliseconds, the index 1 spawn follows
                    // immediately, and then the cycle repeats.
                    plannedAction = new PlannedAction()
                    {
                        millisecondDelayBeforeAction = 30000,
                        actionType = NextActionType.Warrior,
                        actionIndex = 0, // Swiper
                        actionPosition = Vector2Fixed.Zero
                    };
                    PlannedAction otherAction = new PlannedAction()
                    {
                        millisecondDelayBeforeAction = 0,
                        actionType = NextActionType.Warrior,
                        actionIndex = 1, // Pincher
                        nextAction = plannedAction
                    };
                    plannedAction.nextAction = otherAction;
                    // The chain starts paused. A one-shot action of any type other than Warrior,
                    // Card or PauseAI resumes it, as can the public setter.
                    pauseTutorialAI = true;
                    break;
                case 1:
                    // Tutorial 1 places card 83 third in the spell list. It is inserted when an
                    // iteration begins with two cards already added, and it counts toward the
                    // limit of nine.
                    List<int> swordsmanSpellDeck = new List<int>();
                    int spellDeckCount = 0;
                    foreach (PublicCard c in context.playerProfiles[0].ActiveDeck.SpellCards)
                    {
                        if (spellDeckCount == 2)
                        {
                            swordsmanSpellDeck.Add(83);
                            spellDeckCount++;
                        }
                        if (c != null && c.CardId != 0
                                && c.CardId != 83 && spellDeckCount <= 8)
                        {
                            swordsmanSpellDeck.Add(c.CardId);
                            spellDeckCount++;
                        }
                    }
                    context.deckDealer.SetHandForTutorial(0, playerDeckTown, swordsmanSpellDeck.ToArray());
                    PlannedAction spellAction = new PlannedAction()
                    {
                        actionType = NextActionType.Card,
                        actionIndex = rng.Next(3)
                    };
                    PlannedAction swordsmanAction = new PlannedAction()
                    {
                        actionType = NextActionType.Warrior,
                        actionIndex = 3, // Swordsman
                        nextAction = spellAction
                    };
                    PlannedAction firstWarriorAction = new PlannedAction()
                    {
                        millisecondDelayBeforeAction = 30000,
                        actionType = NextActionType.Warrior,
                        actionIndex = 0, // Swiper
                        nextAction = swordsmanAction
                    };
                    PlannedAction bombMakerAction = new PlannedAction()
                    {
                        actionType = NextActionType.Warrior,
                        actionIndex = 1, // Pincher
                        nextAction = firstWarriorAction
                    };
                    PlannedAction secondWarriorAction = new PlannedAction()
                    {
                        millisecondDelayBeforeAction = 30000,
                        actionType = NextActionType.Warrior,
                        actionIndex = 0, // Swiper
                        nextAction = bombMakerAction
                    };
                    // Closes the loop: index 0 after 30000 milliseconds, index 1, index 0 after
                    // 30000 milliseconds, index 3, then the spell slot drawn once at setup, and
                    // back to the start.
                    spellAction.nextAction = secondWarriorAction;
                    plannedAction = secondWarriorAction;
                    pauseTutorialAI = true;
                    break;
            }
        }
        /// <summary>
        /// Runs once. In case 0, the blue castle gets SubtractMultiplier(500) on its maxHealth and
        /// loses half its current life. The blue front tower is destroyed outright and the back
        /// tower is treated like the castle. Each capture point is set to team 0 with no occupants,
        /// and capture point visualizers are hidden.
        /// </summary>
        private void ApplyDamage()
        {
            appliedDamage = true;
            switch(tutorialIndex)
            {
                case 0:
                    context.blueCastleUnit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                    context.blueCastleUnit.unitLife.TakeDamage(context.blueCastleUnit
                        , context.blueCastleUnit.unitLife.currentLife / 2);
                    // Towers are found among player 1's active units by comparing their positions
                    // with the fixed blue tower positions.
                    for (int i = 0; i < context.unitTracker.activePlayerUnits[1].Count; i++)
                    {
                        Unit u = context.unitTracker.activePlayerUnits[1][i];
                        if (u.unitStatsModifier.unitStats.lifeStat.isTower)
                        {
                            if (u.Position == GameConstants.blueFrontTowerPosition)
                            {
                                u.unitLife.TakeDamage(u, u.unitLife.currentLife);
                            }
                            else if (u.Position == GameConstants.blueBackTowerPosition)
                            {
                                u.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                                u.unitLife.TakeDamage(u, u.unitLife.currentLife / 2);
                            }
                        }
                    }
                    foreach (Unit u in context.capturePoints)
                    {
                        CapturePointEffect cpe = u.GetAlwaysUpdateEffect<CapturePointEffect>();
                        if (cpe != null)
                        {
                            cpe.maxOccupants = 0;
                            cpe.teamIndex = 0;
                        }
                    }
                    context.player0CapturePointChanged = true;
                    CapturePointEffectVisualizer.SetVisualizersDisabled(true);
                    break;
                case 1:
                    // Case 1 treats the blue castle and every player 1 tower the same way. It also
                    // halves maxHealth in the stats returned by GetUnitStatForTutorial(55, 1) and
                    // turns capture point visualizers back on.
                    context.blueCastleUnit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                    context.blueCastleUnit.unitLife.TakeDamage(context.blueCastleUnit
                        , context.blueCastleUnit.unitLife.currentLife / 2);
                    for (int i = 0; i < context.unitTracker.activePlayerUnits[1].Count; i++)
                    {
                        Unit u = context.unitTracker.activePlayerUnits[1][i];
                        if (u.unitStatsModifier.unitStats.lifeStat.isTower)
                        {
                            u.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                            u.unitLife.TakeDamage(u, u.unitLife.currentLife / 2);
                        }
                    }
                    UnitStats us = context.unitFactory.GetUnitStatForTutorial(55, 1);
                    us.lifeStat.maxHealth = us.lifeStat.maxHealth / 2;
                    CapturePointEffectVisualizer.SetVisualizersDisabled(false);
                    break;
            }
        }
        /// <summary>
        /// Appends to the one-shot queue. The first queued action's delay counts from now; each
        /// later one's delay counts from when the action before it fires. Example: an empty queue
        /// at 6000 ms with delay 2000 makes the action due once time passes 8000 ms.
        /// </summary>
        public void AddOneShotAction(NextActionType actType, int actIndex, Vector2Fixed actPosition, int actDelay = 0)
        {
            PlannedAction newOneShotAction = new PlannedAction()
            {
                actionType = actType,
                actionIndex = actIndex,
                actionPosition = actPosition,
                millisecondDelayBeforeAction = actDelay
            };
            if (oneShotAction == null)
            {
                oneShotAction = newOneShotAction;
                nextActionMilliseconds = (int) context.lockstepSimulation.SimulationFrame * (int) GameConstants.millisecondsOfSimulationTimePerFrame
                    + oneShotAction.millisecondDelayBeforeAction;
            }
            else
            {
                // Walks to the tail so that actions run in the order they were added.
                PlannedAction last = oneShotAction;
                while(last.nextAction != null)
                {
                    last = last.nextAction;
                }
                last.nextAction = newOneShotAction;
            }
        }
        public override void ThinkFrame()
        {
            if (!appliedDamage)
            {
                ApplyDamage();
            }

            // The comparison is strictly greater, so an action due exactly now waits one more
            // frame. One-shot actions ignore both the pause and the frame-180 start delay.
            if (oneShotAction != null
                && context.lockstepSimulation.SimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame
                > nextActionMilliseconds)
            {
                if (oneShotAction.actionType == NextActionType.Warrior)
                {
                    commandForwarder.PlayerActionSpawnUnit(oneShotAction.actionIndex);
                }
                else if (oneShotAction.actionType == NextActionType.Card)
                {
                    commandForwarder.PlayerActionPlayCard(oneShotAction.actionIndex, oneShotAction.actionPosition);
                }
                else if (oneShotAction.actionType == NextActionType.PauseAI)
                {
                    pauseTutorialAI = true;
                }
                else
                {
                    // Any other action type resumes the planned chain.
                    pauseTutorialAI = false;
                }
                if (oneShotAction.nextAction != null)
                {
                    oneShotAction = oneShotAction.nextAction;
                    nextActionMilliseconds = (int) context.lockstepSimulation.SimulationFrame * (int) GameConstants.millisecondsOfSimulationTimePerFrame
                        + oneShotAction.millisecondDelayBeforeAction;
                }
                else if (plannedAction != null)
                {
                    // When the queue empties, the planned chain gets its full delay again from
                    // this moment, rather than continuing its earlier countdown.
                    nextActionMilliseconds = (int) context.lockstepSimulation.SimulationFrame * (int) GameConstants.millisecondsOfSimulationTimePerFrame
                        + plannedAction.millisecondDelayBeforeAction;
                    oneShotAction = null;
                }
                else
                {
                    oneShotAction = null;
                }
            }
            if (pauseTutorialAI)
                return;

            // The 180 is compared against the frame count, not milliseconds.
            if (context.lockstepSimulation.SimulationFrame < delayUntilFirstAction)
                return;

            if (plannedAction != null)
            {
                // A due planned action also waits until player 0 has more active units than player
                // 1. While the counts are equal or player 1 leads, the chain stalls.
                if (context.lockstepSimulation.SimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame
                        > nextActionMilliseconds && context.unitTracker.activePlayerUnitCount[0] > context.unitTracker.activePlayerUnitCount[1])
                {
                    if (plannedAction.actionType == NextActionType.Warrior)
                    {
                        commandForwarder.PlayerActionSpawnUnit(plannedAction.actionIndex);
                    }
                    else if (plannedAction.actionType == NextActionType.Card)
                    {
                        commandForwarder.PlayerActionPlayCard(plannedAction.actionIndex, plannedAction.actionPosition);
                    }
                    else if (plannedAction.actionType == NextActionType.PauseAI)
                    {
                        pauseTutorialAI = true;
                    }
                    else
                    {
                        pauseTutorialAI = false;
                    }
                    // The next node's timer starts when this one fires; in the looping chains this
                    // never reaches null.
                    plannedAction = plannedAction.nextAction;
                    if (plannedAction != null)
                    {
                        nextActionMilliseconds = (int) context.lockstepSimulation.SimulationFrame * (int) GameConstants.millisecondsOfSimulationTimePerFrame
                            + plannedAction.millisecondDelayBeforeAction;
                    }
                }
            }
            else
            {
                // Without a planned chain the bot acts like the base bot: it waits for the action
                // frame, picks once, and acts when mana allows.
                if (context.lockstepSimulation.SimulationFrame < nextActionSimulationFrame)
                    return;

                if (nextActionIndex == -1)
                    PickNextAction();

                if (nextActionManaNeeded <= Mana)
                    DoNextAction();
            }
        }
    }
}
