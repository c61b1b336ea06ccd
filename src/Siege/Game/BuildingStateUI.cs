using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The small map of both kingdoms' buildings in the HUD: a health fill per tower and castle,
    /// and a destroyed mark once one falls. The command forwarder tells which side is this
    /// player's, so "player" slots always show the viewer's own buildings.
    /// </summary>
    public class BuildingStateUI : MonoBehaviour
    {
        /// <summary>
        /// Order in every array: front tower, back tower, castle.
        /// </summary>
        public Image[] playerBuildingHealth;
        public Image[] opponentBuildingHealth;
        public GameObject[] playerDestroyedMarks;
        public GameObject[] opponentDestroyedMarks;

        private GameSimulationContext context;
        private int playerId;

        public void SetCommandForwarder(GameSimulationContext context, ICommandForwarder commandForwarder)
        {
            this.context = context;
            playerId = commandForwarder.commandPlayerId;
            Refresh();
        }

        private void Update()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (context == null)
            {
                return;
            }

            // Player 0 owns the red buildings.
            Unit[] red = { context.redForeTowerUnit, context.redBackTowerUnit, context.redCastleUnit };
            Unit[] blue = { context.blueForeTowerUnit, context.blueBackTowerUnit, context.blueCastleUnit };
            ShowBuildings(playerId == 0 ? red : blue, playerBuildingHealth, playerDestroyedMarks);
            ShowBuildings(playerId == 0 ? blue : red, opponentBuildingHealth, opponentDestroyedMarks);
        }

        private static void ShowBuildings(Unit[] buildings, Image[] healthFills, GameObject[] destroyedMarks)
        {
            for (int i = 0; i < buildings.Length; i++)
            {
                Unit building = buildings[i];
                // Buildings don't exist until the kingdoms have loaded.
                bool standing = building == null || building.Alive;
                if (healthFills != null && i < healthFills.Length && healthFills[i] != null)
                {
                    healthFills[i].fillAmount = building == null ? 1f : (building.Alive ? building.unitLife.currentLifeFraction / 1000f : 0f);
                }
                if (destroyedMarks != null && i < destroyedMarks.Length && destroyedMarks[i] != null && destroyedMarks[i].activeSelf == standing)
                {
                    destroyedMarks[i].SetActive(!standing);
                }
            }
        }
    }
}
