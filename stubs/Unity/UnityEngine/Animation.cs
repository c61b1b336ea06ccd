// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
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
        public bool enabled { get; set; }
    }

    // Legacy animation: playing lasts the state's length (1 s for a blank clip) at its speed.
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private AnimationState m_Playing;
        private float m_StartTime;

        public AnimationClip clip { get; set; }

        /// <summary>
        /// A name with no state gives a new state of length 1 in this stub, unlike Unity, which
        /// returns null.
        /// </summary>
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

        public bool Play()
        {
            return Play(DefaultName);
        }

        /// <summary>
        /// Always returns true and restarts from time 0; Unity returns false when no clip of that
        /// name is on the component.
        /// </summary>
        public bool Play(string animation)
        {
            m_Playing = this[animation];
            m_Playing.enabled = true;
            m_Playing.time = 0f;
            m_StartTime = Time.time;
            return true;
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

    // Parameters are kept by hash; nothing is animated.
    public class Animator : Behaviour
    {
        private Dictionary<int, object> m_Parameters = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;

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
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public void SetTrigger(int id) { m_Parameters[id] = true; }
        public void ResetTrigger(int id) { m_Parameters.Remove(id); }

        internal override void OnCloned()
        {
            m_Parameters = new Dictionary<int, object>(m_Parameters);
        }
    }
}
