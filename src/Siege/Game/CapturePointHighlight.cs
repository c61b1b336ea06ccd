using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The ring CardPlayableZone lays over a capture point or tower where a card may be dropped.
    /// Colour 0 marks a spot the card can't be played on yet (not enough mana), colour 1 a
    /// playable one.
    /// </summary>
    public class CapturePointHighlight : MonoBehaviour
    {
        public Renderer[] highlightRenderers;
        public Color[] colors;

        public void SetColor(int colorIndex)
        {
            for (int i = 0; i < highlightRenderers.Length; i++)
            {
                highlightRenderers[i].material.SetColor(UnitVisualizer.colorHash, colors[colorIndex]);
            }
        }
    }
}
