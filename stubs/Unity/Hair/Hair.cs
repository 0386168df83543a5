// Stand-in for Unity's DemoTeam Hair package (Unity.DemoTeam.Hair), which no registry serves. Data
// only: a HairInstance holds its settings and its solver data per strand group, and simulates and
// draws nothing. HairTopologyCache keeps one mesh per distinct topology and releases a mesh that
// nobody asked for during the last 10 frames. Written from the project's callers.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.DemoTeam.Hair
{
    /// <summary>
    /// Releasing happens only inside GetSharedMesh, before the lookup: a mesh last asked for at
    /// frame 5 survives a call at frame 15 but is destroyed at frame 16, as 16 minus 5 exceeds 10;
    /// the whole HairTopologyDesc is the key, so descriptions differing in any field get separate
    /// empty meshes.
    /// </summary>
    public static class HairSim
    {
        public enum SolverLODSelection { AUTOMATIC, MANUAL }
        public enum RenderLODSelection { AUTOMATIC, MANUAL }
        public enum MemoryLayout { Sequential, Interleaved }

        public struct SettingsPhysics
        {
            public SolverLODSelection kLODSelection;
            public float kLODSelectionValue;
        }

        public struct SettingsRendering
        {
            public enum Renderer { NONE, LINES, MESH, SPLINE }
            public Renderer renderer;
            public RenderLODSelection kLODSelection;
            public float kLODSelectionValue;
        }

        public struct SolverConstants
        {
            public uint _StrandCount;
            public uint _StagingStrandVertexCount;
        }

        public struct SolverData
        {
            public SolverConstants constants;
            public MemoryLayout memoryLayout;
        }
    }

    public class HairInstance : MonoBehaviour
    {
        public struct GroupSettings
        {
            public HairSim.SettingsPhysics settingsPhysics;
            public HairSim.SettingsRendering settingsRendering;
        }

        public struct SettingsExecutive
        {
            public bool updateSimulation;
        }

        public GroupSettings strandGroupDefaults;
        public SettingsExecutive settingsExecutive = new SettingsExecutive { updateSimulation = true };
        public HairSim.SolverData[] solverData = new HairSim.SolverData[0];   // one per strand group
    }

    public enum HairTopologyType { Line, Mesh, Spline }

    public struct HairTopologyDesc
    {
        public HairTopologyType type;
        public int strandCount;
        public int strandParticleCount;
        public HairSim.MemoryLayout memoryLayout;
    }

    public static class HairTopologyCache
    {
        const int ReleaseAfterFrames = 10;

        sealed class Entry
        {
            public Mesh mesh;
            public int lastAsked;
        }

        static readonly Dictionary<HairTopologyDesc, Entry> s_meshes = new Dictionary<HairTopologyDesc, Entry>();

        public static Mesh GetSharedMesh(ref HairTopologyDesc desc)
        {
            ReleaseUnused();
            if (!s_meshes.TryGetValue(desc, out var e))
                s_meshes[desc] = e = new Entry { mesh = new Mesh { name = "HairTopology." + desc.type } };
            e.lastAsked = Time.frameCount;
            return e.mesh;
        }

        static void ReleaseUnused()
        {
            foreach (var kv in new List<KeyValuePair<HairTopologyDesc, Entry>>(s_meshes))
                if (Time.frameCount - kv.Value.lastAsked > ReleaseAfterFrames)
                {
                    Object.Destroy(kv.Value.mesh);
                    s_meshes.Remove(kv.Key);
                }
        }

        internal static void Reset() => s_meshes.Clear();
    }
}
