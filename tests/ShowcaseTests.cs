using System.IO;
using System.Linq;
using MHBridge.Example;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UIElements;
using Xunit;
using static MHBridge.Tests.Worlds;

namespace MHBridge.Tests
{
    // The Character Showcase as the example's scene joins it, its buttons pressed by label.
    public class ShowcaseTests
    {
        /// <summary>
        /// Gives the distance at which a vertical extent fills the main camera's vertical field of
        /// view: half the extent over tan of half the angle. At a 60 degree view, for instance,
        /// 0.62 gives 0.31 / 0.577, about 0.537.
        /// </summary>
        static float Framed(float framing) => framing * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>
        /// Fails unless the camera's forward axis is within half a degree of the direction to the
        /// target and its distance matches to three decimal places.
        /// </summary>
        static void LooksAt(Vector3 target, float distance)
        {
            var cam = Camera.main.transform;
            Assert.True(Vector3.Angle(cam.forward, target - cam.position) < 0.5f);
            Assert.Equal(distance, Vector3.Distance(cam.position, target), 3);
        }

        /// <summary>
        /// Before the first click the select panel lists both characters. The first character
        /// spawns at the origin and the second at 0.6 along x.
        /// </summary>
        [Fact]
        public void ChoosingACharacterSpawnsItInTheHeadViewAndChangingCharacterDestroysTheOldOne()
        {
            Worlds.Showcase();
            Assert.Contains("panel Select character: Choose a character | [Ada] | [Ben]", ScreenText.Describe());
            Assert.True(Host.Click("Ada"));
            Player.RunFrames(5);
            var ada = GameObject.Find("Ada");
            Near(Vector3.zero, ada.transform.position);
            LooksAt(Bone(ada.transform, "FACIAL_C_Nose").position, Framed(0.62f));

            Assert.True(Host.Click("Change character"));
            Player.RunFrames(1);
            Assert.True(Host.Click("Ben"));
            Player.RunFrames(6);
            // Compares with == rather than Assert.Null, so the Object equality operator can report
            // the old character as destroyed.
            Assert.True(ada == null);
            var ben = GameObject.Find("Ben");
            Near(new Vector3(0.6f, 0f, 0f), ben.transform.position);
            LooksAt(Bone(ben.transform, "FACIAL_C_Nose").position, Framed(0.62f));
        }

        /// <summary>
        /// Cards and strands are children of the character, and both start hidden.
        /// </summary>
        [Fact]
        public void HairShowsCardsOrStrandsBehindTheWarningWithItsNotice()
        {
            var ada = ShowcaseWith("Ada");
            var cards = ada.transform.Find("MHCards").gameObject;
            var strands = ada.transform.Find("MHHair").gameObject;
            Assert.False(cards.activeSelf || strands.activeSelf);

            Host.Click("Cards");
            Player.RunFrames(1);
            Assert.True(cards.activeSelf && !strands.activeSelf);
            Assert.Contains("HAIR | Cards", ScreenText.Describe());
            Assert.Contains("Hair cards on the face are not skinned.", ScreenText.Describe());

            Host.Click("Strands");
            Player.RunFrames(1);
            // Strands are not shown at once: a warning panel appears, and Cancel leaves the cards
            // on.
            Assert.Contains("panel Strands warning", ScreenText.Describe());
            Host.Click("Cancel");
            Player.RunFrames(1);
            Assert.DoesNotContain("panel Strands warning", ScreenText.Describe());
            Assert.True(cards.activeSelf && !strands.activeSelf);

            Host.Click("Strands");
            // Continue is pressed without running a frame in between.
            Host.Click("Continue");
            Player.RunFrames(1);
            Assert.True(strands.activeSelf && !cards.activeSelf);
            Assert.Contains("Strands use the standard, unoptimized settings.", ScreenText.Describe());
            Host.Click("No hair");
            // The warning is given once, so later choices of Strands switch straight to them.
            Host.Click("Strands");   // warned once: no second warning
            Player.RunFrames(1);
            Assert.True(strands.activeSelf);
            Assert.DoesNotContain("panel Strands warning", ScreenText.Describe());

            Host.Click("No hair");
            Player.RunFrames(3);
            Assert.False(cards.activeSelf || strands.activeSelf);
            Assert.Contains("HAIR | Off", ScreenText.Describe());
            Assert.DoesNotContain("panel Hair notice", ScreenText.Describe());
        }

        /// <summary>
        /// No frames run after the clicks, so each toggle is expected to swap the materials and
        /// outfit immediately.
        /// </summary>
        [Fact]
        public void ClothingSwapsTheBodyAndHeadMaterialsAndShowsTheOutfit()
        {
            var ada = ShowcaseWith("Ada");
            var body = Bone(ada.transform, "body_LOD0").GetComponent<SkinnedMeshRenderer>();
            var head = Bone(ada.transform, "head_LOD1").GetComponent<SkinnedMeshRenderer>();
            var outfit = ada.transform.Find("Ada_Outfits").gameObject;

            Host.Click("Toggle clothing");
            Assert.Equal(("Body_Clothed", "Head_Clothed", true), (body.sharedMaterial.name, head.sharedMaterial.name, outfit.activeSelf));
            Assert.Contains("CLOTHING | On", ScreenText.Describe());
            Host.Click("Toggle clothing");
            Assert.Equal(("Body_Bare", "Head_Bare", false), (body.sharedMaterial.name, head.sharedMaterial.name, outfit.activeSelf));
        }

        /// <summary>
        /// Stopping zeroes both speed floats and relabels the face button to Play face. A face take
        /// sets only FaceSpeed, and a body take only BodySpeed.
        /// </summary>
        [Fact]
        public void AnimationButtonsSetTheSpeedsAndTheTakeTriggers()
        {
            var animator = ShowcaseWith("Ada").GetComponent<Animator>();
            Host.Click("Stop face");
            Host.Click("Stop body");
            Assert.Equal((0f, 0f), (animator.GetFloat("FaceSpeed"), animator.GetFloat("BodySpeed")));
            Assert.Contains("[Play face]", ScreenText.Describe());

            Host.Click("Smile");
            Assert.Equal((1f, 0f), (animator.GetFloat("FaceSpeed"), animator.GetFloat("BodySpeed")));
            Host.Click("Exercise");
            Assert.Equal(1f, animator.GetFloat("BodySpeed"));
            Host.Click("Scream");
            Host.Click("Fear");
            Assert.All(new[] { "PlaySmile", "PlayScream", "PlayFear", "MoveBody" }, t => Assert.True(animator.GetBool(t)));
            Host.Click("Stop face");
            Host.Click("Play face");
            Assert.Equal(1f, animator.GetFloat("FaceSpeed"));
        }

        /// <summary>
        /// Camera focus follows the surface of the character's sphere collider. With the collider
        /// disabled, focus falls back to the head framing distance minus 0.05.
        /// </summary>
        [Fact]
        public void CameraViewsOrbitZoomFocusOnTheHeadAndShiftBesideTheBoard()
        {
            var ada = ShowcaseWith("Ada");
            var cam = Camera.main;
            var nose = Bone(ada.transform, "FACIAL_C_Nose").position;
            var focus = ada.GetComponentInChildren<SphereCollider>();
            float surface = Vector3.Distance(cam.transform.position, focus.transform.position) - focus.radius;
            Assert.Equal(surface, cam.focusDistance, 3);
            focus.enabled = false;
            Player.RunFrames(1);
            Assert.Equal(Framed(0.62f) + -0.05f, cam.focusDistance, 3);

            Host.Click("Body view");
            Player.RunFrames(1);
            var spine = Bone(ada.transform, "spine_05").position;
            LooksAt(spine, Framed(3f));
            // Two scroll units bring the camera 0.6 closer along the same line of sight.
            Host.Scroll(2f);
            LooksAt(spine, Framed(3f) - 0.6f);
            // The zoom stops at 0.3 from the spine.
            Host.Scroll(120f * 100f);   // a wheel in clicks of 120, clamped to the nearest distance
            LooksAt(spine, 0.3f);
            var before = cam.transform.position - spine;
            // Orbit reads drags in screen pixels: 80 / 1920 * 240 = 10 degrees.
            Host.Orbit(-80f, 0f);   // 80 of 1920 px at 240 degrees a screen: 10 degrees of yaw
            Assert.Equal(10f, Vector3.Angle(before, cam.transform.position - spine), 1);

            Host.Click("Head view");
            Player.RunFrames(1);
            LooksAt(nose, Framed(0.62f));
            var unshifted = cam.transform.position;
            Host.Click("Face Board");
            // Sixty frames let the eased shift settle before it is measured along the camera's
            // right axis.
            Player.RunFrames(60);
            float shift = Vector3.Dot(cam.transform.position - unshifted, cam.transform.right);
            // The ratio of the two framing distances is 0.62 / 3 whatever the field of view, so
            // the expected shift is -0.30 * 0.2067, about -0.062, to the camera's left.
            Assert.Equal(-0.30f * Framed(0.62f) / Framed(3f), shift, 3);   // faceBoardCameraShift, scaled to the head view
            Host.Click("Face Board");
            Player.RunFrames(60);
            // Closing the board eases the camera back to within 0.01 of its unshifted position.
            Near(unshifted, cam.transform.position, 0.01f);
        }

        [Fact]
        public void TheFaceBoardOpensBoundToTheFaceWithTheHintAndCloses()
        {
            var face = ShowcaseWith("Ada").GetComponent<MHFace>();
            var panel = Object.FindAnyObjectByType<FaceBoardPanel>();
            // Nothing is found before opening, since FindAnyObjectByType skips inactive objects.
            Assert.Null(panel);   // inactive until opened

            Host.Click("Face Board");
            Player.RunFrames(2);
            panel = Object.FindAnyObjectByType<FaceBoardPanel>();
            Assert.Same(face, panel.face);
            Assert.True(face.enableGuiControls);
            Assert.Contains("Face Board presets are in the project's StreamingAssets/FaceBoardPresets folder.", ScreenText.Describe());
            // The board's single toggle is on when it opens, and the jaw control has an on-screen
            // handle that can be dragged.
            Assert.True(RuntimePanels.Elements().OfType<UnityEngine.UIElements.Toggle>().Single().value);
            Assert.NotNull(Host.HandleOnScreen("CTRL_C_jaw"));

            Host.Click("Face Board");
            Player.RunFrames(2);
            Assert.False(panel.gameObject.activeSelf || face.enableGuiControls);
            Assert.DoesNotContain("Face Board presets", ScreenText.Describe());
            // Closing deactivates the panel, turns off the face's GUI controls and removes every
            // board element from the runtime panels.
            Assert.Empty(RuntimePanels.Elements().OfType<FaceBoardElement>());
        }

        /// <summary>
        /// A line whose number cannot be read gets a printed notice, and the session goes on to
        /// apply the next, valid drag.
        /// </summary>
        [Fact]
        public void TheExampleAnswersNothingToAMistypedNumberAndReadsOn()
        {
            Player.EchoLog = false;
            var (stdin, stdout, output) = (System.Console.In, System.Console.Out, new StringWriter());
            System.Console.SetIn(new StringReader("Ada\nFace Board\ndrag CTRL_C_jaw 0 6x\ndrag CTRL_C_jaw 0 60\nquit\n"));
            System.Console.SetOut(output);
            // The console is restored in finally so a failed assertion cannot leave later tests
            // writing into this StringWriter. Main must return 0 after quit.
            try { Assert.Equal(0, Program.Main(new string[0])); }
            finally { System.Console.SetIn(stdin); System.Console.SetOut(stdout); }
            Assert.Contains("Nothing on the screen answers to 'drag CTRL_C_jaw 0 6x'.", output.ToString());
            // Dragging the jaw handle 60 sets its ty channel to 1 and turns the jaw 25 degrees on
            // x.
            Assert.Contains("CTRL_C_jaw.ty=1, jaw (25.00, 0.00, 0.00)", output.ToString());
        }
    }
}
