// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Missing art and prefabs. When a project component is added, each serialized field (public or
    // [SerializeField]) that nothing set and whose type is the engine's gets a blank object, as a scene or
    // prefab would have given it: a blank GameObject or a blank GameObject carrying that component (under the
    // component's own object, through two holders), or a plain new asset; serialized arrays and lists start empty,
    // as Unity's serializer leaves them; curves and events start empty. Fields of the project's own component
    // types stay null.
    internal static class Placeholders
    {
        private enum Kind
        {
            GameObject,
            Component,
            Asset,
            EmptyArray,
            EmptyList,
            Serializable
        }

        private sealed class Slot
        {
            internal FieldInfo field;
            internal Kind kind;
            internal Type make;
        }

        private const int HolderLevels = 2;

        private static readonly Dictionary<Type, Slot[]> cache = new Dictionary<Type, Slot[]>();

        private static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(Renderer), typeof(MeshRenderer) },
            { typeof(Collider), typeof(SphereCollider) },
            { typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
            { typeof(UnityEngine.UI.LayoutGroup), typeof(UnityEngine.UI.VerticalLayoutGroup) },
            { typeof(UnityEngine.UI.HorizontalOrVerticalLayoutGroup), typeof(UnityEngine.UI.VerticalLayoutGroup) },
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(Texture), typeof(Texture2D) }
        };

        // The engine's own types: those of this stand-in's namespaces (whatever assembly they are built into).
        internal static bool IsEngineType(Type t)
        {
            string ns = t.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal) || ns == "TMPro");
        }

        internal static bool IsSerialized(FieldInfo f)
        {
#pragma warning disable SYSLIB0050
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
#pragma warning restore SYSLIB0050
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> ProjectFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    yield return f;
                }
            }
        }

        private static Slot[] Slots(Type type)
        {
            Slot[] slots;
            if (cache.TryGetValue(type, out slots))
            {
                return slots;
            }
            List<Slot> list = new List<Slot>();
            foreach (FieldInfo f in ProjectFields(type))
            {
                if (!IsSerialized(f))
                {
                    continue;
                }
                Slot s = Classify(f);
                if (s != null)
                {
                    list.Add(s);
                }
            }
            slots = list.ToArray();
            cache[type] = slots;
            return slots;
        }

        private static Type Concrete(Type t)
        {
            Type c;
            if (concrete.TryGetValue(t, out c))
            {
                return c;
            }
            return t.IsAbstract ? null : t;
        }

        // Unity's serializer never leaves a serialized array or list null: objects, values, strings and [Serializable] classes.
        private static bool SerializedElement(Type e)
        {
            if (typeof(Object).IsAssignableFrom(e) || e.IsValueType || e == typeof(string))
            {
                return true;
            }
            if (e.IsArray || e.IsInterface || e.IsAbstract || e.IsGenericType || typeof(Delegate).IsAssignableFrom(e))
            {
                return false;
            }
#pragma warning disable SYSLIB0050
            return e.IsSerializable;
#pragma warning restore SYSLIB0050
        }

        private static Slot Classify(FieldInfo f)
        {
            Type t = f.FieldType;
            if (t == typeof(GameObject))
            {
                return new Slot { field = f, kind = Kind.GameObject };
            }
            if (t.IsArray && t.GetArrayRank() == 1 && SerializedElement(t.GetElementType()))
            {
                return new Slot { field = f, kind = Kind.EmptyArray, make = t.GetElementType() };
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && SerializedElement(t.GetGenericArguments()[0]))
            {
                return new Slot { field = f, kind = Kind.EmptyList, make = t };
            }
            if (!IsEngineType(t))
            {
                return null;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
                {
                    return null;
                }
                Type make = Concrete(t);
                return make == null ? null : new Slot { field = f, kind = Kind.Component, make = make };
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                Type make = Concrete(t);
                return make == null || t == typeof(Object) ? null : new Slot { field = f, kind = Kind.Asset, make = make };
            }
            if (t == typeof(AnimationCurve) || typeof(UnityEventBase).IsAssignableFrom(t) || t == typeof(RectOffset) || t == typeof(GUIStyle))
            {
                return t.IsAbstract ? null : new Slot { field = f, kind = Kind.Serializable, make = t };
            }
            return null;
        }

        internal static void Fill(Component owner)
        {
            Type type = owner.GetType();
            if (IsEngineType(type))
            {
                return;
            }
            foreach (Slot s in Slots(type))
            {
                if (s.field.GetValue(owner) != null)
                {
                    continue;
                }
                object value = null;
                switch (s.kind)
                {
                    case Kind.GameObject:
                        value = Child(owner, s.field.Name);
                        break;
                    case Kind.Component:
                        GameObject go = Child(owner, s.field.Name);
                        value = go.GetComponent(s.make);
                        break;
                    case Kind.Asset:
                        value = Asset(s.make, s.field.Name);
                        break;
                    case Kind.EmptyArray:
                        value = Array.CreateInstance(s.make, 0);
                        break;
                    case Kind.EmptyList:
                    case Kind.Serializable:
                        value = Activator.CreateInstance(s.make);
                        break;
                }
                s.field.SetValue(owner, value);
            }
        }

        // A widget in a prefab sits inside holders of its own, which the code shows and hides through the
        // widget's parent or grandparent: each blank widget gets two blank holders between it and its owner.
        private static GameObject Child(Component owner, string name)
        {
            Transform parent = owner.transform;
            for (int i = 0; i < HolderLevels; i++)
            {
                GameObject holder = GameObject.CreateBlank(name + " Holder");
                holder.m_Transform.SetParent(parent, false);
                parent = holder.m_Transform;
            }
            GameObject go = GameObject.CreateBlank(name);
            go.m_Transform.SetParent(parent, false);
            return go;
        }

        internal static Object Asset(Type type, string name)
        {
            Object asset;
            if (type == typeof(GameObject))
            {
                GameObject go = GameObject.CreateBlank(name);
                SceneManagement.SceneManager.MoveToAssets(go);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = GameObject.CreateBlank(name);
                SceneManagement.SceneManager.MoveToAssets(go);
                return go.GetComponent(Concrete(type) ?? type);
            }
            Type make = Concrete(type);
            if (make == null)
            {
                return null;
            }
            asset = (Object)Activator.CreateInstance(make, true);
            asset.name = name;
            return asset;
        }
    }
}
