// Stand-in for SRF (StompyRobot's utility library): the one Transform extension src uses.
using UnityEngine;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        /// <summary>
        /// Destroys every child of the transform.
        /// </summary>
        public static void DestroyChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
                Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}
