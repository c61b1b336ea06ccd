/*
 * Holds the scene's waterline heights and soldier splash particles in a static instance, assigned
 * by whichever Awake runs last.
 */
using UnityEngine;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class WaterlineManager : MonoBehaviour
    {
        public float destructionWaterline;
        public float splashWaterline;
        public float tankTreadsWaterline;
        public ParticleSystem soldierSplashEffect;
        public static WaterlineManager instance;

        void Awake()
        {
            WaterlineManager.instance = this;
        }
    }
}
