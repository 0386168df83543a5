/*
 * Runs the example's recording scene through Player with a ShotList in a chosen ShotRunMode and
 * group, then checks what was written or posed: PNG frames per shot, test frames, nothing in
 * Preview, and face-board stills. ShotDirector.PickShots is tested on its own for groups, solo,
 * disabled and null shots. Other tests sample the scene frame by frame to follow placed actors,
 * the camera's framing, a face-board sequence and a camera orbit that holds still while a shot
 * list runs. Direct swaps in a recorder of the test's own so the takes the director begins can be
 * inspected.
 */
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MHBridge.Example;
using MHBridge.Showcase.Recording;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static MHBridge.Tests.Worlds;

namespace MHBridge.Tests
{
    // The shot list through the example's recording scene and its ShotListRunner.
    public class RecordingTests
    {
        static ShotList Start(ShotRunMode mode, string group)
        {
            // Keeps the scene's log output out of the test output.
            Player.EchoLog = false;
            ShotList list = null;
            // The list the scene set-up builds is captured from inside the start callback.
            Player.Start(() => list = Recording.Scene(mode, group), Recording.ScenePath, Assets());
            return list;
        }

        /// <summary>
        /// Output folders are resolved against the project folder, one level above the data path.
        /// </summary>
        static string Output(string folder) => Path.GetFullPath(Path.Combine(Application.dataPath, "..", folder));

        static (int width, int height) PngSize(string path)
        {
            var b = File.ReadAllBytes(path);
            // The width and height are the first two big-endian 32-bit fields of the IHDR chunk,
            // which starts after the 8-byte PNG signature and an 8-byte chunk header, hence bytes
            // 16 to 23.
            return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
        }

        [Fact]
        public void RecordWritesAPngAFrameOfEachPickedShotAtTheTakeSize()
        {
            var list = Start(ShotRunMode.Record, "Scene");
            Assert.True(Player.RunUntilQuit(2000));
            // A single run folder, with one subfolder per picked shot.
            var run = Directory.GetDirectories(Output(list.outputFolder)).Single();
            var shots = Directory.GetDirectories(run).Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { "Scene_mirror", "Scene_orbit" }, shots);
            var frames = Directory.GetFiles(Path.Combine(run, "Scene_orbit"));
            Assert.Equal(12, frames.Length);   // 1 s at 12 fps
            // Frames are written at the take size, not the screen size.
            Assert.Equal((320, 180), PngSize(frames[0]));
        }

        [Fact]
        public void TestFramesRecordsThreeFramesAndPreviewWritesNothing()
        {
            var list = Start(ShotRunMode.TestFrames, "Look");
            Assert.True(Player.RunUntilQuit(2000));
            var run = Directory.GetDirectories(Output(list.outputFolder)).Single();
            // TestFrames records three frames of the shot.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(run, "Look_pair")).Length);

            list = Start(ShotRunMode.Preview, null);
            Assert.True(Player.RunUntilQuit(5000));
            // Preview creates no output folder at all.
            Assert.False(Directory.Exists(Output(list.outputFolder)));
        }

        [Fact]
        public void AGroupOverridesSoloAndNeedsNoDigitAfterIt()
        {
            var list = ScriptableObject.CreateInstance<ShotList>();
            list.shots = new[]
            {
                new Shot { id = "take_003" }, new Shot { id = "take_003_body", solo = true }, new Shot { id = "take_0030" },
                new Shot { id = "TAKE_003b", enabled = false }, null, new Shot { id = "other", solo = true },
            };
            string Ids(List<Shot> shots) => string.Join(",", shots.Select(s => s.id));
            // A group matches ids case-insensitively as a prefix not followed by a digit, so
            // take_0030 is left out; it ignores solo and also drops the disabled shot and the null
            // entry.
            Assert.Equal("take_003,take_003_body", Ids(ShotDirector.PickShots(list, "Take_003")));
            // Without a group, only solo shots are picked when any shot is solo.
            Assert.Equal("take_003_body,other", Ids(ShotDirector.PickShots(list)));
            list.shots[1].solo = list.shots[5].solo = false;
            // With no solo shots, every enabled non-null shot is picked.
            Assert.Equal("take_003,take_003_body,take_0030,other", Ids(ShotDirector.PickShots(list)));
        }

        [Fact]
        public void PlacedActorsPlayTheirClipsHeldUntilTheTakeAndTheCameraFramesTheirHeads()
        {
            Start(ShotRunMode.Preview, "Look");
            var seen = new List<(float speed, string body, string face, Vector3 lookAt, Vector3 camera)>();
            while (Player.RunUntilQuit(1) == false)
            {
                var actors = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == "Actor").ToList();
                // Frames before the actors are placed are skipped.
                if (actors.Count == 0) continue;
                var animator = actors[1].GetComponent<Animator>();
                var clips = (AnimatorOverrideController)animator.runtimeAnimatorController;
                var heads = (Bone(actors[0].transform, "head").position + Bone(actors[1].transform, "head").position) / 2f;
                // The look-at point is the midpoint of the two heads, raised 6 cm.
                seen.Add((animator.speed, clips["Demo_BodyIdle"].name, clips["Demo_FacialTake_Full"].name, heads + new Vector3(0f, 0.06f, 0f), Camera.main.transform.position));
            }
            Assert.Equal((0f, "Demo_Walk", "Demo_Talk"), (seen[0].speed, seen[0].body, seen[0].face));   // held through the warm-up
            var last = seen[^1];   // the take's end: playing, pushed in to a 0.6 m frame, 20 degrees round
            Assert.Equal(1f, last.speed);
            // The camera sits 20 degrees round the look-at point, at half the 0.6 m frame over tan
            // 30 degrees, about 0.52 m.
            Near(last.lookAt + Quaternion.Euler(0f, 20f, 0f) * new Vector3(0f, 0f, 0.3f / Mathf.Tan(30f * Mathf.Deg2Rad)), last.camera);
            Assert.True(GameObject.Find("Actor") == null);   // removed after the shot
        }

        // Takes handed to a recorder of the test's own, with the director called directly.
        sealed class Takes : IShotRecorder
        {
            public readonly List<ShotTake> begun = new List<ShotTake>();
            public void BeginShot(ShotTake take) => begun.Add(take);
            public void EndShot(ShotTake take) { }
        }

        static Takes Direct(string group)
        {
            Player.EchoLog = false;
            var takes = new Takes();
            Player.Start(() =>
            {
                var camera = Scenes.MainCamera(new Vector3(0.8f, 1.6f, 2.4f));
                camera.transform.rotation = Quaternion.LookRotation(new Vector3(-0.8f, 0f, -2.4f));
                camera.focusDistance = 2f;
                Object.Instantiate(Characters.Build("SceneCharacter")).name = "SceneCharacter";
                Scenes.Load();
            }, Recording.ScenePath, Assets());
            // Runs the recording shot list in Record mode with the test's recorder in place of the
            // scene's runner.
            new GameObject("Director").AddComponent<ShotDirector>().Run(Recording.ShotList(), ShotRunMode.Record, takes, group);
            Player.RunFrames(200);
            return takes;
        }

        [Fact]
        public void SceneCameraShotsOrbitTheirPivotsMirrorDollyAndLift()
        {
            var takes = Direct("Scene");
            // The first take begun is the orbit shot.
            var orbit = takes.begun[0];
            // World Point at the camera's height, 30 degrees to the camera's right
            var pivot = new Vector3(0f, 1.6f, 0f);
            // The camera's offset from the pivot, (0.8, 0, 2.4), is turned -30 degrees about up.
            Near(pivot + Quaternion.AngleAxis(-30f, Vector3.up) * new Vector3(0.8f, 0f, 2.4f), orbit.cameraEnd.position);
            Near(Quaternion.LookRotation(pivot - orbit.cameraEnd.position), orbit.cameraEnd.rotation);
            // Scene Object mirrored across the pivot's plane along Z, pushed in to 0.8 and lifted 0.1 m
            var mirror = takes.begun[1];
            // x is negated, x and z are scaled by 0.8, and y is raised 0.1.
            Near(new Vector3(-0.8f * 0.8f, 1.6f + 0.1f, 2.4f * 0.8f), mirror.cameraEnd.position);
            // The shot starts from where the scene placed the camera.
            Near(mirror.cameraStart.position, new Vector3(0.8f, 1.6f, 2.4f));
        }

        [Fact]
        public void AFaceBoardSequenceRestsBlendsHoldsAndReturnsToRest()
        {
            Start(ShotRunMode.Preview, "R5");
            var jaw = new List<float>();
            var smile = new List<float>();
            MHFace face = null;
            for (int f = 0; f < 400 && !Player.QuitRequested; f++)
            {
                Player.RunFrame();
                var actor = GameObject.Find("Actor");
                // Stops once the actor has been seen and then removed, and waits while it has not
                // appeared yet.
                if (actor == null) { if (face != null) break; continue; }
                face = actor.GetComponent<MHFace>();
                jaw.Add(face.GetGui(Gui(face, "CTRL_C_jaw.ty")));
                smile.Add(face.GetGui(Gui(face, "CTRL_L_mouth_corner.ty")));
            }
            Assert.Equal(0f, jaw[0]);
            // The first frame where the jaw reaches 1 and the first where the left corner reaches
            // 0.8.
            int jawHeld = jaw.IndexOf(1f), smileHeld = smile.FindIndex(v => Mathf.Abs(v - 0.8f) < 1e-4f);
            Assert.True(jawHeld > 0 && smileHeld > jawHeld, $"jaw held at {jawHeld}, smile at {smileHeld}");
            Assert.Contains(jaw.Skip(jawHeld).TakeWhile(v => v > 0f), v => v < 1f);   // blends out of the jaw
            // Both controls end at rest.
            Assert.Equal(0f, jaw[^1] + smile[^1]);
        }

        [Fact]
        public void FaceBoardStillsTakeNeutralThenEachPoseOfTheFirstR5Shot()
        {
            var list = Start(ShotRunMode.FaceBoardStills, null);
            string folder = Output(list.faceBoardStillsFolder);
            var poses = new List<string>();
            for (int f = 0; f < 400 && !Player.QuitRequested; f++)
            {
                Player.RunFrame();
                // The face's GUI values are sampled each time a new still appears.
                if (Directory.Exists(folder) && Directory.GetFiles(folder).Length > poses.Count)
                {
                    var face = GameObject.Find("BoardCharacter(Clone)").GetComponent<MHFace>();
                    poses.Add(string.Join(",", Enumerable.Range(0, face.GuiControlCount).Select(i => face.GetGui(i))));
                }
            }
            Assert.True(Player.QuitRequested);
            Assert.Equal(new[] { "00_Neutral.png", "01_JawOpen.png", "02_Smile.png", "03_Blink.png" },
                         Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            // Each still is taken with a different set of GUI values.
            Assert.Equal(4, poses.Distinct().Count());
        }

        [Fact]
        public void TheOrbitLoopSwingsAndHoldsWhileAShotListRuns()
        {
            Player.EchoLog = false;
            Camera camera = null;
            Player.Start(() =>
            {
                camera = Scenes.MainCamera(new Vector3(1f, 1.6f, 2f));
                // The orbit pivot is set before the scene loads.
                camera.gameObject.AddComponent<CameraOrbitLoop>().pivot = new Vector3(0f, 1f, 0f);
                Scenes.Load();
            }, dataPath: Assets());
            Player.RunFrames(2);
            var start = camera.transform.position;
            Player.RunFrames(300);
            var swung = camera.transform.position;
            Assert.True(Vector3.Distance(start, swung) > 0.1f);
            // The camera swings round while keeping its distance from (0, 1.6, 0) and looking at
            // that point.
            Assert.Equal(Vector3.Distance(start, new Vector3(0f, 1.6f, 0f)), Vector3.Distance(swung, new Vector3(0f, 1.6f, 0f)), 3);
            Assert.True(Vector3.Angle(camera.transform.forward, new Vector3(0f, 1.6f, 0f) - swung) < 0.5f);

            var director = new GameObject("Director").AddComponent<ShotDirector>();
            // Even an empty list in Preview stops the orbit while the director exists.
            director.Run(ScriptableObject.CreateInstance<ShotList>(), ShotRunMode.Preview, null);   // nothing to play
            Player.RunFrames(30);
            Assert.Equal(swung, camera.transform.position);
            Object.Destroy(director.gameObject);
            Player.RunFrames(30);
            // The orbit resumes once the director is destroyed.
            Assert.NotEqual(swung, camera.transform.position);
        }

        [Fact]
        public void TheVariantSelectorSetsItsIntegerAndRenew()
        {
            Start(ShotRunMode.Preview, "Scene");
            var animator = GameObject.Find("SceneCharacter").GetComponent<Animator>();
            // The variant selector sets the animator's Variant integer to 2 and its Renew flag to
            // true.
            Assert.Equal(2, animator.GetInteger("Variant"));
            Assert.True(animator.GetBool("Renew"));
        }
    }
}
