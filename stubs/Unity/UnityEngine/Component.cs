// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>
        /// Even after the component has been destroyed, this returns the stored GameObject. Unity
        /// throws MissingReferenceException when gameObject is read from a destroyed component.
        /// </summary>
        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.m_Transform; } }

        internal override string GetName()
        {
            return m_GameObject == null ? base.GetName() : m_GameObject.name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject == null)
            {
                base.SetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        // UI components live on a RectTransform.
        internal virtual bool requiresRectTransform { get { return false; } }

        // Called once the component sits on its GameObject (after its blank fields are filled).
        internal virtual void OnAdded()
        {
        }

        internal virtual void OnDestroyed()
        {
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                // On a destroyed behaviour, the new value is still stored and nothing else
                // happens. Unity throws MissingReferenceException when enabled is set on a
                // destroyed behaviour.
                if (mb != null && !m_Destroyed)
                {
                    Engine.RefreshBehaviour(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    // The frame loop finds Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy and the
    // OnApplication* messages on the project's classes by reflection; this class declares none of them.
    public class MonoBehaviour : Behaviour
    {
        internal MessageTable m_Messages;
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal bool m_WasActive;
        internal bool m_Pending;
        internal bool m_Registered;
        internal Action m_Update;
        internal Action m_LateUpdate;
        internal List<Coroutine> m_Coroutines;

        internal void ResetRuntimeState()
        {
            m_Messages = null;
            m_Awoken = false;
            m_Started = false;
            m_StartQueued = false;
            m_WasActive = false;
            m_Pending = false;
            m_Registered = false;
            m_Update = null;
            m_LateUpdate = null;
            m_Coroutines = null;
        }

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                Engine.StopCoroutine(routine);
            }
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }
    }

    internal static class ComponentInfo
    {
        private static readonly Dictionary<Type, Type[]> required = new Dictionary<Type, Type[]>();

        internal static Type[] Required(Type type)
        {
            Type[] result;
            if (required.TryGetValue(type, out result))
            {
                return result;
            }
            List<Type> list = new List<Type>();
            foreach (RequireComponent attr in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (attr.m_Type0 != null) list.Add(attr.m_Type0);
                if (attr.m_Type1 != null) list.Add(attr.m_Type1);
                if (attr.m_Type2 != null) list.Add(attr.m_Type2);
            }
            result = list.ToArray();
            required[type] = result;
            return result;
        }
    }
}
