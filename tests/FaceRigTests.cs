/*
 * Tests MHFace on the example character: RigOnly turns off the clip driver so that each test sets
 * raw or GUI controls by hand and one Player.RunFrame evaluates the rig into bones, blend shapes
 * and material property blocks. The pose-loop tests add Probe stages at chosen orders and log when
 * they run against the clip driver, the face and the card helper. These tests check that all
 * stages run once a frame inside PreLateUpdate before any LateUpdate, and that a fallback runs
 * them once a frame when that phase's anchor system is missing. The last tests load, write back
 * and reload DNA, read load errors, and check the DNA-to-Unity conversion against rotations worked
 * out by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MHBridge.Example;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.StandIn;
using Xunit;
using static MHBridge.Tests.Worlds;

namespace MHBridge.Tests
{
    // The face rig on the example's character, its clip driver, the pose loop and the DNA behind them.
    public class FaceRigTests
    {
        static MHFace RigOnly()
        {
            var face = Character();
            face.GetComponent<MHFaceClipDriver>().enabled = false;   // it owns the raw controls otherwise
            return face;
        }

        /// <summary>
        /// Looks the raw control up by name on each call; the name must exist on the rig.
        /// </summary>
        static void Raw(MHFace face, string name, float value) => face.SetRawControl(face.IndexOfRawControl(name), value);

        /// <summary>
        /// The rig writes per-renderer values such as pupil aperture and wrinkle masks into
        /// property blocks, so they are read back from the block and not from the material.
        /// </summary>
        static Vector4 Block(Renderer r, string property)
        {
            var mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            return mpb.GetVector(property);
        }

        [Fact]
        public void ARawControlMovesTheJawFromItsNeutralPose()
        {
            var face = RigOnly();
            var jaw = Bone(face, "FACIAL_C_Jaw");
            Player.RunFrame();
            // The jaw's neutral pose with all controls at zero.
            Near(new Vector3(0f, -0.02f, 0.03f), jaw.localPosition);
            Near(Quaternion.identity, jaw.localRotation);

            // Raw jawOpen drives both translation and rotation of the jaw.
            Raw(face, "CTRL_expressions.jawOpen", 1f);
            Player.RunFrame();
            Near(new Vector3(0f, -0.035f, 0.03f), jaw.localPosition);   // ty -1.5 cm
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);
        }

        [Fact]
        public void GuiControlsOverrideMappedRawControlsOnlyWhileEnabled()
        {
            var face = RigOnly();
            var jaw = Bone(face, "FACIAL_C_Jaw");
            // 0.2 of jawOpen is a 0.2 × 25 = 5 degree turn.
            Raw(face, "CTRL_expressions.jawOpen", 0.2f);
            Raw(face, "CTRL_expressions.tongueOut", 1f);   // no GUI row targets it: keeps its raw value
            // Ignored for now, because GUI control is off by default.
            face.SetGui(Gui(face, "CTRL_C_jaw.ty"), 1f);
            Player.RunFrame();
            Near(MHConvert.EulerToUnity(5f, 0f, 0f), jaw.localRotation);

            face.enableGuiControls = true;
            Player.RunFrame();
            // Once enabled, the GUI jaw row at 1 replaces the raw 0.2 and gives 25 degrees.
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);
            // The raw value set earlier for a control no GUI row maps still reaches the joints
            // while GUI control is on.
            Near(new Vector3(1f, 1f, 1.1f), Bone(face, "FACIAL_C_Nose").localScale);

            // SetControl takes GUI names and raw names alike, and returns false only for a name it
            // does not know.
            Assert.True(face.SetControl("CTRL_C_jaw.ty", 0.4f));
            Assert.True(face.SetControl("CTRL_expressions.jawOpen", 0.9f));
            Assert.False(face.SetControl("CTRL_nothing", 1f));
            Player.RunFrame();
            // 0.4 × 25 = 10 degrees: while GUI control is on, the GUI row wins over the raw 0.9
            // set after it.
            Near(MHConvert.EulerToUnity(10f, 0f, 0f), jaw.localRotation);
        }

        [Fact]
        public void BlendShapesFollowLod0AndEveryHiddenLodDrivesNothing()
        {
            var face = RigOnly();
            var lod0 = Bone(face, "head_LOD0");
            var head = lod0.GetComponent<SkinnedMeshRenderer>();
            int jawShape = head.sharedMesh.GetBlendShapeIndex("head_jawOpen");
            // With LOD 0 hidden, the face drives LOD 1 and leaves LOD 0's weights where they were.
            lod0.gameObject.SetActive(false);
            Raw(face, "CTRL_expressions.jawOpen", 1f);
            Player.RunFrame();
            Assert.Equal(1, face.ActiveLod);
            Assert.Equal(0f, head.GetBlendShapeWeight(jawShape));

            lod0.gameObject.SetActive(true);
            Player.RunFrame();
            Assert.Equal(0, face.ActiveLod);
            // A raw value of 1 shows as a blend shape weight of 100.
            Assert.Equal(100f, head.GetBlendShapeWeight(jawShape));

            lod0.gameObject.SetActive(false);
            Bone(face, "head_LOD1").gameObject.SetActive(false);
            var jaw = Bone(face, "FACIAL_C_Jaw");
            var held = jaw.localRotation;
            Raw(face, "CTRL_expressions.jawOpen", 0f);
            Player.RunFrame();
            // With no LOD shown, ActiveLod is -1 and the joints keep their last pose even though
            // jawOpen went back to 0.
            Assert.Equal(-1, face.ActiveLod);
            Assert.Equal(held, jaw.localRotation);
        }

        [Fact]
        public void ReservedAndHeadNeckJointsKeepTheirTransforms()
        {
            var face = RigOnly();
            var jaw = Bone(face, "FACIAL_C_Jaw");
            var neck = Bone(face, "neck_01");
            var posed = Quaternion.Euler(0f, 0f, 30f);
            // A reserved joint is left for other code to pose; the rig writes nothing to it.
            Assert.True(face.ReserveJoint("FACIAL_C_Jaw"));
            jaw.localRotation = posed;
            neck.localRotation = posed;
            Raw(face, "CTRL_expressions.jawOpen", 1f);
            Raw(face, "CTRL_expressions.neckStretchL", 1f);
            Player.RunFrame();
            Assert.Equal(posed, jaw.localRotation);
            // The neck is left alone as well, because driveHeadNeck is off by default.
            Assert.Equal(posed, neck.localRotation);

            face.driveHeadNeck = true;
            Assert.True(face.ReleaseJoint("FACIAL_C_Jaw"));
            Player.RunFrame();
            // With head and neck driving on, neckStretchL at 1 turns the neck 8 degrees about z.
            Near(MHConvert.EulerToUnity(0f, 0f, 8f), neck.localRotation);
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);
        }

        [Fact]
        public void PupilApertureAndWrinkleWeightsFollowTheRig()
        {
            var face = RigOnly();
            Raw(face, "CTRL_expressions.eyePupilWideL", 0.5f);
            Raw(face, "CTRL_expressions.eyePupilNarrowR", 0.5f);
            Raw(face, "CTRL_expressions.eyeBlinkL", 1f);
            Raw(face, "CTRL_expressions.jawOpen", 0.5f);
            Raw(face, "CTRL_expressions.mouthCornerPullR", 0.25f);
            Player.RunFrame();
            // aperture = neutral + (1 - neutral) * wide - neutral * narrow, neutral 0.5 from the eye material
            Assert.Equal(0.75f, Block(Bone(face, "eyeLeft_LOD0").GetComponent<Renderer>(), "_PupilAperture").x, 4);
            // Right: 0.5 − 0.5 × 0.5 = 0.25 from the narrow control.
            Assert.Equal(0.25f, Block(Bone(face, "eyeRight_LOD0").GetComponent<Renderer>(), "_PupilAperture").x, 4);

            var head = Bone(face, "head_LOD0").GetComponent<Renderer>();
            // eyeBlinkL at 1 fills the first channel of the first mask.
            Assert.Equal(new Vector4(1f, 0f, 0f, 0f), Block(head, "_WMask0"));     // blink_L, blink_R, browsRaiseInner_L/R
            // jawOpen 0.5 × 0.8 = 0.4.
            Assert.Equal(new Vector4(0.4f, 0f, 0f, 0f), Block(head, "_WMask2"));   // jawOpen at 0.8
            // mouthCornerPullR's 0.25 reaches the fourth channel of mask 8.
            Assert.Equal(new Vector4(0f, 0f, 0f, 0.25f), Block(head, "_WMask8"));  // smile_R
        }

        [Fact]
        public void ClipFieldsReachTheRigClampedAndHeadRotationComesAndGoes()
        {
            var face = Character();
            var driver = face.GetComponent<MHFaceClipDriver>();
            var jaw = Bone(face, "FACIAL_C_Jaw");
            var head = Bone(face, "head");
            var rest = head.localRotation;
            // Clip fields outside 0..1 are clamped, so 1.7 acts as 1 and gives 25 degrees.
            driver.CTRL_expressions_jawOpen = 1.7f;
            driver.HeadYaw = 30f;
            Player.RunFrame();
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);
            // The yaw is applied on top of the head's rest rotation about its local forward axis,
            // and the head is reserved while the driver poses it.
            Near(rest * Quaternion.AngleAxis(30f, Vector3.forward), head.localRotation);
            Assert.True(face.IsJointReserved("head"));

            driver.CTRL_expressions_jawOpen = -1f;
            driver.applyHeadRotation = false;
            Player.RunFrame();
            // -1 clamps to 0, which puts the jaw back at rest.
            Near(Quaternion.identity, jaw.localRotation);
            // Turning head rotation off restores the rest rotation and releases the reservation.
            Assert.Equal(rest, head.localRotation);
            Assert.False(face.IsJointReserved("head"));
        }

        // ---- Pose loop -------------------------------------------------------------------------------

        sealed class Probe : MHPoseStageBehaviour
        {
            public int order;
            public string label;
            /// <summary>
            /// Shared by every probe and by LateProbe, so one list shows the order of a whole
            /// frame.
            /// </summary>
            public static readonly List<string> Log = new List<string>();
            public static Func<string> Observe = () => "";
            public override int PoseStageOrder => order;
            protected override void RunPoseStage() => Log.Add(label + Observe());
        }

        /// <summary>
        /// Runs before the other LateUpdates, so its entry marks the point where LateUpdate begins.
        /// </summary>
        [DefaultExecutionOrder(-1000)]
        sealed class LateProbe : MonoBehaviour
        {
            void LateUpdate() => Probe.Log.Add("LateUpdate" + Probe.Observe());
        }

        /// <summary>
        /// Read by HideAnchor at subsystem registration; a test sets it only for the start it wants
        /// to change.
        /// </summary>
        static bool s_hideAnchor;

        // A PreLateUpdate without the system MHPoseLoop inserts before, as some Unity versions have.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void HideAnchor()
        {
            if (!s_hideAnchor) return;
            var loop = PlayerLoop.GetCurrentPlayerLoop();
            // phase is a copy of the struct, but its subSystemList is the same array as in loop,
            // so the write below changes loop itself.
            foreach (var phase in loop.subSystemList)
                if (phase.type == typeof(UnityEngine.PlayerLoop.PreLateUpdate))
                    phase.subSystemList[0].type = typeof(LateProbe);
            // The changed loop takes effect only once it is set back.
            PlayerLoop.SetPlayerLoop(loop);
        }

        static MHFace WithProbes(params int[] orders)
        {
            var face = RigOnly();
            // The pose-loop tests need the driver to feed the face.
            face.GetComponent<MHFaceClipDriver>().enabled = true;
            foreach (var order in orders)
            {
                var go = new GameObject("probe");
                // The fields are filled while the object is inactive, so OnEnable, which Unity
                // calls on activation, already sees the order and label.
                go.SetActive(false);
                var probe = go.AddComponent<Probe>();
                probe.order = order;
                probe.label = "probe" + order;
                go.SetActive(true);
            }
            new GameObject("late").AddComponent<LateProbe>();
            // Clears entries from setup so each test logs only the frames it runs.
            Probe.Log.Clear();
            return face;
        }

        [Fact]
        public void PoseStagesRunOnceAFrameInOrderBeforeLateUpdate()
        {
            var face = WithProbes(100, 175, 250, 305);
            Assert.True(MHPoseLoop.Injected);
            var jaw = Bone(face, "FACIAL_C_Jaw");
            var cards = face.transform.Find("MHCards").gameObject;
            Player.RunFrame();   // at LOD 0 the helper hides the cards
            Probe.Log.Clear();
            // Each entry records whether the jaw has moved and whether the cards are shown at that
            // point in the frame.
            Probe.Observe = () => " jaw " + (jaw.localRotation == Quaternion.identity ? "rest" : "open") + " cards " + (cards.activeSelf ? "on" : "off");
            face.GetComponent<MHFaceClipDriver>().CTRL_expressions_jawOpen = 1f;   // the driver (150) feeds the face (200)
            Bone(face, "head_LOD0").gameObject.SetActive(false);                  // the face's LOD 1 shows the cards (300)
            Player.RunFrame();
            // The jaw opens between 175 and 250 and the cards appear between 250 and 305, all
            // within one frame and before LateUpdate.
            Assert.Equal(new[] { "probe100 jaw rest cards off", "probe175 jaw rest cards off", "probe250 jaw open cards off",
                                 "probe305 jaw open cards on", "LateUpdate jaw open cards on" }, Probe.Log);
        }

        [Fact]
        public void WithoutThePhaseLateUpdateRunsEachStageOnceAndADestroyedStageDropsOut()
        {
            // The finally resets the flag even if the start fails, so later starts keep the
            // anchor.
            s_hideAnchor = true;
            try { WithProbes(100, 250); }
            finally { s_hideAnchor = false; }
            Assert.False(MHPoseLoop.Injected);
            Probe.Observe = () => "";
            // Without the anchor the stages still run, once each per frame, so two frames give two
            // entries each.
            Player.RunFrames(2);
            Assert.Equal(2, Probe.Log.FindAll(l => l == "probe100").Count);
            Assert.Equal(2, Probe.Log.FindAll(l => l == "probe250").Count);

            Player.Start(() => WithProbesInScene(100, 250));
            Assert.True(MHPoseLoop.Injected);
            UnityEngine.Object.Destroy(GameObject.Find("probe100"));
            Player.RunFrames(2);
            // Destroy takes effect at the end of the frame, so probe100 runs once more in the
            // frame it was destroyed in, then drops out.
            Assert.Equal(new[] { "probe100", "probe250", "probe250" }, Probe.Log);   // gone at the end of the frame
        }

        static void WithProbesInScene(params int[] orders)
        {
            foreach (var order in orders)
            {
                var go = new GameObject("probe" + order);
                go.SetActive(false);
                var probe = go.AddComponent<Probe>();
                probe.order = order;
                probe.label = "probe" + order;
                go.SetActive(true);
            }
            Probe.Log.Clear();
        }

        // ---- DNA and conversion ---------------------------------------------------------------------

        [Fact]
        public void DnaLoadsFromFileAndMemoryAndWritesBackLoadably()
        {
            using var file = MHRig.LoadFromFile(Characters.DnaPath);
            // LastError explains the failure if the file does not load.
            Assert.True(file.IsValid, MHRig.LastError);
            Assert.Equal((2, 10, 19, 7, 8, 5), (file.LODCount, file.GuiControlCount, file.RawControlCount, file.JointCount, file.BlendShapeChannelCount, file.AnimatedMapCount));
            Assert.Equal(("head", 1, "CTRL_C_jaw.ty", "eye_pupilWide_L"), (file.JointName(2), file.JointParentIndex(2), file.GuiControlName(0), file.BlendShapeChannelName(4)));
            // DNA translations are in centimetres and are scaled by 0.01 into metres.
            Assert.Equal(0.01f, file.TranslationScale);

            // Writing every layer and loading the bytes back must keep the counts, names and
            // neutral joint values.
            using var copy = MHRig.LoadFromMemory(file.WriteDna(MHBridgeNative.LAYER_ALL));
            Assert.Equal((file.JointCount, file.RawControlCount, file.AnimatedMapCount), (copy.JointCount, copy.RawControlCount, copy.AnimatedMapCount));
            Assert.Equal(file.AnimatedMapName(4), copy.AnimatedMapName(4));
            var a = new float[file.JointOutputFloatCount];
            var b = new float[copy.JointOutputFloatCount];
            file.GetNeutralJointValues(a);
            copy.GetNeutralJointValues(b);
            Assert.Equal(a, b);

            using var header = MHRig.LoadFromMemory(file.WriteDna(MHBridgeNative.LAYER_DESCRIPTOR));
            // A descriptor-only write keeps the LOD count but carries no joints.
            Assert.Equal((2, 0), (header.LODCount, header.JointCount));
        }

        [Fact]
        public void LoadErrorsNameTheirCause()
        {
            Assert.Null(MHRig.LoadFromMemory(new byte[0]));
            // An empty buffer gives null and sets LastError to this exact message.
            Assert.Equal("DNA byte buffer is null/empty.", MHRig.LastError);
            string missing = Path.Combine(Path.GetTempPath(), "no-such.dna");
            Assert.Null(MHRig.LoadFromFile(missing));
            Assert.Contains(missing, MHRig.LastError);
            // A text DNA whose fourth line cannot be read names that line in the error.
            Assert.Null(MHRig.LoadFromMemory(System.Text.Encoding.ASCII.GetBytes("dna 1\njoint a -1 0 0 0 0 0 0\nraw r\njoint_out r b 0 1 1\n")));
            Assert.Contains("line 4", MHRig.LastError);
        }

        [Fact]
        public void ConversionMirrorsAcrossXAgainstRotationsWorkedOutByHand()
        {
            float h = Mathf.Sqrt(0.5f);
            Near(new Quaternion(0f, 0f, -h, h), MHConvert.EulerToUnity(0f, 0f, 90f));   // S*Rz(90)*S = Rz(-90)
            // A y rotation is mirrored to its negative as well.
            Near(new Quaternion(0f, -h, 0f, h), MHConvert.EulerToUnity(0f, 90f, 0f));
            Near(new Quaternion(h, 0f, 0f, h), MHConvert.EulerToUnity(90f, 0f, 0f));    // x is its own mirror
            // EulerToDnaQuat keeps the DNA's own handedness, so +90 about z stays +90.
            Near(new Quaternion(0f, 0f, h, h), MHConvert.EulerToDnaQuat(0f, 0f, 90f));
            // R = Rz*Ry*Rx: x first, so Rz(90)*Rx(90) sends the DNA's y to its x
            Near(new Vector3(1f, 0f, 0f), MHConvert.EulerToDnaQuat(90f, 0f, 90f) * new Vector3(0f, 0f, 1f));

            var bone = new GameObject("bone").transform;
            // Index 1 starts the joint's nine values one element in: translation 2, 4, 6, zero
            // rotation, scale 1, 1, 2; translation is scaled by 0.01 and x is mirrored, giving
            // (-0.02, 0.04, 0.06).
            MHConvert.ApplyJointLocal(bone, new[] { 0f, 2f, 4f, 6f, 0f, 0f, 0f, 1f, 1f, 2f }, 1, 0.01f);
            Near(new Vector3(-0.02f, 0.04f, 0.06f), bone.localPosition);
            Near(new Vector3(1f, 1f, 2f), bone.localScale);
        }
    }
}
