using UnityEngine;
using Unity.DemoTeam.Hair;
using static Unity.DemoTeam.Hair.HairSim;

namespace MHBridge
{
    public sealed partial class MHHairTopologyPin
    {
        // Pins one topology descriptor per strand group of the groom's HairInstance, typed from the groom's original
        // renderer (the current one when the LOD helper has not cached it). False when there is nothing to pin yet, so
        // Capture tries again on the next stage.
        private bool CaptureFrom(GameObject groom)
        {
            var hi = groom.GetComponent<HairInstance>();
            // Returns false while solver data is missing or empty, so nothing is pinned until the
            // groom's solvers exist.
            if (hi == null || hi.solverData == null || hi.solverData.Length == 0) return false;
            var renderer = OriginalRendererOf(groom);
            if (renderer == SettingsRendering.Renderer.NONE) renderer = hi.strandGroupDefaults.settingsRendering.renderer;
            var type = TopologyOf(renderer);
            // All groups share one topology type; only counts and memory layout differ per solver
            // entry.
            foreach (var solver in hi.solverData)
            {
                var desc = new HairTopologyDesc
                {
                    type = type,
                    strandCount = (int)solver.constants._StrandCount,
                    strandParticleCount = (int)solver.constants._StagingStrandVertexCount,
                    memoryLayout = solver.memoryLayout,
                };
                Pin(groom, in desc);
            }
            return true;
        }
    }
}
