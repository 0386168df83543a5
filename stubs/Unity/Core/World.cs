// Stand-in for the Unity engine (renders nothing): the world the player runs. It holds the scenes
// and their objects, delivers the lifecycle messages in [DefaultExecutionOrder] order, clones on
// Instantiate and destroys at the end of the frame. Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string path = "", name = "";
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class World
    {
        internal static SceneData activeScene = new SceneData();
        internal static SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
        static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
        static readonly Dictionary<MonoBehaviour, long> s_seq = new Dictionary<MonoBehaviour, long>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static long s_nextSeq;
        static bool s_sorted = true;

        internal static void Reset(string scenePath)
        {
            activeScene = new SceneData { path = scenePath, name = System.IO.Path.GetFileNameWithoutExtension(scenePath) };
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            s_live.Clear(); s_seq.Clear(); s_pendingDestroy.Clear();
            Coroutines.Reset();
        }

        internal static int OrderOf(Type t)
            => t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        // Every object of the loaded scenes, active or not, depth first.
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var scene in new[] { activeScene, dontDestroyScene })
                foreach (var root in new List<GameObject>(scene.roots))
                    foreach (var t in root.transform.Walk(true))
                        yield return t.gameObject;
        }

        static List<Component> ComponentsOf(GameObject go, bool onlyActive)
        {
            var list = new List<Component>();
            foreach (var t in WalkLive(go.transform, onlyActive))
                list.AddRange(t.gameObject.components);
            return list;
        }

        // The start object and the descendants reached through active objects.
        static IEnumerable<Transform> WalkLive(Transform start, bool onlyActive)
        {
            yield return start;
            foreach (var c in new List<Transform>(start.children))
                if (!onlyActive || c.gameObject.activeSelf)
                    foreach (var d in WalkLive(c, onlyActive))
                        yield return d;
        }

        static List<Component> InOrder(List<Component> list)
        {
            var sorted = new List<Component>(list);
            var index = new Dictionary<Component, int>();
            for (int i = 0; i < list.Count; i++) index[list[i]] = i;
            sorted.Sort((a, b) =>
            {
                int c = OrderOf(a.GetType()).CompareTo(OrderOf(b.GetType()));
                return c != 0 ? c : index[a].CompareTo(index[b]);
            });
            return sorted;
        }

        // Awake (once) and OnEnable for components that came alive on an active scene object.
        internal static void Activate(List<Component> comps)
        {
            foreach (var c in InOrder(comps))
            {
                if (c.destroyed || !(c is Behaviour b) || b.gameObject.scene == null || !b.gameObject.activeInHierarchy) continue;
                if (!b.awoken)
                {
                    b.awoken = true;
                    if (b is MonoBehaviour mb) { s_live.Add(mb); s_seq[mb] = s_nextSeq++; s_sorted = false; }
                    Messages.Send(b, "Awake");
                }
                if (b.enabled && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.enableSent = true;
                    Messages.Send(b, "OnEnable");
                }
            }
        }

        static void Deactivate(List<Component> comps)
        {
            foreach (var c in InOrder(comps))
                if (c is Behaviour b && b.enableSent)
                {
                    b.enableSent = false;
                    Messages.Send(b, "OnDisable");
                }
            Coroutines.StopDead();
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.scene == null) return;
            if (nowActive) Activate(ComponentsOf(go, true));
            else Deactivate(ComponentsOf(go, true));
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.transform.parent == null)
            {
                go.scene?.roots.Remove(go);
                scene?.roots.Add(go);
            }
            foreach (var t in go.transform.Walk(true)) t.gameObject.scene = scene;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object, or a component on one, is skipped here without any message; Unity
            // also moves only root objects, but it logs a warning for the others.
            if (go == null || go.scene == null || go.transform.parent != null) return;
            MoveToScene(go, dontDestroyScene);
        }

        // ---- Frame -------------------------------------------------------------------------

        static List<MonoBehaviour> LiveInOrder()
        {
            if (!s_sorted)
            {
                s_live.Sort((a, b) =>
                {
                    int c = OrderOf(a.GetType()).CompareTo(OrderOf(b.GetType()));
                    // Behaviours with the same execution order run in the order they were awoken;
                    // Unity sets no order among those, so code that works here may see another
                    // order there.
                    return c != 0 ? c : s_seq[a].CompareTo(s_seq[b]);
                });
                s_sorted = true;
            }
            return new List<MonoBehaviour>(s_live);
        }

        // Start, once, for every enabled behaviour that has not had its first frame yet.
        internal static void StartPending()
        {
            foreach (var b in LiveInOrder())
            {
                if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (Messages.Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
        }

        internal static void Call(string message)
        {
            foreach (var b in LiveInOrder())
                if (b.started && !b.destroyed && b.isActiveAndEnabled && Messages.Has(b, message))
                    Messages.Send(b, message);
        }

        // ---- Destruction -------------------------------------------------------------------

        internal static void Destroy(Object obj)
        {
            if (obj == null || s_pendingDestroy.Contains(obj)) return;
            s_pendingDestroy.Add(obj);
        }

        internal static void DestroyPending()
        {
            while (s_pendingDestroy.Count > 0)
            {
                var obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c) DestroyNow(c);
                else if (obj != null) obj.destroyed = true;
            }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            var all = ComponentsOf(go, false);
            if (go.scene != null)
            {
                Deactivate(all);
                foreach (var c in InOrder(all))
                    if (c is Behaviour b && b.awoken) Messages.Send(b, "OnDestroy");
            }
            var parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            else go.scene?.roots.Remove(go);
            foreach (var c in all)
            {
                c.destroyed = true;
                c.gameObject.destroyed = true;
                c.gameObject.scene = null;
                if (c is MonoBehaviour mb) { s_live.Remove(mb); s_seq.Remove(mb); }
            }
            Coroutines.StopDead();
        }

        static void DestroyNow(Component c)
        {
            if (c.destroyed) return;
            // Destroying a Transform here destroys its whole GameObject; Unity refuses instead,
            // logs an error and leaves the object alive, and only Destroy on the GameObject
            // removes it.
            if (c is Transform) { DestroyNow(c.gameObject); return; }
            if (c is Behaviour b && c.gameObject.scene != null)
            {
                if (b.enableSent) { b.enableSent = false; Messages.Send(b, "OnDisable"); }
                if (b.awoken) Messages.Send(b, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
            if (c is MonoBehaviour mb) { s_live.Remove(mb); s_seq.Remove(mb); }
            Coroutines.StopDead();
        }

        // ---- Instantiate -------------------------------------------------------------------

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopySerialized(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(sourceGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src) CopySerialized(src, pair.Value, map);
            clone.name = sourceGo.name + "(Clone)";
            if (position.HasValue) clone.transform.localPosition = position.Value;
            if (rotation.HasValue) clone.transform.localRotation = rotation.Value;
            MoveToScene(clone, activeScene);
            if (clone.activeSelf) Activate(ComponentsOf(clone, true));
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, (SceneData)null) { tag = src.tag };
            if (!src.activeSelf) go.SetActive(false);
            if (src.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            map[src] = go;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.components.Count; i++)
            {
                var c = (Component)Activator.CreateInstance(src.components[i].GetType(), true);
                c.gameObject = go;
                go.components.Add(c);
                map[src.components[i]] = c;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        // ---- Serialized fields: public or [SerializeField], not [NonSerialized] ---------------

        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                return s_fields[type] = list;
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays and lists nest here to any depth, so a List of Lists is copied; Unity does
            // not serialize a collection whose elements are themselves arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            // Any struct passes here, with or without [Serializable]; Unity serializes a custom
            // struct only when it carries that attribute, as with a custom class.
            return t.IsValueType || (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static void CopySerialized(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        internal static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field holding a custom serializable class stays null in the copy; Unity
                // has no null for such fields without [SerializeReference] and gives the clone a
                // new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            object copy = type.IsValueType ? v : (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
            CopySerialized(v, copy, map);   // a boxed struct is written in place
            return copy;
        }
    }
}
