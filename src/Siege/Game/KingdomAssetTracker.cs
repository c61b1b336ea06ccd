/*
 * Holds scene references for a kingdom map, including per-player castle and tower visualizers,
 * destructibles, wind and fog settings. It sets up one player's buildings for a match.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomAssetTracker : MonoBehaviour
    {
        public NavigationBlocker[] navigationBlockers { get; set; }

        public KingdomCastleVisualizer[] castles;
        public KingdomTowerVisualizer[] frontTowers;
        public KingdomTowerVisualizer[] backTowers;

        public Transform staticMeshes;
        public Transform destructibleParent;
        public DestructibleObject[] destructibleObjects;

        public WindZone windZone;

        public GameObject previewCameras;

        public bool fog;
        public FogMode fogMode;

        public Color fogColor;

        public float fogDensity;
        public float fogStartDistance;
        public float fogEndDistance;

        /// <summary>
        /// Removes the preview cameras and initializes only the castle, front tower and back tower
        /// at playerIndex, so each of those arrays needs an entry at that index.
        /// </summary>
        public void Initialize(int playerIndex)
        {

            if (previewCameras != null)
                Destroy(previewCameras);

            castles[playerIndex].Initialize(playerIndex);
            frontTowers[playerIndex].Initialize(playerIndex);
            backTowers[playerIndex].Initialize(playerIndex);
        }
    }
}
