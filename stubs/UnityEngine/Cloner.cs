// Stand-in for Unity's Instantiate copy (UnityEngine): copies an object with its children and components, as Unity serializes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        // New objects and components for the whole tree, outside the scene, mapped from the originals.
        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            map[source.tr] = copy.tr;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.tr.children)
            {
                if (child.destroyed) continue;
                GameObject cc = CloneTree(child.go, map);
                cc.isAsset = false;
                cc.tr.parentTr = copy.tr;
                copy.tr.children.Add(cc.tr);
            }
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Copied(f)) continue;
                    f.SetValue(to, Clone(f.GetValue(from), map, 0));
                }
            }
            if (from is Behaviour) ((Behaviour)to).enabledFlag = ((Behaviour)from).enabledFlag;
        }

        // Unity copies what it serializes: the public and [SerializeField] fields of the game's
        // types; the engine's and libraries' own state is copied whole.
        static bool Copied(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == engine) return true;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            // Any struct passes here and is copied whole, whereas Unity serializes a struct of the
            // game's own only when it is marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays of arrays and lists of lists also pass here, whereas Unity does not serialize
            // nested collections.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Clone(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            Delegate d = v as Delegate;
            if (d != null) return CloneDelegate(d, map);
            if (depth > 8) return v;
            Array a = v as Array;
            if (a != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Clone(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) copy.Add(Clone(item, map, depth + 1));
                return copy;
            }
            if (t.IsSerializable)
            {
                // The copy keeps the value's runtime type, whereas Unity, without
                // [SerializeReference], rebuilds it as the field's declared type.
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral) f.SetValue(copy, f.IsNotSerialized ? f.GetValue(v) : Clone(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // A callback on a script inside the copy is pointed at the same script of the copy.
        static Delegate CloneDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] parts = d.GetInvocationList();
            if (parts.Length > 1)
            {
                Delegate all = null;
                foreach (Delegate p in parts) all = Delegate.Combine(all, CloneDelegate(p, map));
                return all;
            }
            object target;
            if (d.Target != null && map.TryGetValue(d.Target, out target))
                return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            // A lambda's captured objects are pointed at the copy in the same way.
            if (d.Target != null && d.Target.GetType().GetCustomAttribute<CompilerGeneratedAttribute>() != null)
            {
                target = RuntimeHelpers.GetUninitializedObject(d.Target.GetType());
                foreach (FieldInfo f in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(target, Clone(f.GetValue(d.Target), map, 1));
                return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            }
            return d;
        }
    }
}
