/*
 * Runs registered pose stages once per frame inside Unity's PreLateUpdate by inserting its Run
 * callback into the PlayerLoop before script LateUpdate or constraint updates. Stages register
 * when enabled and unregister when disabled; unregistering only empties a slot, and Run sorts by
 * PoseStageOrder when needed, runs each live stage, then compacts. Statics are reset at
 * SubsystemRegistration and the callback is installed before the first scene load, then removed on
 * quit. Each stage stamps the frame it ran in, so its own LateUpdate runs the stage only when the
 * injected callback did not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

namespace MHBridge
{
    /// <summary>
    /// Runs rig pose stages in PreLateUpdate. Falls back to LateUpdate only if no
    /// supported phase can be inserted; with LateUpdate, hair and constraints react
    /// one frame late.
    /// </summary>
    public static class MHPoseLoop
    {
        /// <summary>
        /// May hold null slots between an Unregister and the next Run.
        /// </summary>
        private static readonly List<MHPoseStageBehaviour> Stages = new List<MHPoseStageBehaviour>();
        /// <summary>
        /// List.Sort is not stable, so stages with equal PoseStageOrder may run in any order
        /// relative to each other.
        /// </summary>
        private static readonly Comparison<MHPoseStageBehaviour> ByOrder = (a, b) => OrderOf(a).CompareTo(OrderOf(b));
        /// <summary>
        /// Because the parameter is a Unity object, == null is also true for destroyed components,
        /// so those are dropped too.
        /// </summary>
        private static readonly Predicate<MHPoseStageBehaviour> IsDead = s => s == null;
        /// <summary>
        /// Set by Register so the next Run sorts before iterating.
        /// </summary>
        private static bool _sortDirty;
        private static bool _hasDead;
        private static bool _injected;

        public static bool Injected => _injected;

        // An emptied slot sorts last.
        private static int OrderOf(MHPoseStageBehaviour stage) => stage == null ? int.MaxValue : stage.PoseStageOrder;

        /// <summary>
        /// Duplicates are ignored, so enabling twice leaves a single entry.
        /// </summary>
        internal static void Register(MHPoseStageBehaviour stage)
        {
            if (stage == null || Stages.Contains(stage))
                return;

            Stages.Add(stage);
            _sortDirty = true;
        }

        internal static void Unregister(MHPoseStageBehaviour stage)
        {
            if (stage == null)
                return;

            // Emptied, not removed, so a loop under way skips no other stage; Run drops the slot.
            int i = Stages.IndexOf(stage);
            // A stage that was never registered is ignored.
            if (i >= 0)
            {
                Stages[i] = null;
                _hasDead = true;
            }
        }

        private static void Run()
        {
            // Sorting also moves emptied slots to the end, since OrderOf places them last.
            if (_sortDirty)
            {
                Stages.Sort(ByOrder);
                _sortDirty = false;
            }

            // Count is read each pass, so a stage registered from inside a running stage is
            // appended and runs later in this same pass, before any re-sort.
            for (int i = 0; i < Stages.Count; i++)
            {
                var s = Stages[i];
                if (s == null)
                {
                    _hasDead = true;
                    continue;
                }
                // Goes through the stamping entry point so that stage's LateUpdate fallback skips
                // this frame.
                s.RunPoseStageFromLoop();
            }

            if (_hasDead)
            {
                // Compacting after the loop keeps indices stable while stages run.
                Stages.RemoveAll(IsDead);
                _hasDead = false;
            }
        }

        // Disposed static data must not survive a domain reload.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            // SubsystemRegistration runs before BeforeSceneLoad, so the cleared _injected flag
            // lets Install add the callback again after a domain reload.
            Stages.Clear();
            _sortDirty = false;
            _hasDead = false;
            _injected = false;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            // Prevents a second copy of Run being inserted.
            if (_injected)
                return;

            // The loop is a struct tree; edits affect only this copy until SetPlayerLoop applies
            // it.
            var root = PlayerLoop.GetCurrentPlayerLoop();
            // On failure _injected stays false, no stage is ever stamped, and every stage runs
            // from its own LateUpdate.
            if (!TryInsert(ref root))
            {
                Debug.LogWarning("[MHBridge] Could not add the pose phase to the PlayerLoop because " +
                    "PreLateUpdate has no supported insertion point. " +
                    "MHBridge is using LateUpdate, so hair and constraints are one frame behind the head.");
                return;
            }

            PlayerLoop.SetPlayerLoop(root);
            _injected = true;
            // Only registered once insertion succeeded, so Uninstall has something to remove.
            Application.quitting += Uninstall;
        }

        private static void Uninstall()
        {
            // Unsubscribed first so the handler cannot stay attached after this call.
            Application.quitting -= Uninstall;
            if (!_injected)
                return;

            _injected = false;
            var root = PlayerLoop.GetCurrentPlayerLoop();
            // The loop is only replaced when an entry was actually removed.
            if (TryRemove(ref root))
                PlayerLoop.SetPlayerLoop(root);
            Stages.Clear();
        }

        /// <summary>
        /// Only the first PreLateUpdate entry is considered; if it has no anchor, insertion fails
        /// rather than searching further.
        /// </summary>
        private static bool TryInsert(ref PlayerLoopSystem root)
        {
            if (root.subSystemList == null)
                return false;

            for (int i = 0; i < root.subSystemList.Length; i++)
            {
                if (root.subSystemList[i].type != typeof(PreLateUpdate))
                    continue;

                var phase = root.subSystemList[i];
                int anchor = AnchorIndex(phase.subSystemList);
                if (anchor < 0)
                    return false;

                var subs = new List<PlayerLoopSystem>(phase.subSystemList);
                // Inserting at the anchor index places Run immediately before that system.
                subs.Insert(anchor, new PlayerLoopSystem
                {
                    type = typeof(MHPoseLoop),
                    updateDelegate = Run,
                });
                phase.subSystemList = subs.ToArray();
                // The modified struct copy must be written back into the array, or the change
                // would be lost.
                root.subSystemList[i] = phase;
                return true;
            }
            return false;
        }

        private static bool TryRemove(ref PlayerLoopSystem root)
        {
            if (root.subSystemList == null)
                return false;

            for (int i = 0; i < root.subSystemList.Length; i++)
            {
                if (root.subSystemList[i].type != typeof(PreLateUpdate))
                    continue;

                var phase = root.subSystemList[i];
                if (phase.subSystemList == null)
                    return false;

                var subs = new List<PlayerLoopSystem>(phase.subSystemList);
                // Removes every entry of this type, so a duplicate insertion would also be
                // cleared.
                if (subs.RemoveAll(s => s.type == typeof(MHPoseLoop)) == 0)
                    return false;

                phase.subSystemList = subs.ToArray();
                root.subSystemList[i] = phase;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry named either way, whichever comes first; entries with a null
        /// type are skipped.
        /// </summary>
        private static int AnchorIndex(PlayerLoopSystem[] list)
        {
            if (list == null)
                return -1;
            for (int i = 0; i < list.Length; i++)
            {
                var name = list[i].type != null ? list[i].type.Name : null;
                if (name == "ConstraintManagerUpdate" || name == "ScriptRunBehaviourLateUpdate")
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// One phase of the mesh pose pipeline. Without the injected PlayerLoop phase
    /// the base falls back to LateUpdate.
    /// </summary>
    public abstract class MHPoseStageBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Time.frameCount is never negative, so the first LateUpdate always runs the stage.
        /// </summary>
        private int _lastPoseFrame = -1;

        /// <summary>
        /// Stages run in ascending order of this value, so lower values run earlier.
        /// </summary>
        public abstract int PoseStageOrder { get; }

        protected abstract void RunPoseStage();

        internal void RunPoseStageFromLoop()
        {
            // The stamp is set before the stage runs, so even if RunPoseStage throws, LateUpdate
            // will not repeat it this frame.
            _lastPoseFrame = Time.frameCount;
            RunPoseStage();
        }

        protected void LateUpdate()
        {
            // The loop runs during PreLateUpdate, before siblings' LateUpdate.
            // Running again here would only repeat work already done, so skip
            // when the injected loop has already run this frame.
            if (_lastPoseFrame == Time.frameCount)
                return;
            // In this fallback, stages run in Unity's LateUpdate order, not by PoseStageOrder.
            RunPoseStage();
        }

        /// <summary>
        /// Overrides must call the base method, or the stage is never registered with, or removed
        /// from, the loop.
        /// </summary>
        protected virtual void OnEnable() => MHPoseLoop.Register(this);
        protected virtual void OnDisable() => MHPoseLoop.Unregister(this);
    }
}
