// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };

        // Layers the project names get the free user slots (8 and up) in the order first asked for.
        public static int NameToLayer(string layerName)
        {
            lock (layers)
            {
                int layer;
                // Unity gives -1 for a name no layer has; here an unknown name takes the next free
                // slot (the first gives 8 + 5 - 5 = 8), and -1 comes only past 31.
                if (!layers.TryGetValue(layerName, out layer))
                {
                    layer = 8 + layers.Count - 5;
                    if (layer > 31)
                    {
                        return -1;
                    }
                    layers[layerName] = layer;
                }
                return layer;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual float Reach { get { return 0f; } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal override float Reach
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    // No simulation: forces add up in velocity, and nothing moves the body.
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public Vector3 velocity { get; set; }

        /// <summary>
        /// Mode and mass are ignored: the vector goes straight into velocity, while Unity divides
        /// Force and Impulse by mass and applies Force and Acceleration over the time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                velocity += force;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Vector3 d = transform.position - explosionPosition;
            float distance = d.magnitude;
            if (isKinematic || (explosionRadius > 0f && distance > explosionRadius))
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = distance > 1E-06f ? d / distance : Vector3.up;
            direction.y += upwardsModifier;
            AddForce(direction.normalized * explosionForce * falloff, ForceMode.Force);
        }
    }

    // Overlaps find the enabled colliders of active objects by distance; rays hit nothing.
    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (Vector3.Distance(c.transform.position, position) <= radius + c.Reach)
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }
    }
}
