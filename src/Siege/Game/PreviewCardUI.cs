using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The enlarged card shown on the battle HUD.
    /// </summary>
    public class PreviewCardUI : MonoBehaviour
    {
    }
}
