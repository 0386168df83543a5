using System.IO;
using System.Linq;
using MHBridge.Example;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MHBridge.Tests
{
    // Every test plays a fresh world of the Unity stand-in, one at a time.
    static class Worlds
    {
        public static string Assets()
        {
            // A random folder per call gives each test its own Assets directory, so worlds never
            // share files.
            var dir = Path.Combine(Path.GetTempPath(), "mhbridge-tests", Path.GetRandomFileName(), "Project", "Assets");
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The example's Showcase scene after its first frames.
        public static void Showcase()
        {
            Player.EchoLog = false;
            Player.Start(Scenes.Showcase, "Assets/Scenes/Showcase.unity", Assets());
            Player.RunFrames(2);
        }

        // The Showcase with a character chosen.
        public static GameObject ShowcaseWith(string name)
        {
            Showcase();
            // Fails the test at once if the click reports no success.
            Assert.True(Host.Click(name));
            Player.RunFrames(5);
            return GameObject.Find(name);
        }

        // One character from the example's prefab, in a scene of its own.
        public static MHFace Character(string name = "Ada")
        {
            Player.EchoLog = false;
            MHFace face = null;
            // face is set only by the callback, so it stays null unless Start has run it.
            Player.Start(() => face = Object.Instantiate(Characters.Build(name)).GetComponent<MHFace>(), dataPath: Assets());
            return face;
        }

        /// <summary>
        /// Inactive children are searched too; First throws if no bone has the name.
        /// </summary>
        public static Transform Bone(Component root, string name)
            => root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

        public static int Gui(MHFace face, string name) => face.IndexOfGuiControl(name);

        public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
            => Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

        /// <summary>
        /// Compares by angle, within 0.05 degrees.
        /// </summary>
        public static void Near(Quaternion expected, Quaternion actual)
            => Assert.True(Quaternion.Angle(expected, actual) < 0.05f, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");
    }
}
