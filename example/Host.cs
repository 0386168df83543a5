// The host's part: passes a person's input to the screen, as Unity's player would: a click on a
// label, a drag on a Face Board handle, the mouse for the camera, the answer to a file dialog.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UIElements;

namespace MHBridge.Example
{
    public static class Host
    {
        // Where the mouse rests for the camera: the right half of the screen, away from the board.
        static Vector2 MouseHome => new Vector2(Screen.width * 0.75f, Screen.height * 0.5f);

        // Clicks what shows this label: a uGUI button, else a UI Toolkit button or toggle. False when nothing does.
        public static bool Click(string label)
        {
            foreach (var button in Buttons())
                if (button.interactable && button.GetComponentInChildren<UnityEngine.UI.Text>()?.text == label)
                {
                    button.onClick.Invoke();
                    return true;
                }
            foreach (var e in RuntimePanels.Elements())
                if ((e is Button b && b.text == label) || (e is Toggle t && t.label == label))
                    return RuntimePanels.Click(e);
            return false;
        }

        // The active uGUI buttons of the scenes.
        public static IEnumerable<UnityEngine.UI.Button> Buttons()
            => SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<UnityEngine.UI.Button>());

        // Drags a Face Board handle by (dx, dy) pixels, from where the board drew it; false when it is not shown.
        public static bool Drag(string handle, float dx, float dy)
        {
            var at = HandleOnScreen(handle);
            if (at == null) return false;
            var to = at.Value + new Vector2(dx, dy);
            RuntimePanels.SendPointerDown(at.Value);
            RuntimePanels.SendPointerMove(Vector2.Lerp(at.Value, to, 0.5f));
            RuntimePanels.SendPointerMove(to);
            RuntimePanels.SendPointerUp(to);
            return true;
        }

        // The centre of the handle's drawing, in panel pixels. The board draws its decorations, then its handles in
        // order, one filled shape each.
        public static Vector2? HandleOnScreen(string handle)
        {
            var board = RuntimePanels.Elements().OfType<FaceBoardElement>().FirstOrDefault();
            var panel = Object.FindAnyObjectByType<FaceBoardPanel>();
            if (board == null || panel == null) return null;
            int index = System.Array.FindIndex(panel.asset.controls, c => c.name == handle);
            var fills = board.Children().Where(l => l.lastRepaint != null)
                .SelectMany(l => l.lastRepaint.fills.Select(f => (layer: l, fill: f))).ToList();
            int at = panel.asset.decorations.Length + index;
            if (index < 0 || at >= fills.Count) return null;
            var (layer, fill) = fills[at];
            return layer.worldBound.position + fill.bounds.center;
        }

        // A mouse drag on the 3D view: press, move by (dx, dy) pixels (y up), release; a frame each.
        public static void Orbit(float dx, float dy)
        {
            var mouse = Mouse.current;
            mouse.position.SetValue(MouseHome);
            mouse.leftButton.SetPressed(true);
            Player.RunFrame();
            mouse.position.SetValue(MouseHome + new Vector2(dx, dy));
            Player.RunFrame();
            mouse.leftButton.SetPressed(false);
            Player.RunFrame();
        }

        // The mouse wheel over the 3D view, for one frame.
        public static void Scroll(float notches)
        {
            Mouse.current.position.SetValue(MouseHome);
            Mouse.current.scroll.SetValue(new Vector2(0f, notches));
            Player.RunFrame();
        }

        // The path the next file dialog answers with.
        public static void Choose(string path) => UnityEditor.EditorUtility.AnswerNextPanel(path);
    }
}
