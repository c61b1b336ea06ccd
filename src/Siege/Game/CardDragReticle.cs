using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The ground reticle under a spell card being dragged. GameplayUI moves it, points its arrow
    /// at the only legal drop point, and swaps the main reticle for a warning outside the zone.
    /// </summary>
    public class CardDragReticle : MonoBehaviour
    {
        public Transform arrow;
        public GameObject mainReticle;
        public ParticleSystem mainReticleParticles;
        public GameObject warning;

        private void Awake()
        {
            if (arrow != null)
            {
                arrow.gameObject.SetActive(false);
            }
        }
    }
}
