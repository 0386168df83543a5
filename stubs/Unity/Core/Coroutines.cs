// Stand-in for the Unity engine (renders nothing): coroutines, written from the project's callers.
// A coroutine runs at once to its first yield; `yield return null` resumes it the next frame after
// Update; a nested IEnumerator runs in place, a Coroutine or an AsyncOperation is waited for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal object waitingOn;
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static void Reset() => s_running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner == null || owner.gameObject.scene == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" +
                               (owner != null ? owner.name : "") + "' is inactive!", owner);
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            s_running.Remove(co);
        }

        // Coroutines of destroyed or deactivated objects stop for good.
        internal static void StopDead()
        {
            foreach (var co in new List<Coroutine>(s_running))
                if (co.owner.destroyed || co.owner.gameObject.scene == null || !co.owner.gameObject.activeInHierarchy)
                    Stop(co);
        }

        // Once a frame, after Update: resumes what waited for this frame or for a finished coroutine.
        internal static void RunPending()
        {
            foreach (var co in new List<Coroutine>(s_running))
            {
                if (co.done) continue;
                if (co.waitingOn is Coroutine other ? other.done : Time.frameCount >= co.resumeFrame)
                {
                    co.waitingOn = null;
                    Step(co);
                }
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e, co.owner); Stop(co); return; }
                if (co.done) return;   // stopped from inside
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Stop(co); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other when other.done: continue;
                    case Coroutine other: co.waitingOn = other; return;
                    default: co.resumeFrame = Time.frameCount + 1; return;
                }
            }
        }
    }
}
