// Stand-in for the Unity engine (renders nothing): GameObject, written from the project's callers.
// Components come alive (Awake, OnEnable) only on an active object of a scene; a prefab belongs
// to no scene and gets no messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene;   // null: an asset (prefab) or destroyed
        bool _activeSelf = true;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, World.activeScene) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData inScene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            scene = inScene;
            scene?.roots.Add(this);
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) World.ActiveChanged(this, !was);
        }

        // ---- Components -------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform)) return BecomeRect();
            if (type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (scene != null && activeInHierarchy) World.Activate(new List<Component> { c });
            return c;
        }

        // A RectTransform takes the place of the object's Transform.
        RectTransform BecomeRect()
        {
            if (transform is RectTransform r) return r;
            var old = transform;
            var rt = new RectTransform { gameObject = this };
            rt.TakeOver(old);
            components[0] = rt;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var c in transform.Walk(includeInactive))
                foreach (var comp in c.gameObject.components)
                    if (comp is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var c in transform.Walk(includeInactive))
                foreach (var comp in c.gameObject.components)
                    if (comp is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var comp in t.gameObject.components)
                    if (comp is T found) return found;
            }
            return default;
        }

        // The active object of a loaded scene with this name.
        public static GameObject Find(string name)
        {
            // Only whole names are compared in this stub. Unity's GameObject.Find also accepts a
            // name containing '/' and walks the hierarchy like a path.
            foreach (var go in World.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken, enableSent;

        // OnDisable follows only an OnEnable that was sent, so a component that turns itself off in
        // Awake gets neither.
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!value && enableSent) { enableSent = false; Messages.Send(this, "OnDisable"); }
                else if (value && awoken && !enableSent && !destroyed && gameObject.scene != null && gameObject.activeInHierarchy)
                {
                    enableSent = true;
                    Messages.Send(this, "OnEnable");
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
    }

    // Finds a message (Awake, Start, LateUpdate, ...) by name on the object's type, private ones
    // and those of base classes too, and calls it; an exception is logged, as Unity does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue((type, message), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                             BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) break;
                }
                return s_cache[(type, message)] = m;
            }
        }

        internal static bool Has(Object target, string message) => Find(target.GetType(), message) != null;

        internal static object Send(Object target, string message)
        {
            var m = Find(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
        }
    }
}
