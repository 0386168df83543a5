// Stand-in only (not a Unity type): what the host calls to play the Unity stand-in. Start gives a
// fresh world, calls every [RuntimeInitializeOnLoadMethod] in load-type order around the scene the
// host builds, then the host runs frames until it stops or the project quits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        static bool s_quitRaised;

        // The log of this world: every Debug line, in order.
        public static IReadOnlyList<(LogType type, string message)> Log => Debug.log;

        // Whether Debug lines are echoed to the console.
        public static bool EchoLog { get => Debug.echo; set => Debug.echo = value; }

        public static bool QuitRequested => Application.quitRequested;

        // A fresh world and the Editor's Play mode: the scene the host builds in buildScene is the
        // active scene at scenePath; dataPath is the project's Assets folder.
        public static void Start(Action buildScene = null, string scenePath = "Assets/Scenes/Main.unity", string dataPath = null)
        {
            Stop();
            World.Reset(scenePath);
            Time.Reset();
            Application.Reset();
            if (dataPath != null) Application.dataPath = dataPath;
            Screen.SetResolution(1920, 1080, false);
            LowLevel.PlayerLoop.Reset();
            InputSystem.Mouse.Reset();
            UIElements.RuntimePanels.Reset();
            UnityEditor.EditorUtility.Reset();
            Unity.DemoTeam.Hair.HairTopologyCache.Reset();
            lock (Debug.log) Debug.log.Clear();
            s_quitRaised = false;
            Application.isPlaying = true;
            var init = InitializeMethods();
            foreach (var stage in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                                          RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                Invoke(init, stage);
            buildScene?.Invoke();
            Invoke(init, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // Leaves Play mode: every object of the scenes is destroyed, and the player quits.
        public static void Stop()
        {
            if (!Application.isPlaying) return;
            foreach (var go in World.SceneObjects().ToList())
                if (go.transform.parent == null) Object.Destroy(go);
            World.DestroyPending();
            Application.quitRequested = true;
            FinishFrame();
            Application.isPlaying = false;
        }

        // A prefab asset: it belongs to no scene, gets no messages and no scene query finds it;
        // objects parented under it become part of it.
        public static GameObject CreatePrefab(string name) => new GameObject(name, (SceneData)null);

        public static void RunFrame()
        {
            Time.BeginFrame();
            LowLevel.PlayerLoop.RunFrame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
        }

        // Runs frames until the project quits; false when it has not after maxFrames.
        public static bool RunUntilQuit(int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) RunFrame();
            return QuitRequested;
        }

        internal static void FinishFrame()
        {
            World.DestroyPending();
            InputSystem.Mouse.current?.EndFrame();
            if (Application.quitRequested && !s_quitRaised)
            {
                s_quitRaised = true;
                Application.RaiseQuitting();
            }
        }

        static List<(RuntimeInitializeLoadType stage, MethodInfo method)> InitializeMethods()
        {
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var a in assemblies.ToList())
                foreach (var r in a.GetReferencedAssemblies())
                    try { assemblies.Add(Assembly.Load(r)); } catch (Exception) { }
            var found = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            string engine = typeof(Object).Assembly.GetName().Name;
            foreach (var a in assemblies)
            {
                if (a != typeof(Object).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == engine)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null) found.Add((attr.loadType, m));
                    }
            }
            return found;
        }

        static void Invoke(List<(RuntimeInitializeLoadType stage, MethodInfo method)> methods, RuntimeInitializeLoadType stage)
        {
            foreach (var (s, m) in methods)
                if (s == stage)
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
