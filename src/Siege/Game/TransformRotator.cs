using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Spins this object continuously, with rotationSpeed given in degrees per second on each local
    /// axis.
    /// </summary>
    public class TransformRotator : MonoBehaviour
    {
        public Vector3 rotationSpeed;
        Transform trans;

        // Start is called before the first frame update
        void Start()
        {
            trans = transform;
        }

        // Update is called once per frame
        void Update()
        {
            // Adds to the local Euler angles, so the axes combine in Unity's Euler order.
            trans.localEulerAngles += rotationSpeed * Time.deltaTime;
        }
    }
}
