using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The boot scene object that GameMaster keeps a reference to for the mainland China build.
    /// </summary>
    public class ChinaCensor : MonoBehaviour
    {
    }
}
