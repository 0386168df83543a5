// The host's part: the Showcase scene, built in code as Unity would load it (objects deserialized
// first, then woken together), with its animator controller and Face Board asset.
using System.Collections.Generic;
using MHBridge.Showcase;
using UnityEngine;

namespace MHBridge.Example
{
    public static class Scenes
    {
        // Scene objects are configured inactive and woken together by Load, as a scene load does.
        static readonly List<GameObject> Pending = new List<GameObject>();

        /// <summary>
        /// The object is made inactive at once. AddComponent wakes components only on an active
        /// object of a scene, so components added now wait for Load.
        /// </summary>
        public static GameObject SceneObject(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Pending.Add(go);
            return go;
        }

        /// <summary>
        /// Activates the pending objects in the order they were made, then empties the list. A
        /// second Load with nothing new does nothing.
        /// </summary>
        public static void Load()
        {
            foreach (var go in Pending) go.SetActive(true);
            Pending.Clear();
        }

        public static Camera MainCamera(Vector3 position)
        {
            var go = SceneObject("Main Camera");
            go.tag = "MainCamera";
            // A yaw of 180 degrees turns the camera to look down -z, so from (0, 1.6, 3) it faces
            // the origin where the characters spawn.
            go.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, 180f, 0f));
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// The panel and the demo controller are wired up before Load, so they wake already
        /// configured.
        /// </summary>
        public static void Showcase()
        {
            MainCamera(new Vector3(0f, 1.6f, 3f));
            var panel = SceneObject("Face Board").AddComponent<FaceBoardPanel>();
            panel.asset = FaceBoard();
            var demo = SceneObject("Character Showcase").AddComponent<ShowcaseDemoController>();
            // Ada spawns at the origin and Ben 0.6 along x. Each Option calls Characters.Build,
            // which reads the DNA again and makes a separate prefab.
            demo.characters = new[] { Option("Ada", new Vector3(0f, 0f, 0f)), Option("Ben", new Vector3(0.6f, 0f, 0f)) };
            demo.animationController = Controller();
            demo.faceBoard = panel;
            Load();
        }

        /// <summary>
        /// The clothed body and head materials come from their own MetaHuman shaders, alongside the
        /// Bare materials that Characters puts on the renderers.
        /// </summary>
        static ShowcaseDemoController.CharacterOption Option(string name, Vector3 spawn) => new ShowcaseDemoController.CharacterOption
        {
            displayName = name,
            safePrefab = Characters.Build(name),
            spawnPosition = spawn,
            clothedBody = new Material(Shader.Find("MetaHuman/Body_Clothed")) { name = "Body_Clothed" },
            clothedHead = new Material(Shader.Find("MetaHuman/Head_Clothed")) { name = "Head_Clothed" },
        };

        public static AnimationClip Clip(string name, float length, bool loop = false) => new AnimationClip { name = name, length = length, isLooping = loop };

        // Layers Body and Head with the stock clips, the speed parameters and the take triggers.
        public static RuntimeAnimatorController Controller()
        {
            RuntimeAnimatorController.State State(string name, AnimationClip clip) => new RuntimeAnimatorController.State { name = name, clip = clip };
            AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type) => new AnimatorControllerParameter { name = name, type = type };
            // Each call builds a new controller with new clips, so Recording's two calls give two
            // separate controllers. In the Body layer only Idle loops. The Head layer holds the
            // 8-second full take and three 2-second clips.
            return new RuntimeAnimatorController
            {
                name = "ShowcaseAnimator",
                layers = new[]
                {
                    new RuntimeAnimatorController.Layer { name = "Body", states = new[] { State("Idle", Clip("Demo_BodyIdle", 4f, true)), State("Exercise", Clip("Demo_Exercise", 6f)) } },
                    new RuntimeAnimatorController.Layer { name = "Head", states = new[] { State("Demo_FacialTake_Full", Clip("Demo_FacialTake_Full", 8f)),
                        State("Smile", Clip("Demo_Smile", 2f)), State("Scream", Clip("Demo_Scream", 2f)), State("Fear", Clip("Demo_Fear", 2f)) } },
                },
                parameters = new[]
                {
                    Param("FaceSpeed", AnimatorControllerParameterType.Float), Param("BodySpeed", AnimatorControllerParameterType.Float),
                    Param("PlaySmile", AnimatorControllerParameterType.Trigger), Param("PlayScream", AnimatorControllerParameterType.Trigger),
                    Param("PlayFear", AnimatorControllerParameterType.Trigger), Param("MoveBody", AnimatorControllerParameterType.Trigger),
                },
            };
        }

        // A small Face Board over the stand-in DNA's GUI controls: a head outline and square handles. The smile
        // handle has no DNA control of its own and drives both mouth corners through links.
        public static FaceBoardAsset FaceBoard()
        {
            var board = ScriptableObject.CreateInstance<FaceBoardAsset>();
            board.name = "FaceBoard";
            board.rigDef = "MH.6";
            // Board space spans -5 to 5 in x and -6 to 6 in y. The head outline, with a half-size
            // of 4.5, fits inside it.
            board.extentsMin = new Vector2(-5f, -6f);
            board.extentsMax = new Vector2(5f, 6f);
            // Decorations are drawn before handles, and Host.HandleOnScreen counts them first.
            // With this one outline, CTRL_C_jaw is fill 1 and CTRL_C_mouth_smile is fill 8, so
            // reordering the controls changes those indices.
            board.decorations = new[] { new BoardShape { name = "head_outline", color = new Color32(120, 120, 120, 255), contours = new[] { Square(4.5f) } } };
            // The jaw is the only handle with an x axis. Its y axis pairs source -1 to 0 with
            // destination 1 to 0. Both blink axes list their destination reversed (1 to -1), and
            // the Blink pose in Recording pushes them to -1.
            board.controls = new[]
            {
                Handle("CTRL_C_jaw", 0f, -4f, Axis("CTRL_C_jaw.tx", -1f, 1f, -1f, 1f), Axis("CTRL_C_jaw.ty", -1f, 0f, 1f, 0f)),
                Handle("CTRL_L_mouth_corner", 2f, -2f, default, Axis("CTRL_L_mouth_corner.ty", -1f, 1f, -1f, 1f)),
                Handle("CTRL_R_mouth_corner", -2f, -2f, default, Axis("CTRL_R_mouth_corner.ty", -1f, 1f, -1f, 1f)),
                Handle("CTRL_L_eye_blink", 2f, 2f, default, Axis("CTRL_L_eye_blink.ty", -1f, 1f, 1f, -1f)),
                Handle("CTRL_R_eye_blink", -2f, 2f, default, Axis("CTRL_R_eye_blink.ty", -1f, 1f, 1f, -1f)),
                Handle("CTRL_L_brow_raiseIn", 1f, 4f, default, Axis("CTRL_L_brow_raiseIn.ty", 0f, 1f, 0f, 1f)),
                Handle("CTRL_R_brow_raiseIn", -1f, 4f, default, Axis("CTRL_R_brow_raiseIn.ty", 0f, 1f, 0f, 1f)),
                Handle("CTRL_C_mouth_smile", 0f, -1f, default, Axis("CTRL_C_mouth_smile.ty", -1f, 1f, -1f, 1f)),
            };
            // The smile handle's y drives the y of both mouth corners at scale 1.
            board.links = new[]
            {
                new BoardLink { fromControl = "CTRL_C_mouth_smile", fromAxisY = true, toControl = "CTRL_L_mouth_corner", toAxisY = true, scale = 1f },
                new BoardLink { fromControl = "CTRL_C_mouth_smile", fromAxisY = true, toControl = "CTRL_R_mouth_corner", toAxisY = true, scale = 1f },
            };
            return board;
        }

        /// <summary>
        /// Every axis built here is marked active.
        /// </summary>
        public static BoardAxis Axis(string target, float srcMin, float srcMax, float dstMin, float dstMax)
            => new BoardAxis { active = true, target = target, srcMin = srcMin, srcMax = srcMax, dstMin = dstMin, dstMax = dstMax };

        /// <summary>
        /// The frame is a 0.6 square centred on the rest point; the jaw at (0, -4) gets Rect(-0.3,
        /// -4.3, 0.6, 0.6). The handle is drawn as a smaller square with a half-size of 0.25.
        /// </summary>
        public static BoardControl Handle(string name, float x, float y, BoardAxis ax, BoardAxis ay) => new BoardControl
        {
            name = name, rest = new Vector2(x, y), x = ax, y = ay, color = new Color32(230, 200, 40, 255),
            contours = new[] { Square(0.25f) }, frame = new Rect(x - 0.3f, y - 0.3f, 0.6f, 0.6f),
        };

        /// <summary>
        /// The four corners run counter-clockwise from the bottom left, around the origin, with
        /// side 2h.
        /// </summary>
        static Contour Square(float h) => new Contour
        {
            pts = new[] { new Vector2(-h, -h), new Vector2(h, -h), new Vector2(h, h), new Vector2(-h, h) },
        };
    }
}
