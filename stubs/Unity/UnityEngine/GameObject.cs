// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;

        // A blank placeholder (an unset serialized field, a Resources asset, or a clone of one): it answers
        // GetComponent<T>() for a concrete component type by adding a T.
        internal bool m_Blank;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, false, true)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rectTransform, bool register)
        {
            this.name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (register)
            {
                SceneManager.AddRoot(this, null);
            }
        }

        internal static GameObject CreateBlank(string name)
        {
            GameObject go = new GameObject(name);
            go.m_Blank = true;
            return go;
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// The stub keeps any int given as the layer, while Unity accepts only layers 0 to 31 and
        /// logs an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                GameObject go = this;
                while (true)
                {
                    if (!go.m_ActiveSelf)
                    {
                        return false;
                    }
                    Transform p = go.m_Transform.m_Parent;
                    if (p == null)
                    {
                        return true;
                    }
                    go = p.m_GameObject;
                }
            }
        }

        public Scene scene { get { return new Scene(RootScene()); } }

        internal SceneData RootScene()
        {
            Transform t = m_Transform;
            while (t.m_Parent != null)
            {
                t = t.m_Parent;
            }
            return t.m_GameObject.m_Scene;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            m_ActiveSelf = value;
            Engine.RefreshSubtree(this);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in SceneManager.AllRoots())
            {
                GameObject found = FindIn(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindIn(GameObject go, string name)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            if (name.IndexOf('/') >= 0 && go.m_Transform.m_Parent == null)
            {
                string trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                if (slash > 0 && trimmed.Substring(0, slash) == go.name)
                {
                    Transform t = go.m_Transform.Find(trimmed.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject found = FindIn(children[i].m_GameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
            {
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            if (componentType == typeof(RectTransform))
            {
                return EnsureRectTransform();
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a concrete component type.");
                return null;
            }
            foreach (Type required in ComponentInfo.Required(componentType))
            {
                if (GetComponent(required) == null && !required.IsAbstract)
                {
                    AddComponent(required);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            if (c.requiresRectTransform)
            {
                EnsureRectTransform();
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            Placeholders.Fill(c);
            c.OnAdded();
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.RefreshBehaviour(mb);
            }
            return c;
        }

        internal RectTransform EnsureRectTransform()
        {
            RectTransform rt = m_Transform as RectTransform;
            if (rt != null)
            {
                return rt;
            }
            rt = new RectTransform();
            rt.m_GameObject = this;
            rt.TakeOver(m_Transform);
            m_Transform.m_Destroyed = true;
            m_Components[Engine.IndexOfReference(m_Components, m_Transform)] = rt;
            m_Transform = rt;
            return rt;
        }

        /// <summary>
        /// Unity's GetComponent, GetComponent(Type) and GetComponentInChildren never add a
        /// component and give null when none matches. In this stub, a blank object that is not
        /// destroyed instead adds the missing concrete, non-generic component type and returns it.
        /// The two GetComponent methods also turn its Transform into a RectTransform when a
        /// RectTransform is asked for.
        /// </summary>
        private bool CanAddOnDemand(Type t)
        {
            return m_Blank && !m_Destroyed && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters;
        }

        public T GetComponent<T>()
        {
            List<Component> list = m_Components;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is T found)
                {
                    return found;
                }
            }
            if (typeof(T) == typeof(RectTransform) && m_Blank)
            {
                return (T)(object)EnsureRectTransform();
            }
            if (CanAddOnDemand(typeof(T)))
            {
                return (T)(object)AddComponent(typeof(T));
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            if (type == typeof(RectTransform) && m_Blank)
            {
                return EnsureRectTransform();
            }
            if (CanAddOnDemand(type))
            {
                return AddComponent(type);
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found;
            if (FindInChildren(this, includeInactive, out found))
            {
                return found;
            }
            if (CanAddOnDemand(typeof(T)))
            {
                return (T)(object)AddComponent(typeof(T));
            }
            return default(T);
        }

        private static bool FindInChildren<T>(GameObject go, bool includeInactive, out T found)
        {
            if (includeInactive || go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components)
                {
                    if (c is T t)
                    {
                        found = t;
                        return true;
                    }
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                if (FindInChildren(children[i].m_GameObject, includeInactive, out found))
                {
                    return true;
                }
            }
            found = default(T);
            return false;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                CollectInChildren(children[i].m_GameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (c is T found)
                        {
                            return found;
                        }
                    }
                }
                t = t.m_Parent;
            }
            return default(T);
        }
    }
}
