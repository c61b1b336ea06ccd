// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool legacy { get; set; } = true;
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public string name { get; private set; }
        public float length { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    // Legacy animation: playing lasts the state's length (1 s for a blank clip) at its speed.
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private AnimationState m_Playing;
        private float m_StartTime;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!m_States.TryGetValue(name, out s))
                {
                    s = new AnimationState(name, 1f);
                    m_States[name] = s;
                }
                return s;
            }
        }

        private string DefaultName { get { return clip != null ? clip.name : "Default"; } }

        public bool isPlaying
        {
            get
            {
                if (m_Playing == null || !isActiveAndEnabled)
                {
                    return false;
                }
                WrapMode mode = m_Playing.wrapMode != WrapMode.Default ? m_Playing.wrapMode : wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
                {
                    return true;
                }
                float speed = m_Playing.speed == 0f ? 1f : System.Math.Abs(m_Playing.speed);
                return Time.time - m_StartTime < m_Playing.length / speed;
            }
        }

        public bool Play()
        {
            return Play(DefaultName);
        }

        public bool Play(string animation)
        {
            m_Playing = this[animation];
            m_Playing.enabled = true;
            m_Playing.time = 0f;
            m_StartTime = Time.time;
            return true;
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && m_Playing.name == name;
        }

        public void Stop()
        {
            if (m_Playing != null)
            {
                m_Playing.enabled = false;
            }
            m_Playing = null;
        }

        public void Rewind()
        {
            m_StartTime = Time.time;
        }

        public IEnumerator GetEnumerator()
        {
            return m_States.Values.GetEnumerator();
        }

        internal override void OnCloned()
        {
            m_Playing = null;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    // Parameters are kept by hash; nothing is animated.
    public class Animator : Behaviour
    {
        private Dictionary<int, object> m_Parameters = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return m_Parameters.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }
        public int GetInteger(int id) { return Get(id, 0); }
        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }
        public bool GetBool(int id) { return Get(id, false); }
        public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Parameters[id] = true; }
        public void ResetTrigger(string name) { m_Parameters.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Parameters.Remove(id); }

        public void Play(string stateName) { m_Parameters[StringToHash("state:" + stateName)] = true; }
        public void Play(string stateName, int layer) { Play(stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); }
        public void Play(int stateNameHash) { }

        internal override void OnCloned()
        {
            m_Parameters = new Dictionary<int, object>(m_Parameters);
        }
    }
}
