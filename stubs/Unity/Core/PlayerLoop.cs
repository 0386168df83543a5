// Stand-in for the Unity engine (renders nothing): the PlayerLoop, written from the project's
// callers. A frame runs the current loop's systems in order; PreLateUpdate holds
// ScriptRunBehaviourLateUpdate, so a system inserted before it runs before every LateUpdate.
using System;

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
    public struct EarlyUpdate { }
    public struct FixedUpdate { }
    public struct PreUpdate { }
    public struct Update
    {
        public struct ScriptRunBehaviourUpdate { }
        public struct ScriptRunCoroutines { }
    }
    public struct PreLateUpdate
    {
        public struct ScriptRunBehaviourLateUpdate { }
    }
    public struct PostLateUpdate
    {
        public struct UpdatePanels { }
        public struct FinishFrame { }
    }
}

namespace UnityEngine.LowLevel
{
    using UnityEngine.PlayerLoop;

    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
    }

    public static class PlayerLoop
    {
        static PlayerLoopSystem s_current = GetDefaultPlayerLoop();

        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(s_current);
        public static void SetPlayerLoop(PlayerLoopSystem loop) => s_current = Copy(loop);

        /// <summary>
        /// This default loop has only these few subsystems under its seven phases, far fewer than
        /// Unity's default loop, and each delegate drives the stub world directly.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem
        {
            subSystemList = new[]
            {
                Phase(typeof(Initialization)),
                Phase(typeof(EarlyUpdate)),
                Phase(typeof(FixedUpdate)),
                Phase(typeof(PreUpdate)),
                Phase(typeof(Update),
                    System(typeof(Update.ScriptRunBehaviourUpdate), () => { World.StartPending(); World.Call("Update"); }),
                    System(typeof(Update.ScriptRunCoroutines), Coroutines.RunPending)),
                Phase(typeof(PreLateUpdate),
                    System(typeof(PreLateUpdate.ScriptRunBehaviourLateUpdate), () => { World.StartPending(); World.Call("LateUpdate"); })),
                Phase(typeof(PostLateUpdate),
                    System(typeof(PostLateUpdate.UpdatePanels), UIElements.RuntimePanels.Update),
                    System(typeof(PostLateUpdate.FinishFrame), StandIn.Player.FinishFrame)),
            }
        };

        static PlayerLoopSystem Phase(Type type, params PlayerLoopSystem[] subs)
            => new PlayerLoopSystem { type = type, subSystemList = subs };

        static PlayerLoopSystem System(Type type, PlayerLoopSystem.UpdateFunction run)
            => new PlayerLoopSystem { type = type, updateDelegate = run };

        static PlayerLoopSystem Copy(PlayerLoopSystem s)
        {
            if (s.subSystemList != null)
            {
                var subs = new PlayerLoopSystem[s.subSystemList.Length];
                for (int i = 0; i < subs.Length; i++) subs[i] = Copy(s.subSystemList[i]);
                s.subSystemList = subs;
            }
            return s;
        }

        internal static void Reset() => s_current = GetDefaultPlayerLoop();

        internal static void RunFrame() => Run(s_current);

        static void Run(PlayerLoopSystem s)
        {
            try { s.updateDelegate?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            if (s.subSystemList != null)
                foreach (var sub in s.subSystemList) Run(sub);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using System.Collections.Generic;

    public struct Scene
    {
        internal SceneData data;
        public string path => data?.path ?? "";
        public string name => data?.name ?? "";
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : new List<GameObject>(data.roots).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { data = World.activeScene };
    }
}
