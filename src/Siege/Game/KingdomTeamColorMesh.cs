using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A mesh of a castle or tower that takes its owner's team material.
    /// </summary>
    public class KingdomTeamColorMesh : MonoBehaviour
    {
        public Renderer teamRenderer;
        public Material[] teamMaterials;

        /// <summary>
        /// Takes the player index; the team material is looked up through the coordinator's
        /// teamMaterialIndex, as the units do.
        /// </summary>
        public void SetTeamColor(int playerIndex)
        {
            int teamSide = playerIndex;
            if (GameCoordinator.instance != null)
            {
                teamSide = GameCoordinator.instance.teamMaterialIndex[playerIndex];
            }

            if (teamRenderer == null)
            {
                teamRenderer = GetComponent<Renderer>();
            }

            if (teamRenderer != null && teamSide < teamMaterials.Length)
            {
                teamRenderer.sharedMaterial = teamMaterials[teamSide];
            }
        }
    }
}
