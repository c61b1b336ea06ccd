// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The message methods a behaviour type declares (found once per type).
    internal sealed class MessageTable
    {
        private static readonly Dictionary<Type, MessageTable> cache = new Dictionary<Type, MessageTable>();

        internal MethodInfo Awake;
        internal MethodInfo Start;
        internal MethodInfo Update;
        internal MethodInfo LateUpdate;
        internal MethodInfo OnEnable;
        internal MethodInfo OnDisable;
        internal MethodInfo OnDestroy;
        internal MethodInfo OnApplicationQuit;
        internal MethodInfo OnApplicationPause;
        internal MethodInfo OnApplicationFocus;

        internal static MessageTable For(Type type)
        {
            MessageTable table;
            if (cache.TryGetValue(type, out table))
            {
                return table;
            }
            table = new MessageTable();
            table.Awake = Find(type, "Awake", Type.EmptyTypes);
            table.Start = Find(type, "Start", Type.EmptyTypes);
            table.Update = Find(type, "Update", Type.EmptyTypes);
            table.LateUpdate = Find(type, "LateUpdate", Type.EmptyTypes);
            table.OnEnable = Find(type, "OnEnable", Type.EmptyTypes);
            table.OnDisable = Find(type, "OnDisable", Type.EmptyTypes);
            table.OnDestroy = Find(type, "OnDestroy", Type.EmptyTypes);
            table.OnApplicationQuit = Find(type, "OnApplicationQuit", Type.EmptyTypes);
            table.OnApplicationPause = Find(type, "OnApplicationPause", new[] { typeof(bool) });
            table.OnApplicationFocus = Find(type, "OnApplicationFocus", new[] { typeof(bool) });
            cache[type] = table;
            return table;
        }

        internal MethodInfo Get(string message)
        {
            switch (message)
            {
                case "OnApplicationQuit": return OnApplicationQuit;
                case "OnApplicationPause": return OnApplicationPause;
                case "OnApplicationFocus": return OnApplicationFocus;
                default: return null;
            }
        }

        private static MethodInfo Find(Type type, string name, Type[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, args, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters)
                {
                    return m;
                }
            }
            return null;
        }
    }

    internal sealed class TimedDestroy
    {
        internal Object target;
        internal float due;
    }

    // The behaviours, coroutines and destructions that the frame loop drives.
    internal static class Engine
    {
        private static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> lateUpdaters = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> awake = new List<MonoBehaviour>();
        private static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static List<Coroutine> endOfFrame = new List<Coroutine>();
        private static List<Object> destroyQueue = new List<Object>();
        private static readonly List<TimedDestroy> timedDestroys = new List<TimedDestroy>();
        private static int suspended;
        private static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        private static int awakeGarbage;

        // Lists of engine objects are searched by reference: destroyed objects all equal null, so Equals won't do.
        internal static int IndexOfReference<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        internal static bool RemoveReference<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfReference(list, item);
            if (i < 0)
            {
                return false;
            }
            list.RemoveAt(i);
            return true;
        }

        internal static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // While suspended (a scene being built, a hierarchy being cloned), Awake and OnEnable wait until
        // everything is in place, as Unity's loading does.
        internal static void Suspend()
        {
            suspended++;
        }

        internal static void Resume()
        {
            if (--suspended > 0)
            {
                return;
            }
            while (pending.Count > 0)
            {
                MonoBehaviour[] batch = pending.ToArray();
                pending.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_Pending = false;
                }
                foreach (MonoBehaviour mb in batch)
                {
                    RefreshBehaviour(mb);
                }
            }
        }

        internal static void RefreshSubtree(GameObject go)
        {
            List<Component> components = go.m_Components;
            for (int i = 0; i < components.Count; i++)
            {
                MonoBehaviour mb = components[i] as MonoBehaviour;
                if (mb != null)
                {
                    RefreshBehaviour(mb);
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                RefreshSubtree(children[i].m_GameObject);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null)
            {
                return;
            }
            if (mb.m_Messages == null)
            {
                mb.m_Messages = MessageTable.For(mb.GetType());
            }
            if (suspended > 0)
            {
                if (!mb.m_Pending)
                {
                    mb.m_Pending = true;
                    pending.Add(mb);
                }
                return;
            }
            bool goActive = mb.m_GameObject.activeInHierarchy;
            if (goActive && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Register(mb);
                Call(mb, mb.m_Messages.Awake, null);
                if (mb.m_Destroyed)
                {
                    return;
                }
                goActive = mb.m_GameObject.activeInHierarchy;
            }
            bool now = goActive && mb.m_Enabled && mb.m_Awoken;
            if (now != mb.m_WasActive)
            {
                mb.m_WasActive = now;
                if (now)
                {
                    if (!mb.m_Started && !mb.m_StartQueued)
                    {
                        mb.m_StartQueued = true;
                        startQueue.Add(mb);
                    }
                    Call(mb, mb.m_Messages.OnEnable, null);
                }
                else
                {
                    Call(mb, mb.m_Messages.OnDisable, null);
                }
            }
            if (!goActive && mb.m_Coroutines != null && mb.m_Coroutines.Count > 0)
            {
                StopAllCoroutines(mb);
            }
        }

        private static void Register(MonoBehaviour mb)
        {
            if (mb.m_Registered)
            {
                return;
            }
            mb.m_Registered = true;
            MessageTable t = mb.m_Messages;
            if (t.Update != null)
            {
                mb.m_Update = (Action)Delegate.CreateDelegate(typeof(Action), mb, t.Update);
                updaters.Add(mb);
            }
            if (t.LateUpdate != null)
            {
                mb.m_LateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), mb, t.LateUpdate);
                lateUpdaters.Add(mb);
            }
            awake.Add(mb);
        }

        internal static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                List<MonoBehaviour> batch = startQueue;
                startQueue = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_WasActive)
                    {
                        continue;
                    }
                    mb.m_Started = true;
                    object result = Call(mb, mb.m_Messages.Start, null);
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null && !mb.m_Destroyed)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        internal static void RunUpdates()
        {
            RunList(updaters, false);
        }

        internal static void RunLateUpdates()
        {
            RunList(lateUpdaters, true);
        }

        private static void RunList(List<MonoBehaviour> list, bool late)
        {
            int garbage = 0;
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = list[i];
                if (mb.m_Destroyed)
                {
                    garbage++;
                    continue;
                }
                if (mb.m_WasActive && mb.m_Started)
                {
                    try
                    {
                        if (late)
                        {
                            mb.m_LateUpdate();
                        }
                        else
                        {
                            mb.m_Update();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            if (garbage > 16 && garbage * 4 > list.Count)
            {
                list.RemoveAll(mb => mb.m_Destroyed);
            }
        }

        internal static void SendToAll(string message, object argument)
        {
            object[] args = argument == null ? null : new[] { argument };
            foreach (MonoBehaviour mb in awake.ToArray())
            {
                if (!mb.m_Destroyed)
                {
                    Call(mb, mb.m_Messages.Get(message), args);
                }
            }
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Root = routine;
            co.m_Stack.Push(routine);
            if (owner.m_Coroutines == null)
            {
                owner.m_Coroutines = new List<Coroutine>();
            }
            owner.m_Coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (owner.m_Coroutines == null)
            {
                return;
            }
            foreach (Coroutine co in owner.m_Coroutines.ToArray())
            {
                Finish(co);
            }
        }

        private static void Finish(Coroutine co)
        {
            if (co.m_Done)
            {
                return;
            }
            co.m_Done = true;
            co.m_Stack.Clear();
            co.m_Wait = null;
            if (co.m_Owner.m_Coroutines != null)
            {
                co.m_Owner.m_Coroutines.Remove(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null && !(yielded is CustomYieldInstruction))
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = yielded;
                co.m_YieldFrame = Time.frameCount;
                WaitForSeconds wfs = yielded as WaitForSeconds;
                if (wfs != null)
                {
                    co.m_ResumeTime = Time.time + wfs.m_Seconds;
                }
                if (yielded is WaitForEndOfFrame)
                {
                    endOfFrame.Add(co);
                }
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.m_YieldFrame)
            {
                return false;
            }
            object wait = co.m_Wait;
            if (wait == null)
            {
                return true;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= co.m_ResumeTime && Time.frameCount > co.m_YieldFrame;
            }
            CustomYieldInstruction custom = wait as CustomYieldInstruction;
            if (custom != null)
            {
                return !custom.keepWaiting;
            }
            Coroutine other = wait as Coroutine;
            if (other != null)
            {
                return other.m_Done;
            }
            AsyncOperation op = wait as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            if (wait is WaitForEndOfFrame)
            {
                return false;
            }
            return Time.frameCount > co.m_YieldFrame;
        }

        internal static void RunCoroutines()
        {
            List<Coroutine> list = coroutines;
            coroutines = new List<Coroutine>(list.Count);
            foreach (Coroutine co in list)
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (!(co.m_Wait is WaitForEndOfFrame) && Ready(co))
                {
                    Advance(co);
                }
            }
            foreach (Coroutine co in list)
            {
                if (!co.m_Done)
                {
                    coroutines.Add(co);
                }
            }
            coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void RunEndOfFrame()
        {
            if (endOfFrame.Count == 0)
            {
                return;
            }
            List<Coroutine> list = endOfFrame;
            endOfFrame = new List<Coroutine>();
            foreach (Coroutine co in list)
            {
                if (!co.m_Done && co.m_Wait is WaitForEndOfFrame)
                {
                    co.m_Wait = null;
                    Advance(co);
                }
            }
        }

        // Destruction

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                timedDestroys.Add(new TimedDestroy { target = obj, due = Time.time + t });
                return;
            }
            if (!obj.m_DestroyQueued)
            {
                obj.m_DestroyQueued = true;
                destroyQueue.Add(obj);
            }
        }

        internal static void RunDestroys()
        {
            if (timedDestroys.Count > 0)
            {
                float now = Time.time;
                for (int i = 0; i < timedDestroys.Count; i++)
                {
                    if (timedDestroys[i].due <= now)
                    {
                        QueueDestroy(timedDestroys[i].target, 0f);
                        timedDestroys.RemoveAt(i--);
                    }
                }
            }
            while (destroyQueue.Count > 0)
            {
                List<Object> list = destroyQueue;
                destroyQueue = new List<Object>();
                foreach (Object obj in list)
                {
                    DestroyNow(obj);
                }
            }
            if (awakeGarbage > 64)
            {
                awake.RemoveAll(mb => mb.m_Destroyed);
                awakeGarbage = 0;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                // No [RequireComponent] check is made in this stub, so a component that another
                // one on the GameObject requires is destroyed anyway; Unity refuses and logs an
                // error instead.
                DestroyComponent(c);
                if (c.m_GameObject != null)
                {
                    Engine.RemoveReference(c.m_GameObject.m_Components, c);
                }
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Gather(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_WasActive)
                    {
                        mb.m_WasActive = false;
                        Call(mb, mb.m_Messages.OnDisable, null);
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    DestroyComponent(c);
                }
                g.m_Destroyed = true;
            }
            Transform t = go.m_Transform;
            if (t.m_Parent != null && !t.m_Parent.m_Destroyed)
            {
                Engine.RemoveReference(t.m_Parent.m_Children, t);
            }
            else
            {
                SceneManager.RemoveRoot(go);
            }
        }

        private static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Gather(child.m_GameObject, all);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_WasActive)
                {
                    mb.m_WasActive = false;
                    Call(mb, mb.m_Messages.OnDisable, null);
                }
                StopAllCoroutines(mb);
                if (mb.m_Awoken)
                {
                    Call(mb, mb.m_Messages.OnDestroy, null);
                    awakeGarbage++;
                }
            }
            c.m_Destroyed = true;
            c.OnDestroyed();
        }
    }
}
