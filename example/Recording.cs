// The host's part: the recording scene, built in code: a MainCamera with CameraOrbitLoop, a scene
// character with a VariantSelector, and a ShotListRunner with a shot list of scene-camera shots, a
// look-at-bone shot with placed actors, and an R5 shot of Face Board poses.
using System.Collections.Generic;
using MHBridge.Showcase.Recording;
using UnityEngine;
using UnityEngine.StandIn;

namespace MHBridge.Example
{
    public static class Recording
    {
        /// <summary>
        /// Stored in the shot list as its scenePath.
        /// </summary>
        public const string ScenePath = "Assets/Scenes/Recording.unity";

        /// <summary>
        /// Every object made through Scenes.SceneObject, the camera included, stays inactive until
        /// Scenes.Load. The runner's shotList, mode and group are therefore set before it gets
        /// Awake or OnEnable. Load must stay the last step.
        /// </summary>
        public static ShotList Scene(ShotRunMode mode, string group)
        {
            var camera = Scenes.MainCamera(new Vector3(0.8f, 1.6f, 2.4f));
            camera.gameObject.AddComponent<CameraOrbitLoop>().pivot = new Vector3(0f, 1.5f, 0f);

            // The controller and VariantSelector go on the prefab before Instantiate, so the scene
            // copy carries them. The copy is named "SceneCharacter", which is the name the
            // Scene_mirror shot's pivotObject looks up.
            var prefab = Characters.Build("SceneCharacter");
            var animator = prefab.GetComponent<Animator>();
            animator.runtimeAnimatorController = Scenes.Controller();
            var variant = prefab.AddComponent<VariantSelector>();
            variant.animator = animator;
            variant.variant = 2;
            Object.Instantiate(prefab).name = "SceneCharacter";

            var runner = Scenes.SceneObject("Shot List Runner").AddComponent<ShotListRunner>();
            runner.shotList = ShotList();
            runner.mode = mode;
            // A null group becomes the empty string.
            runner.group = group ?? "";
            Scenes.Load();
            return runner.shotList;
        }

        /// <summary>
        /// Builds a new list on each call, with its own board, panel prefab and characters. The one
        /// actor prefab is reused by every actor entry in the shots.
        /// </summary>
        public static ShotList ShotList()
        {
            var board = Scenes.FaceBoard();
            var panel = Player.CreatePrefab("FaceBoardPanel");
            panel.AddComponent<FaceBoardPanel>().asset = board;
            var actor = Characters.Build("Actor");
            var list = ScriptableObject.CreateInstance<ShotList>();
            list.name = "VideoShots";
            list.animatorController = Scenes.Controller();
            list.warmUpFrames = 6;
            list.testFrameSeconds = 1f;
            list.width = 320;
            list.height = 180;
            list.frameRate = 12;
            list.faceBoard = board;
            list.faceBoardCharacter = Characters.Build("BoardCharacter");
            list.faceBoardPanel = panel;
            list.scenePath = ScenePath;
            // Two shots start from the scene camera: one pivots on a world point and one on the
            // SceneCharacter object. Look_pair places the actor twice, 0.8 apart on x; the second
            // is turned -15 degrees and starts its face clip 1 second in. The R5 shot plays the
            // three poses built by Pose.
            list.shots = new[]
            {
                new Shot { id = "Scene_orbit", duration = 1f,
                    camera = { start = CameraStart.SceneCamera, pivot = SceneCameraPivot.WorldPoint, pivotPoint = new Vector3(0f, 1.5f, 0f), orbitYaw = 30f } },
                new Shot { id = "Scene_mirror", duration = 1f,
                    camera = { start = CameraStart.SceneCamera, pivot = SceneCameraPivot.SceneObject, pivotObject = "SceneCharacter", mirrorEnd = true, dolly = 0.8f, lift = 0.1f } },
                new Shot { id = "Look_pair", duration = 1f, bodyClip = Scenes.Clip("Demo_Walk", 2f, true), faceClip = Scenes.Clip("Demo_Talk", 3f),
                    actors = new[] { new ShotActor { prefab = actor, offset = new Vector3(-0.4f, 0f, 0f) },
                                     new ShotActor { prefab = actor, offset = new Vector3(0.4f, 0f, 0f), yaw = -15f, faceStartSeconds = 1f } },
                    camera = { start = CameraStart.LookAtBone, targetBone = "head", framingFrom = 0.9f, framingTo = 0.6f, yawTo = 20f } },
                new Shot { id = "R5_faceboard", actors = new[] { new ShotActor { prefab = actor } },
                    camera = { start = CameraStart.LookAtBone, targetBone = "head" },
                    faceBoardPoses = { poses = new[]
                    {
                        Pose("JawOpen", ("CTRL_C_jaw", 0f, -1f)),
                        Pose("Smile", ("CTRL_C_mouth_smile", 0f, 0.8f)),
                        Pose("Blink", ("CTRL_L_eye_blink", 0f, -1f), ("CTRL_R_eye_blink", 0f, -1f)),
                    }, leadIn = 0.2f, hold = 0.3f, blend = 0.1f } },
            };
            return list;
        }

        // A Face Board pose file, as the board's Save Pose writes one.
        public static TextAsset Pose(string name, params (string handle, float x, float y)[] handles)
        {
            // The "MH.6" rigDef matches the board asset's rigDef from Scenes.FaceBoard. Each tuple
            // becomes one handle, so Blink holds two handles.
            var pose = new FaceBoardPose { rigDef = "MH.6", handles = new List<FaceBoardPose.Handle>() };
            foreach (var (handle, x, y) in handles) pose.handles.Add(new FaceBoardPose.Handle { name = handle, x = x, y = y });
            // The JSON is pretty-printed, and the TextAsset takes the pose's name.
            return new TextAsset(JsonUtility.ToJson(pose, true)) { name = name };
        }
    }
}
