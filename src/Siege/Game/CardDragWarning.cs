using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The red "can't play here" marker; its arrows point back toward the legal zone unless the
    /// legal spots are scattered (capture points, bunkers).
    /// </summary>
    public class CardDragWarning : MonoBehaviour
    {
        public GameObject[] arrows;

        public void HideArrows()
        {
            if (arrows == null)
            {
                return;
            }

            for (int i = 0; i < arrows.Length; i++)
            {
                if (arrows[i] != null)
                {
                    arrows[i].SetActive(false);
                }
            }
        }
    }
}
