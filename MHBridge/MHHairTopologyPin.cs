/*
 * Each pose stage, this keeps a list of topology descriptors for the listed groom objects and
 * passes each one to HairTopologyCache.GetSharedMesh, so those meshes are still requested while
 * the strands are hidden. Capture tracks which GameObject each array slot was captured from. It
 * unpins and captures again when a slot's reference changes, and starts over when the array length
 * changes. The renderer used to pick a topology comes from the originals cached by a parent
 * MHHairLodHelper. Disabling clears all state, so the next enable captures everything afresh.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Unity.DemoTeam.Hair;
using static Unity.DemoTeam.Hair.HairSim;

namespace MHBridge
{
    // Keeps hidden strand topology alive in the shared topology cache so the LOD change can restore it without a rebuild.
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(310)]
    public sealed partial class MHHairTopologyPin : MHPoseStageBehaviour
    {
        [Tooltip("Groom instances whose strand topology remains in memory while muted.")]
        public GameObject[] grooms = Array.Empty<GameObject>();
        [Tooltip("Logs each pinned topology descriptor once.")]
        public bool logOnce;

        /// <summary>
        /// Pairs each descriptor with its groom object so Unpin can drop all entries for one
        /// object.
        /// </summary>
        private struct Pinned
        {
            public GameObject owner;
            public HairTopologyDesc desc;
        }

        private readonly List<Pinned> _pinned = new List<Pinned>();
        /// <summary>
        /// Parallel to grooms by index; a non-null slot means that groom was captured successfully.
        /// </summary>
        private GameObject[] _capturedFrom;
        private MHHairLodHelper _lodHelper;
        /// <summary>
        /// Ensures the parent search runs once per enable, even when it finds nothing.
        /// </summary>
        private bool _lodHelperSearched;
        private bool _logged;

        public override int PoseStageOrder => 310;

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clearing pins and slots makes the next enable capture every groom again.
            _pinned.Clear();
            _capturedFrom = null;
            _lodHelper = null;
            _lodHelperSearched = false;
            _logged = false;
        }

        protected override void RunPoseStage()
        {
            Capture();
            // Requests the shared mesh for every pinned descriptor on each stage.
            for (int i = 0; i < _pinned.Count; i++)
            {
                var p = _pinned[i];
                HairTopologyCache.GetSharedMesh(ref p.desc);
            }
            // Logs at most once per enable, and only once something is pinned.
            if (logOnce && !_logged && _pinned.Count > 0)
            {
                _logged = true;
                var sb = new StringBuilder("[MHHairTopologyPin] pinned:");
                for (int i = 0; i < _pinned.Count; i++)
                {
                    var d = _pinned[i].desc;
                    sb.Append($"\n  {d.type} strands={d.strandCount} particles={d.strandParticleCount} layout={d.memoryLayout}");
                }
                Debug.Log(sb.ToString(), this);
            }
        }

        // Called each pose stage because the Hair Tool can replace groom instances on re-import.
        private void Capture()
        {
            int n = grooms != null ? grooms.Length : 0;
            // A length change discards all pins and slots, so every groom is captured again.
            if (_capturedFrom == null || _capturedFrom.Length != n) { _pinned.Clear(); _capturedFrom = new GameObject[n]; }
            for (int gi = 0; gi < n; gi++)
            {
                var g = grooms[gi];
                var last = _capturedFrom[gi];
                // The object cast tests the raw reference, so a slot whose groom was destroyed or
                // replaced is still found and unpinned; g == null uses Unity's check, under which
                // destroyed objects count as null.
                if ((object)last != null && (g == null || !ReferenceEquals(last, g))) { Unpin(last); _capturedFrom[gi] = null; last = null; }
                // A failed CaptureFrom leaves the slot null, so it is retried on the next stage.
                if (g == null || (object)last != null) continue;
                if (CaptureFrom(g)) _capturedFrom[gi] = g;
            }
        }

        private HairSim.SettingsRendering.Renderer OriginalRendererOf(GameObject groom)
        {
            // The true argument includes inactive parents in the search.
            if (!_lodHelperSearched) { _lodHelper = GetComponentInParent<MHHairLodHelper>(true); _lodHelperSearched = true; }
            // Without a helper or a matching cached entry the result is NONE, which TopologyOf
            // maps to Line.
            if (_lodHelper == null || _lodHelper.grooms == null) return SettingsRendering.Renderer.NONE;
            foreach (var candidate in _lodHelper.grooms)
            {
                // Only cached entries hold a meaningful originalRenderer.
                if (candidate != null && candidate.cached && candidate.groomInstance == groom)
                    return (SettingsRendering.Renderer)candidate.originalRenderer;
            }
            return SettingsRendering.Renderer.NONE;
        }

        private void Pin(GameObject owner, in HairTopologyDesc desc)
        {
            // Avoids pinning the same descriptor twice for the same owner.
            if (!Contains(owner, in desc)) _pinned.Add(new Pinned { owner = owner, desc = desc });
        }

        private void Unpin(GameObject owner)
        {
            // Iterates backwards so RemoveAt does not skip the entry after each removal.
            for (int i = _pinned.Count - 1; i >= 0; i--)
                if (ReferenceEquals(_pinned[i].owner, owner)) _pinned.RemoveAt(i);
        }

        private static HairTopologyType TopologyOf(SettingsRendering.Renderer renderer)
        {
            switch (renderer)
            {
                case SettingsRendering.Renderer.MESH: return HairTopologyType.Mesh;
                case SettingsRendering.Renderer.SPLINE: return HairTopologyType.Spline;
                // NONE and any other renderer map to the line topology.
                default: return HairTopologyType.Line;
            }
        }

        private bool Contains(GameObject owner, in HairTopologyDesc desc)
        {
            for (int i = 0; i < _pinned.Count; i++)
            {
                var p = _pinned[i];
                // Entries match on owner identity and these four descriptor fields only.
                if (ReferenceEquals(p.owner, owner) && p.desc.type == desc.type &&
                    p.desc.strandCount == desc.strandCount &&
                    p.desc.strandParticleCount == desc.strandParticleCount &&
                    p.desc.memoryLayout == desc.memoryLayout) return true;
            }
            return false;
        }
    }
}
