/*
 * Sets the attached camera's aspect ratio once at start from an inverted ratio value.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class MinimapCameraAspectControl : MonoBehaviour
    {
        public float invertedAspectRatio = 7f;

        void Start()
        {
            var cam = GetComponent<Camera>();
            cam.aspect = 1f / invertedAspectRatio;
        }
    }
}
