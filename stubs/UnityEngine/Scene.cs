// Stand-in for the Unity engine's player loop (UnityEngine): the scene, the messages, Instantiate, Destroy and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool endOfFrame;

        internal static void Clear()
        {
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
        }

        // Brings every script under go in line with its object's state: Awake once the object is
        // first active, then OnEnable or OnDisable as the script's enabled state in the scene changes.
        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                bool active = mb.go.activeInHierarchy;
                if (active && !mb.awoken)
                {
                    mb.awoken = true;
                    behaviours.Add(mb);
                    Send(mb, "Awake", null);
                    active = mb.go.activeInHierarchy;
                }
                bool want = active && mb.enabled && !mb.destroyed;
                if (want && !mb.live)
                {
                    mb.live = true;
                    Send(mb, "OnEnable", null);
                }
                else if (!want && mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable", null);
                }
                if (!mb.go.activeInHierarchy) mb.StopAllCoroutines();
            }
        }

        internal static object Send(MonoBehaviour mb, string name, object[] args)
        {
            int count = args == null ? 0 : args.Length;
            (Type, string, int) key = (mb.GetType(), name, count);
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = mb.GetType(); t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == count) { method = m; break; }
                methods[key] = method;
            }
            if (method == null) return null;
            try
            {
                object result = method.Invoke(mb, args);
                IEnumerator routine = result as IEnumerator;
                if (routine != null) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // Awake and OnEnable of new scripts, Start before a script's first Update, Update, the
        // coroutines, then those waiting for the end of the frame, then the destroyed objects.
        internal static void Frame()
        {
            bool more = true;
            while (more)
            {
                more = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.live && !mb.started && !mb.destroyed)
                    {
                        mb.started = true;
                        more = true;
                        Send(mb, "Start", null);
                    }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Send(mb, "Update", null);
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Send(mb, "LateUpdate", null);
            // Unity resumes coroutines that yielded null, WaitForSeconds, WWW or another coroutine
            // after Update and before LateUpdate; this stub resumes them after LateUpdate.
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c)) Step(c);
            endOfFrame = true;
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.waitingFor is WaitForEndOfFrame && c.yieldFrame <= Time.frameCount) Step(c);
            endOfFrame = false;
            DestroyDue();
        }

        static bool Ready(Coroutine c)
        {
            object w = c.waitingFor;
            if (w is WaitForEndOfFrame) return false;
            if (c.yieldFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is WWW) return ((WWW)w).WaitDone(15000);
            if (w is Coroutine) return ((Coroutine)w).done;
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        // Runs the coroutine to its next yield; a nested IEnumerator runs in its place until it ends.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                c.waitingFor = y;
                c.yieldFrame = Time.frameCount + (y is WaitForEndOfFrame && endOfFrame ? 1 : 0);
                if (y is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyDue()
        {
            foreach (KeyValuePair<Object, float> d in doomed.ToArray())
            {
                if (d.Value > Time.time + 1e-4f) continue;
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject;
            // Destroying a Transform here removes its whole GameObject; Unity refuses to destroy a
            // Transform component and logs an error telling you to destroy the game object
            // instead.
            if (go == null && obj is Transform) go = ((Transform)obj).go;
            if (go != null)
            {
                Component[] all = go.GetComponentsInChildren<Component>(true);
                Transform t = go.tr;
                if (t.parentTr != null) t.parentTr.children.Remove(t);
                else roots.Remove(go);
                foreach (Component c in all)
                {
                    Retire(c);
                    c.go.destroyed = true;
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                Retire(comp);
                comp.go.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        static void Retire(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.live) { mb.live = false; Send(mb, "OnDisable", null); }
                if (mb.awoken) Send(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original is Component ? ((Component)original).go : null);
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Cloner.CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneTree(source, map);
            foreach (KeyValuePair<object, object> pair in map)
                if (pair.Key is Component) Cloner.CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.tr.localPosition = source.tr.position;
            clone.tr.localRotation = source.tr.rotation;
            clone.isAsset = false;
            roots.Add(clone);
            Refresh(clone);
            return original is GameObject ? clone : (Object)map[original];
        }
    }
}
