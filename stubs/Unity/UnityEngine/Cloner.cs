// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Instantiate: a GameObject is cloned with its components and children. The project's components are
    // made anew and given the original's serialized field values (public or [SerializeField]; arrays and
    // lists copied), the engine's are copied memberwise; references into the cloned hierarchy are pointed
    // at the clones, as Unity's do. Awake and OnEnable run once the whole clone is in place.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> references = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (ReferenceEquals(source, null) && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (ReferenceEquals(source, null))
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            if (ReferenceEquals(parent, null) || parent.m_Destroyed)
            {
                parent = null;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Engine.Suspend();
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    Component c = pair.Value as Component;
                    if (c != null && !(c is Transform))
                    {
                        Remap(c, map);
                    }
                }
                SceneManagement.SceneManager.AddRoot(clone, null);
                Transform t = clone.m_Transform;
                Transform s = source.m_Transform;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                    if (hasPose)
                    {
                        t.position = position;
                        t.rotation = rotation;
                    }
                    else if (worldSpace)
                    {
                        t.position = s.position;
                        t.rotation = s.rotation;
                    }
                }
                else if (hasPose)
                {
                    t.m_LocalPosition = position;
                    t.m_LocalRotation = rotation;
                }
                else
                {
                    t.m_LocalPosition = s.position;
                    t.m_LocalRotation = s.rotation;
                }
                Engine.RefreshSubtree(clone);
            }
            finally
            {
                Engine.Resume();
            }
            if (original is GameObject)
            {
                return clone;
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.m_Transform is RectTransform, false);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.m_Blank = source.m_Blank;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            go.m_Transform.CopyLocal(source.m_Transform);
            map[source.m_Transform] = go.m_Transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = CloneComponent(c);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CloneTree(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        private static Component CloneComponent(Component c)
        {
            Type type = c.GetType();
            Component copy;
            if (Placeholders.IsEngineType(type))
            {
                copy = (Component)c.MemberwiseCopy();
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null)
                {
                    mb.ResetRuntimeState();
                }
                copy.OnCloned();
                return copy;
            }
            copy = (Component)Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Serialized(type))
            {
                f.SetValue(copy, CopyValue(f.GetValue(c)));
            }
            Behaviour behaviour = copy as Behaviour;
            if (behaviour != null)
            {
                behaviour.m_Enabled = ((Behaviour)c).m_Enabled;
            }
            return copy;
        }

        /// <summary>
        /// Copies one level only: an array or List&lt;T&gt; becomes a new container holding the
        /// same elements, and any other reference, a [Serializable] class instance included, is
        /// shared by original and clone, whereas Unity's serialization gives the clone its own
        /// copies of such objects.
        /// </summary>
        private static object CopyValue(object value)
        {
            Array array = value as Array;
            if (array != null)
            {
                return array.Clone();
            }
            if (value != null)
            {
                Type t = value.GetType();
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Activator.CreateInstance(t, value);
                }
            }
            return value;
        }

        private static FieldInfo[] Serialized(Type type)
        {
            FieldInfo[] fields;
            if (!serialized.TryGetValue(type, out fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (FieldInfo f in Placeholders.ProjectFields(type))
                {
                    if (Placeholders.IsSerialized(f) && Copyable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
                fields = list.ToArray();
                serialized[type] = fields;
            }
            return fields;
        }

        // What Unity's serializer keeps: values, strings, engine objects, [Serializable] classes, arrays and lists of them.
        private static bool Copyable(Type t)
        {
            // Every struct passes, [Serializable] or not, Nullable included, whereas Unity's
            // serializer keeps only its own structs and [Serializable] ones.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            // Arrays of arrays and lists of lists pass here, though Unity's serializer keeps
            // neither; the clone then gets shallow copies of them.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
#pragma warning disable SYSLIB0050
            return t.IsSerializable;
#pragma warning restore SYSLIB0050
        }

        private static FieldInfo[] References(Type type)
        {
            FieldInfo[] fields;
            if (!references.TryGetValue(type, out fields))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        Type ft = f.FieldType;
                        if (f.IsInitOnly)
                        {
                            continue;
                        }
                        if (typeof(Object).IsAssignableFrom(ft)
                            || (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                            || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0])))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                references[type] = fields;
            }
            return fields;
        }

        /// <summary>
        /// Object references held inside [Serializable] class instances are not followed here, so
        /// they keep pointing into the original, whereas Unity's clone remaps them too.
        /// </summary>
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in References(c.GetType()))
            {
                object value = f.GetValue(c);
                if (value == null)
                {
                    continue;
                }
                Object single = value as Object;
                if (!ReferenceEquals(single, null))
                {
                    Object mapped;
                    if (map.TryGetValue(single, out mapped))
                    {
                        f.SetValue(c, mapped);
                    }
                    continue;
                }
                IList list = value as IList;
                if (list == null)
                {
                    continue;
                }
                IList copy = null;
                for (int i = 0; i < list.Count; i++)
                {
                    Object item = list[i] as Object;
                    Object mapped;
                    if (!ReferenceEquals(item, null) && map.TryGetValue(item, out mapped))
                    {
                        if (copy == null)
                        {
                            copy = value is Array ? (IList)((Array)value).Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                        }
                        copy[i] = mapped;
                    }
                }
                if (copy != null)
                {
                    f.SetValue(c, copy);
                }
            }
        }
    }
}
