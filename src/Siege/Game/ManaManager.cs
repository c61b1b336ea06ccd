using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Each player's mana. The simulation keeps it in milli-mana and accrues it every frame at
    /// MilliManaPerSecond, plus ManaTowerMillimanaPerSecond per mana tower held, up to
    /// GameConstants.maximumMilliMana. Cards, runes and refunds count in whole mana.
    /// Spent mana that a local player has asked for but the simulation has not yet run is kept
    /// apart (playerSpentMana) and only for display; it never enters the simulation or its hash.
    /// </summary>
    public class ManaManager : ILockstepFrameHandler, IHashContributor
    {
        private GameSimulationContext gameSimulationContext;
        private long[] playerMilliMana;
        /// <summary>
        /// Thousandths of a milli-mana accrued but not yet credited, so slow rates lose nothing
        /// to rounding.
        /// </summary>
        private long[] accrualRemainder;
        private int[] activeManaTowers;
        private Dictionary<int, int>[] pendingSpentMana;
        private List<Vector2Fixed>[] pendingManaBoosts;

        /// <summary>
        /// Whole mana each player holds.
        /// </summary>
        public int[] playerMana;
        /// <summary>
        /// Whole mana each player has asked to spend on actions that have not run yet.
        /// </summary>
        public int[] playerSpentMana;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;
            playerMilliMana = new long[GameConstants.playerCount];
            accrualRemainder = new long[GameConstants.playerCount];
            activeManaTowers = new int[GameConstants.playerCount];
            pendingSpentMana = new Dictionary<int, int>[GameConstants.playerCount];
            pendingManaBoosts = new List<Vector2Fixed>[GameConstants.playerCount];
            playerMana = new int[GameConstants.playerCount];
            playerSpentMana = new int[GameConstants.playerCount];
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                pendingSpentMana[i] = new Dictionary<int, int>();
                pendingManaBoosts[i] = new List<Vector2Fixed>();
                SetMilliMana(i, gameSimulationContext.ruleset.MatchRuleset.StartingMillimana);
            }
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
            gameSimulationContext.lockstepSimulation.AddHashContributor(this);
        }

        public void FrameBegin()
        {
            MatchRuleset matchRuleset = gameSimulationContext.ruleset.MatchRuleset;
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                long milliManaPerSecond = matchRuleset.MilliManaPerSecond + (long)activeManaTowers[i] * matchRuleset.ManaTowerMillimanaPerSecond;
                long accrued = milliManaPerSecond * GameConstants.millisecondsOfSimulationTimePerFrame + accrualRemainder[i];
                accrualRemainder[i] = accrued % 1000L;
                SetMilliMana(i, playerMilliMana[i] + accrued / 1000L);
            }
        }

        public void FrameEnd()
        {
        }

        public ulong ContributeToHash(ulong hashValue)
        {
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(playerMilliMana[i], hashValue);
            }
            return hashValue;
        }

        public float GetPlayerManaFloat(int playerIndex)
        {
            return playerMilliMana[playerIndex] / 1000f;
        }

        public float GetPlayerSpentManaFloat(int playerIndex)
        {
            return playerSpentMana[playerIndex];
        }

        /// <summary>
        /// Takes manaCost whole mana if the player has it; returns false and takes nothing
        /// otherwise.
        /// </summary>
        public bool SpendMana(int playerIndex, int manaCost)
        {
            long milliManaCost = manaCost * 1000L;
            if (playerMilliMana[playerIndex] < milliManaCost)
            {
                return false;
            }
            SetMilliMana(playerIndex, playerMilliMana[playerIndex] - milliManaCost);
            return true;
        }

        public void AddMana(int playerIndex, int mana)
        {
            SetMilliMana(playerIndex, playerMilliMana[playerIndex] + mana * 1000L);
        }

        /// <summary>
        /// Books the cost of an action this client has sent, under the key ActionExecuted will
        /// name, so the display does not offer the same mana twice while the action is in flight.
        /// </summary>
        public void RecordPendingSpentMana(int playerIndex, int manaCost, int actionKey)
        {
            Dictionary<int, int> pending = pendingSpentMana[playerIndex];
            int previousCost;
            if (pending.TryGetValue(actionKey, out previousCost))
            {
                playerSpentMana[playerIndex] -= previousCost;
            }
            pending[actionKey] = manaCost;
            playerSpentMana[playerIndex] += manaCost;
        }

        /// <summary>
        /// Releases the booking of an action that has now run; actions another client sent have
        /// no booking here and are ignored.
        /// </summary>
        public void ActionExecuted(int playerIndex, int actionId)
        {
            Dictionary<int, int> pending = pendingSpentMana[playerIndex];
            int manaCost;
            if (pending.TryGetValue(actionId, out manaCost))
            {
                pending.Remove(actionId);
                playerSpentMana[playerIndex] -= manaCost;
            }
        }

        public void ManaTowerAdded(int playerIndex)
        {
            activeManaTowers[playerIndex]++;
        }

        public void ManaTowerRemoved(int playerIndex)
        {
            if (activeManaTowers[playerIndex] > 0)
            {
                activeManaTowers[playerIndex]--;
            }
        }

        public int GetActiveManaTowerCount(int playerIndex)
        {
            return activeManaTowers[playerIndex];
        }

        /// <summary>
        /// Records where a mana gain came from, for the HUD to show.
        /// </summary>
        public void AddManaBoost(int playerIndex, Vector2Fixed position)
        {
            pendingManaBoosts[playerIndex].Add(position);
        }

        public bool ManaBoostsArePending()
        {
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                if (pendingManaBoosts[i].Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public List<Vector2Fixed> GetPendingManaBoosts(int playerIndex)
        {
            return pendingManaBoosts[playerIndex];
        }

        public void ClearPendingManaBoosts()
        {
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                pendingManaBoosts[i].Clear();
            }
        }

        private void SetMilliMana(int playerIndex, long milliMana)
        {
            if (milliMana > GameConstants.maximumMilliMana)
            {
                milliMana = GameConstants.maximumMilliMana;
            }
            if (milliMana < 0)
            {
                milliMana = 0;
            }
            playerMilliMana[playerIndex] = milliMana;
            playerMana[playerIndex] = (int)(milliMana / 1000L);
        }
    }
}
