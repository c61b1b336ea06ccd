using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Bridges between simulation positions (fixed point, 1000 per world unit, Y along the field)
    /// and scene positions (floats on the ground plane, the field's Y on the scene's z). Only the
    /// visual side converts; no float goes back into the simulation except a chosen drop point.
    /// </summary>
    public static class Vector2FixedExtensions
    {
        public static Vector3 ToVector3(this Vector2Fixed position)
        {
            return new Vector3(position.X / 1000f, 0f, position.Y / 1000f);
        }

        public static Vector2 ToVector2(this Vector2Fixed position)
        {
            return new Vector2(position.X / 1000f, position.Y / 1000f);
        }

        public static Vector2Fixed ToVector2Fixed(this Vector3 position)
        {
            return new Vector2Fixed((long)System.Math.Round(position.x * 1000.0), (long)System.Math.Round(position.z * 1000.0));
        }
    }
}
