// The host's part: a character prefab, built in code as the MHBridge import would leave it, from the
// stand-in DNA that stubs/MHBridgeRig ships (scenes and prefabs are not written as files).
using System;
using System.IO;
using MHBridge;
using Unity.DemoTeam.Hair;
using UnityEngine;
using UnityEngine.StandIn;

namespace MHBridge.Example
{
    public static class Characters
    {
        public static string DnaPath => Path.Combine(AppContext.BaseDirectory, "face.dna");

        // The blend-shape targets of the DNA's head LOD0 mesh, as the import names the mesh's blend shapes.
        static readonly string[] HeadShapes = { "head_jawOpen", "head_mouthCornerPull_L", "head_mouthCornerPull_R", "head_eyeBlink_L" };

        public static int PupilAperture => Shader.PropertyToID("_PupilAperture");

        /// <summary>
        /// Reads the DNA once and uses the same bytes for the skeleton and for MHFace. Because the
        /// bones array stays in DNA order, the joint indices used later (IndexOf, Configure) line
        /// up with the DNA's joints. File.ReadAllBytes throws when face.dna is missing.
        /// </summary>
        public static GameObject Build(string name)
        {
            byte[] dna = File.ReadAllBytes(DnaPath);
            var root = Player.CreatePrefab(name);
            root.AddComponent<Animator>();
            var bones = Skeleton(root.transform, dna);
            // Finds the joint named "head"; the Focus collider is parented under it, so it moves
            // with the head joint.
            Transform head = Array.Find(bones, b => b.name == "head");
            var focus = Child(head, "Focus").AddComponent<SphereCollider>();
            focus.transform.localPosition = new Vector3(0f, 0.06f, 0f);
            focus.radius = 0.09f;

            var body = Child(root.transform, "body_LodGroup");
            Renderer<SkinnedMeshRenderer>(body, "body_LOD0", "Body_Bare");
            var headGroup = Child(root.transform, "head_LodGroup");
            var lod0 = Renderer<SkinnedMeshRenderer>(headGroup, "head_LOD0", "Head_Bare");
            // Only the LOD0 head mesh gets blend-shape targets. Each frame is added at weight 100
            // with null deltas, so it only names a target. The LOD1 mesh stays empty.
            lod0.sharedMesh = new Mesh { name = "head_lod0_mesh" };
            foreach (var shape in HeadShapes) lod0.sharedMesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            var lod1 = Renderer<SkinnedMeshRenderer>(headGroup, "head_LOD1", "Head_Bare");
            lod1.sharedMesh = new Mesh { name = "head_lod1_mesh" };
            var eyeL = Renderer<MeshRenderer>(headGroup, "eyeLeft_LOD0", "Eye");
            var eyeR = Renderer<MeshRenderer>(headGroup, "eyeRight_LOD0", "Eye");
            // The aperture is written on the left eye's material, and the right eye then shares
            // that same Material object. As a result both eyes read 0.5, and a later change
            // through either renderer's sharedMaterial reaches both.
            eyeL.sharedMaterial.SetFloat(PupilAperture, 0.5f);
            eyeR.sharedMaterial = eyeL.sharedMaterial;

            var cards = Child(root.transform, "MHCards");
            Renderer<MeshRenderer>(cards, "cards_LOD0", "HairCards");
            var strands = Child(root.transform, "MHHair");
            var hair = strands.AddComponent<HairInstance>();
            hair.strandGroupDefaults.settingsRendering.renderer = HairSim.SettingsRendering.Renderer.MESH;
            hair.strandGroupDefaults.settingsRendering.kLODSelectionValue = 1f;
            hair.strandGroupDefaults.settingsPhysics.kLODSelectionValue = 1f;
            // One solver-data entry holds the groom's constants: 4096 strands and 32 staging
            // vertices per strand.
            hair.solverData = new[] { new HairSim.SolverData { constants = { _StrandCount = 4096, _StagingStrandVertexCount = 32 } } };
            // The outfit group is named after the character, for example "Ada_Outfits" for
            // Build("Ada").
            var outfits = Child(root.transform, name + "_Outfits");
            Renderer<SkinnedMeshRenderer>(outfits, "outfit_LOD0", "Outfit");

            var face = root.AddComponent<MHFace>();
            // Configure gets the DNA, the bones in DNA order and the LOD0 head renderer paired
            // with index 0. Only LOD0 carries the blend shapes built above.
            face.Configure(DnaBinaryAsset.Create(dna), bones, 0.01f, new[] { lod0 }, new[] { 0 });
            // Both head LODs are listed for visibility, but the head renderer is LOD0 alone.
            face.SetVisibilityRenderers(new[] { lod0, lod1 });
            face.SetEyeRenderers(new Renderer[] { eyeL }, new Renderer[] { eyeR });
            face.SetHeadRenderer(lod0);
            // IndexOf gives -1 for a name the skeleton lacks, and that -1 is passed on as it
            // stands.
            face.SetDriveFilter(new[] { IndexOf(bones, "spine_05") }, new[] { IndexOf(bones, "neck_01"), IndexOf(bones, "head") });
            face.applyWrinkleMaps = true;
            root.AddComponent<MHFaceClipDriver>();
            var lods = root.AddComponent<MHHairLodHelper>();
            lods.face = face;
            // Pairs the strand groom object with the hair-cards object, so the LOD helper can
            // switch between them.
            lods.grooms = new[] { new MHHairLodHelper.Groom { groomInstance = strands, cardsInstance = cards, groomToCardsLod = 1 } };
            root.AddComponent<MHHairTopologyPin>().grooms = new[] { strands };
            return root;
        }

        // The joints in DNA order, placed at the DNA's neutral pose.
        static Transform[] Skeleton(Transform root, byte[] dna)
        {
            // The rig is disposed when Skeleton returns. The neutral buffer is sized to every
            // joint's output floats.
            using var rig = MHRig.LoadFromMemory(dna);
            var neutral = new float[rig.JointOutputFloatCount];
            rig.GetNeutralJointValues(neutral);
            var bones = new Transform[rig.JointCount];
            // Relies on the DNA listing each parent before its children, because bones[parent]
            // must already be filled. A negative parent hangs the joint off the root. Joint i
            // reads 9 floats starting at i*9, so joint 3 reads neutral[27..35].
            for (int i = 0; i < bones.Length; i++)
            {
                int parent = rig.JointParentIndex(i);
                bones[i] = Child(parent >= 0 ? bones[parent] : root, rig.JointName(i)).transform;
                MHConvert.ApplyJointLocal(bones[i], neutral, i * 9, rig.TranslationScale);
            }
            return bones;
        }

        static int IndexOf(Transform[] bones, string name) => Array.FindIndex(bones, b => b.name == name);

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's identity local transform,
        /// so it sits at the parent's origin.
        /// </summary>
        public static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The shader name gets a "MetaHuman/" prefix, so "Eye" becomes "MetaHuman/Eye". Each call
        /// makes a new Material; renderers share one only when assigned afterwards, as the eyes
        /// are.
        /// </summary>
        static T Renderer<T>(GameObject parent, string name, string material) where T : Renderer
        {
            var r = Child(parent.transform, name).AddComponent<T>();
            r.sharedMaterial = new Material(Shader.Find("MetaHuman/" + material)) { name = material };
            return r;
        }
    }
}
