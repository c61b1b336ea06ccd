// Stand-in for DOTween (DG.Tweening): tweens move their values over the engine stand-in's frame loop.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Unclamped interpolation of the tweened value types, so overshooting eases overshoot.
    /// </summary>
    internal static class TweenValues
    {
        internal static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static int Lerp(int a, int b, float t)
        {
            return (int)Math.Round(a + (b - a) * (double)t);
        }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        internal static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }

        /// <summary>
        /// Normalized linear interpolation along the shorter arc.
        /// </summary>
        internal static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0f ? -1f : 1f;
            float x = Lerp(a.x, b.x * sign, t);
            float y = Lerp(a.y, b.y * sign, t);
            float z = Lerp(a.z, b.z * sign, t);
            float w = Lerp(a.w, b.w * sign, t);
            float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            if (length <= 0f)
                return b;
            return new Quaternion(x / length, y / length, z / length, w / length);
        }

        internal static float Add(float a, float b)
        {
            return a + b;
        }

        internal static int Add(int a, int b)
        {
            return a + b;
        }

        internal static Vector2 Add(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        internal static Vector3 Add(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        internal static Color Add(Color a, Color b)
        {
            return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        }

        internal static float Snap(float value, bool snapping)
        {
            return snapping ? (float)Math.Round(value) : value;
        }

        internal static Vector2 Snap(Vector2 value, bool snapping)
        {
            return snapping ? new Vector2((float)Math.Round(value.x), (float)Math.Round(value.y)) : value;
        }

        internal static Vector3 Snap(Vector3 value, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(value.x), (float)Math.Round(value.y), (float)Math.Round(value.z)) : value;
        }
    }
}
