/*
 * Drives the Face Board panel through the Showcase host's clicks, drags and file choices, then
 * checks the GUI control values and the jaw bone that result. Board builds a FaceBoardState
 * straight over a character, with axes, targets and links altered so that the rule tests can reach
 * clamping, axis mapping, link offsets, unknown names and pose files without any panel. The panel
 * test checks a value after each action, and each step depends on the state the previous step
 * left.
 */
using System.IO;
using System.Linq;
using MHBridge.Example;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static MHBridge.Tests.Worlds;

namespace MHBridge.Tests
{
    // The Face Board through its panel as the Showcase joins it, and the state and pose rules under it.
    public class FaceBoardTests
    {
        static MHFace OpenBoard()
        {
            // The jaw GUI values and bone read below belong to this character's MHFace.
            var face = ShowcaseWith("Ada").GetComponent<MHFace>();
            Host.Click("Face Board");
            // Each click or drag below is followed by two frames before anything is read.
            Player.RunFrames(2);
            return face;
        }

        [Fact]
        public void DraggingAHandleMovesTheFaceAndTheBoardResetsTogglesSavesAndLoads()
        {
            var face = OpenBoard();
            var jaw = Bone(face, "FACIAL_C_Jaw");
            // An index into the face's GUI values, so the panel's effect can be read back
            // directly.
            int jawOpen = Gui(face, "CTRL_C_jaw.ty");
            Assert.True(Host.Drag("CTRL_C_jaw", 0f, 200f));   // far down: clamped to the axis' source range
            Player.RunFrames(2);
            Assert.Equal(1f, face.GetGui(jawOpen));
            // A jaw GUI value of 1 shows as a 25 degree turn about x, the same pose a raw jawOpen
            // of 1 gives in the rig tests.
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);

            // The chosen path is handed to the next file dialog, and the Load below without a
            // fresh choice is cancelled, so the choice does not carry over to later dialogs.
            Host.Choose(Path.Combine(Application.dataPath, "open.json"));
            Assert.True(Host.Click("Save Pose"));
            // The save dialog opens in the FaceBoardPresets folder under streaming assets,
            // whatever path the host then returns.
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "FaceBoardPresets"), UnityEditor.EditorUtility.lastPanelDirectory);
            Assert.True(Host.Click("Reset Pose"));
            Player.RunFrames(2);
            Assert.Equal(0f, face.GetGui(jawOpen));
            Near(Quaternion.identity, jaw.localRotation);

            Assert.True(Host.Click("Load Pose"));   // no file chosen: cancelled
            Player.RunFrames(2);
            Assert.Equal(0f, face.GetGui(jawOpen));
            // Loading the file saved before the reset brings the jaw back to 1.
            Host.Choose(Path.Combine(Application.dataPath, "open.json"));
            Assert.True(Host.Click("Load Pose"));
            Player.RunFrames(2);
            Assert.Equal(1f, face.GetGui(jawOpen));

            // Turning GUI control off puts the jaw back at rest while its GUI value is kept, so
            // turning it on again restores the 25 degree pose without a reload.
            Assert.True(Host.Click("Control face from GUI"));
            Player.RunFrames(2);
            Assert.False(face.enableGuiControls);
            Near(Quaternion.identity, jaw.localRotation);
            Assert.True(Host.Click("Control face from GUI"));
            Player.RunFrames(2);
            Assert.True(face.enableGuiControls);
            Near(MHConvert.EulerToUnity(25f, 0f, 0f), jaw.localRotation);
        }

        // A board over the character's GUI controls, built for the rules.
        static (FaceBoardState state, MHFace face) Board()
        {
            var face = Character();
            var board = Scenes.FaceBoard();
            // Control 0 is the jaw; turning its axes lets the clamp and Apply tests show that each
            // axis is measured along its own board direction.
            board.controls[0].axisX = new Vector2(0f, 1f);   // jaw: x runs along board y, y along board -x
            board.controls[0].axisY = new Vector2(-1f, 0f);
            // Control 5 now names a GUI row the face lacks.
            board.controls[5].y.target = "CTRL_unknown.ty";
            // The first link mirrors the smile's y onto the right corner at half scale, and the
            // second comes from a control the board does not have.
            board.links = board.links.Append(new BoardLink { fromControl = "CTRL_C_mouth_smile", fromAxisY = true, toControl = "CTRL_R_mouth_corner", toAxisY = true, scale = 0.5f, mode = BoardLinkMode.Mirror })
                                     .Append(new BoardLink { fromControl = "missing", toControl = "CTRL_L_mouth_corner", scale = 1f }).ToArray();
            return (FaceBoardStates.For(face, board), face);
        }

        [Fact]
        public void TranslationsClampToTheSourceRangeAlongTheAxesAndInactiveAxesStayAtRest()
        {
            var (state, _) = Board();
            // The drag is split into one coordinate per axis, each is clamped to its source range,
            // and the translation is rebuilt from the clamped coordinates: 1 × (0, 1) + 0 × (-1,
            // 0) = (0, 1).
            state.SetTranslation(0, new Vector2(-3f, 5f));   // x coordinate 5 -> 1; y coordinate 3 -> 0
            Assert.Equal(new Vector2(0f, 1f), state.GetTranslation(0));
            state.SetHandlePos(1, new Vector2(9f, -9f));    // the corner's x axis is inactive
            // Only y can move on this handle, so it lands at (2, -3) no matter how far the
            // position is pushed.
            Assert.Equal(new Vector2(2f, -3f), state.HandlePos(1));
            int before = state.PoseHash();
            state.SetTranslation(2, new Vector2(0f, 0.5f));
            // Any change in a translation changes the pose hash.
            Assert.NotEqual(before, state.PoseHash());
            state.Reset();
            // Reset puts every control, not just the ones moved here, back to zero.
            Assert.All(Enumerable.Range(0, state.Count), i => Assert.Equal(Vector2.zero, state.GetTranslation(i)));
        }

        [Fact]
        public void ApplyMapsActiveAxesAndAddsOffsetAndMirrorLinksSkippingUnknownNames()
        {
            var (state, face) = Board();
            state.SetTranslation(0, new Vector2(0.5f, 0f));    // along the jaw's y axis, -x: coordinate -0.5
            state.SetTranslation(1, new Vector2(0f, 0.2f));    // left corner
            state.SetTranslation(5, new Vector2(0f, 1f));      // brow with an unknown target
            state.SetTranslation(7, new Vector2(0f, 0.6f));    // smile: +0.6 to the left corner, -0.3 to the right
            // Set on the face directly, so the check below shows that Apply leaves alone a row
            // that no handle targets by its name.
            face.SetGui(Gui(face, "CTRL_L_brow_raiseIn.ty"), 0.7f);
            state.Apply(face);
            // The jaw's x axis runs along board y, which was left at 0.
            Assert.Equal(0f, face.GetGui(Gui(face, "CTRL_C_jaw.tx")), 4);
            Assert.Equal(0.5f, face.GetGui(Gui(face, "CTRL_C_jaw.ty")), 4);   // src -1..0 onto dst 1..0
            // 0.2 from the corner's own handle plus the smile's 0.6 offset.
            Assert.Equal(0.8f, face.GetGui(Gui(face, "CTRL_L_mouth_corner.ty")), 4);
            // The added mirror link takes 0.5 × 0.6 = 0.3 off the right corner.
            Assert.Equal(0.6f - 0.3f, face.GetGui(Gui(face, "CTRL_R_mouth_corner.ty")), 4);
            // The brow handle's unknown target and the link from a missing control are both
            // skipped without touching the face.
            Assert.Equal(0.7f, face.GetGui(Gui(face, "CTRL_L_brow_raiseIn.ty")), 4);
        }

        [Fact]
        public void PoseFilesRoundTripAndReportTheHandlesTheBoardLacks()
        {
            var (state, _) = Board();
            // Text that is not JSON, an object with only a rigDef, and a top-level array all give
            // null rather than a pose.
            Assert.Null(FaceBoardPose.FromJson("not json"));
            Assert.Null(FaceBoardPose.FromJson("{\"rigDef\": \"MH.6\"}"));
            Assert.Null(FaceBoardPose.FromJson("[1, 2]"));
            state.SetTranslation(3, new Vector2(0f, -0.5f));
            // Serialising with JsonUtility and parsing back gives a pose that can be applied.
            var pose = FaceBoardPose.FromJson(JsonUtility.ToJson(FaceBoardPose.From(state)));
            // A handle name the board has no control for.
            pose.handles.Add(new FaceBoardPose.Handle { name = "CTRL_gone", y = 1f });
            state.Reset();
            state.SetTranslation(4, new Vector2(0f, 1f));   // not in the pose's values: goes to rest
            // ApplyTo applies the handles it can and returns the names it could not place.
            Assert.Equal(new[] { "CTRL_gone" }, pose.ApplyTo(state));
            Assert.Equal(new Vector2(0f, -0.5f), state.GetTranslation(3));
            Assert.Equal(Vector2.zero, state.GetTranslation(4));
        }
    }
}
