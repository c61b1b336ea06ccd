// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>
        /// Never reports a collision here: the list is emptied and 0 is returned, while Unity fills
        /// it with this system's particle collisions against the given object and returns their
        /// count.
        /// </summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }

    // Plays in game time: a system plays for its duration plus the particles' lifetime. The modules are views that write through to their system.
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private float m_Min;
            private float m_Max;

            public MinMaxCurve(float constant)
            {
                m_Min = constant;
                m_Max = constant;
            }

            public float constant { get { return m_Max; } set { m_Min = value; m_Max = value; } }
            public float constantMax { get { return m_Max; } set { m_Max = value; } }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            private Color m_Min;
            private Color m_Max;

            public MinMaxGradient(Color color)
            {
                m_Min = color;
                m_Max = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public MinMaxCurve startDelay { get { return m_System.m_StartDelay; } set { m_System.m_StartDelay = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime.constant; } set { m_System.m_RateOverTime.constant = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }
            public ParticleSystemShapeType shapeType { get { return m_System.m_ShapeType; } set { m_System.m_ShapeType = value; } }
            public float radius { get { return m_System.m_ShapeRadius; } set { m_System.m_ShapeRadius = value; } }
            public Vector3 scale { get { return m_System.m_ShapeScale; } set { m_System.m_ShapeScale = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return m_System.m_ShapeSkinnedMeshRenderer; } set { m_System.m_ShapeSkinnedMeshRenderer = value; } }
        }

        internal float m_Duration = 1f;
        internal bool m_PlayOnAwake = true;
        internal MinMaxCurve m_StartLifetime = 1f;
        internal MinMaxCurve m_StartSize = 1f;
        internal MinMaxCurve m_StartDelay = 0f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal int m_MaxParticles = 1000;
        internal MinMaxCurve m_RateOverTime = 10f;
        internal ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        internal float m_ShapeRadius = 1f;
        internal Vector3 m_ShapeScale = Vector3.one;
        internal SkinnedMeshRenderer m_ShapeSkinnedMeshRenderer;

        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedTime;
        private float m_Simulated;
        private Particle[] m_Particles = new Particle[0];

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        private float Elapsed
        {
            get
            {
                if (!m_Playing)
                {
                    return m_Simulated;
                }
                float t = (m_Paused ? m_PausedTime : Time.time) - m_StartTime;
                return m_Simulated + t - m_StartDelay.constant;
            }
        }

        /// <summary>
        /// Nothing loops here: the system stops being alive once start delay, duration and maximum
        /// start lifetime have passed (2 seconds with the defaults), while Unity's main.loop, on by
        /// default, keeps such a system playing.
        /// </summary>
        private bool Alive
        {
            get
            {
                return m_Playing && Elapsed < m_Duration + m_StartLifetime.constantMax;
            }
        }

        public bool isPlaying { get { return Alive && !m_Paused && gameObject.activeInHierarchy; } }

        public float time
        {
            get
            {
                float e = Math.Max(0f, Elapsed);
                return Math.Min(e, m_Duration);
            }
            set
            {
                m_Simulated = value;
                m_StartTime = Time.time;
            }
        }

        internal override void OnAdded()
        {
            if (m_PlayOnAwake)
            {
                Play(false);
            }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>
        /// Playing spawns nothing: only Emit and SetParticles add particles, whereas Unity emits at
        /// the emission rate while the system plays.
        /// </summary>
        public void Play(bool withChildren)
        {
            if (m_Paused)
            {
                m_StartTime += Time.time - m_PausedTime;
                m_Paused = false;
            }
            else if (!isPlaying)
            {
                m_Playing = true;
                m_Simulated = 0f;
                m_StartTime = Time.time;
            }
            if (withChildren)
            {
                ForChildren(ps => ps.Play(false));
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false;
            m_Paused = false;
            m_Simulated = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                m_Particles = new Particle[0];
            }
            if (withChildren)
            {
                ForChildren(ps => ps.Stop(false, stopBehavior));
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            m_Particles = new Particle[0];
            if (withChildren)
            {
                ForChildren(ps => ps.Clear(false));
            }
        }

        public void Simulate(float t)
        {
            Simulate(t, true, true);
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            m_Playing = true;
            m_Paused = true;
            m_Simulated = restart ? t : m_Simulated + t;
            m_StartTime = Time.time;
            m_PausedTime = Time.time;
            if (withChildren)
            {
                ForChildren(ps => ps.Simulate(t, false, restart));
            }
        }

        /// <summary>
        /// New particles all start at the transform's position and nothing here moves or ages them,
        /// while Unity spreads them over the shape and simulates them; the total is capped at
        /// maxParticles, so with 998 held and the default 1000, Emit(5) adds 2.
        /// </summary>
        public void Emit(int count)
        {
            int n = Math.Min(m_Particles.Length + Math.Max(0, count), m_MaxParticles);
            Particle[] grown = new Particle[n];
            Array.Copy(m_Particles, grown, Math.Min(m_Particles.Length, n));
            for (int i = m_Particles.Length; i < n; i++)
            {
                grown[i].position = transform.position;
                grown[i].startSize = m_StartSize.constant;
                grown[i].startLifetime = m_StartLifetime.constant;
                grown[i].remainingLifetime = m_StartLifetime.constant;
            }
            m_Particles = grown;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, m_Particles, m_Particles.Length);
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ReferenceEquals(ps, this))
                {
                    action(ps);
                }
            }
        }

        internal override void OnCloned()
        {
            m_Particles = (Particle[])m_Particles.Clone();
            m_Playing = false;
            m_Paused = false;
            m_Simulated = 0f;
            OnAdded();
        }
    }
}
