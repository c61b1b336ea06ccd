/*
 * Shows one occupant slot of a capture point: a fill image for the occupant's life and a pair of
 * icon images for its unit type, all tinted from a shared teamColors table.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class CapturePointOccupantMarker : MonoBehaviour
    {
        public Image fill;
        public Image iconColor;
        public Image iconBlack;

        public Sprite[] occupantIcons;
        public Color[] teamColors;

        /// <summary>
        /// Callers pass TeamPart values, so teamColors must be ordered to match.
        /// </summary>
        public void SetColor(int colorIndex)
        {
            fill.color = teamColors[colorIndex];
            iconColor.color = teamColors[colorIndex];
        }

        public void SetFill(float fillValue)
        {
            fill.fillAmount = fillValue;
        }

        public void SetIcon(int unitId)
        {
            int iconIndex = -1;
            // Only unit id 36 has an icon. Any other id, including the -1 used for empty slots,
            // disables both icon images.
            switch (unitId)
            {
                case 36:
                    iconIndex = 0;
                    break;
                default:
                    iconIndex = -1;
                    break;
            }

            if (iconIndex >= 0)
            {
                iconColor.enabled = true;
                iconBlack.enabled = true;
                iconColor.sprite = occupantIcons[iconIndex];
                iconBlack.sprite = occupantIcons[iconIndex];
            }
            else
            {
                iconColor.enabled = false;
                iconBlack.enabled = false;
            }
        }
    }
}
