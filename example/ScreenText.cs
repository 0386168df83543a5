// The host's part: what the screen shows, as text: the open panels with their labels, the Face
// Board, the camera, the animator's parameters and the face's driven values.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace MHBridge.Example
{
    /// <summary>
    /// Builds a plain-text snapshot of the running scene for the host to print after each input,
    /// one line for each part it finds.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>
        /// Uses at most three decimals in the invariant culture and drops trailing zeros, so 0.5
        /// prints as "0.5" and 1.23456 as "1.235".
        /// </summary>
        static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        public static string Describe()
        {
            var sb = new StringBuilder();
            // Takes at most one canvas, the first one found, and lists each direct child panel
            // that is active itself, even when that panel's parent is switched off.
            foreach (var canvas in Object.FindAnyObjectByType<Canvas>() is Canvas c ? new[] { c } : new Canvas[0])
                foreach (Transform panel in canvas.transform)
                    if (panel.gameObject.activeSelf) sb.AppendLine("panel " + panel.name + ": " + Labels(panel));
            // The Face Board line appears only when some UI Toolkit toggle exists. It lists every
            // runtime button in element order, then the first toggle as [x] or [ ].
            var toggle = RuntimePanels.Elements().OfType<UnityEngine.UIElements.Toggle>().FirstOrDefault();
            if (toggle != null)
            {
                var buttons = RuntimePanels.Elements().OfType<UnityEngine.UIElements.Button>().Select(b => "[" + b.text + "]");
                sb.AppendLine("Face Board: " + string.Join(" ", buttons) + " [" + (toggle.value ? "x" : " ") + "] " + toggle.label);
            }
            var camera = Camera.main;
            if (camera != null)
                sb.AppendLine("camera " + camera.transform.position + " looking " + camera.transform.forward + ", focus " + F(camera.focusDistance) + " m");
            var face = Object.FindAnyObjectByType<MHFace>();
            if (face != null)
            {
                var animator = face.GetComponent<Animator>();
                // Any parameter that is neither float nor int is read as a bool and shows as "set"
                // or "-".
                if (animator != null && animator.runtimeAnimatorController != null)
                    sb.AppendLine("animator " + string.Join(", ", animator.parameters.Select(p =>
                        p.name + "=" + (p.type == AnimatorControllerParameterType.Float ? F(animator.GetFloat(p.name))
                            : p.type == AnimatorControllerParameterType.Int ? animator.GetInteger(p.name).ToString(CultureInfo.InvariantCulture)
                            : animator.GetBool(p.name) ? "set" : "-"))));
                sb.AppendLine(Face(face));
            }
            // TrimEnd drops the final line break that AppendLine leaves, so a scene with none of
            // these parts gives "".
            return sb.ToString().TrimEnd();
        }

        // A panel's texts in order; a button's text in brackets.
        static string Labels(Transform panel)
        {
            // A text is bracketed as a button label only when its direct parent holds a Button;
            // more deeply nested texts print bare.
            var texts = panel.GetComponentsInChildren<Text>().Select(t =>
                t.transform.parent != null && t.transform.parent.GetComponent<UnityEngine.UI.Button>() != null ? "[" + t.text + "]" : t.text);
            return string.Join(" | ", texts);
        }

        static string Face(MHFace face)
        {
            var sb = new StringBuilder("face " + face.name + ": LOD " + face.ActiveLod + (face.enableGuiControls ? ", GUI controls on" : ""));
            // Only nonzero GUI controls are listed, so a face at rest shows just its name and LOD.
            for (int i = 0; i < face.GuiControlCount; i++)
                if (face.GetGui(i) != 0f) sb.Append(", " + face.GetGuiName(i) + "=" + F(face.GetGui(i)));
            // Each transform named FACIAL_C_Jaw, the face's own included, adds its local Euler
            // angles.
            foreach (var t in face.GetComponentsInChildren<Transform>())
                if (t.name == "FACIAL_C_Jaw") sb.Append(", jaw " + t.localEulerAngles);
            // The null check on sharedMesh sits in the loop condition, so a renderer without a
            // mesh adds nothing; only nonzero blend shape weights are shown.
            foreach (var smr in face.GetComponentsInChildren<SkinnedMeshRenderer>())
                for (int i = 0; smr.sharedMesh != null && i < smr.sharedMesh.blendShapeCount; i++)
                    if (smr.GetBlendShapeWeight(i) != 0f) sb.Append(", " + smr.sharedMesh.GetBlendShapeName(i) + " " + F(smr.GetBlendShapeWeight(i)));
            return sb.ToString();
        }
    }
}
