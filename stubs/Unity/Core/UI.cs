// Stand-in for Unity's uGUI, EventSystem and Input System packages (renders nothing): components
// with fields, as the project's callers use them. The host clicks a Button through its onClick and
// sets the mouse before a frame.
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Button : MonoBehaviour
    {
        public sealed class ButtonClickedEvent : Events.UnityEvent { }
        public bool interactable = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding = new RectOffset();
        public bool childControlHeight, childForceExpandHeight = true;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight = -1f;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }

        // Whether the mouse is over a pickable element of a UI Toolkit panel (panels have a
        // top-left origin; the mouse has a bottom-left one).
        public bool IsPointerOverGameObject()
        {
            var mouse = InputSystem.Mouse.current;
            if (mouse == null) return false;
            var p = mouse.position.ReadValue();
            return RuntimePanels.Pick(new Vector2(p.x, Screen.height - p.y)) != null;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour { }
}

namespace UnityEngine.InputSystem.Controls
{
    // Stand-in only: SetPressed and SetValue are how the host moves the mouse before a frame.
    public sealed class ButtonControl
    {
        bool _pressed, _pressedLastFrame;
        public bool isPressed => _pressed;
        public bool wasPressedThisFrame => _pressed && !_pressedLastFrame;
        public void SetPressed(bool pressed) => _pressed = pressed;
        internal void EndFrame() => _pressedLastFrame = _pressed;
    }

    public sealed class Vector2Control
    {
        Vector2 _value;
        public Vector2 ReadValue() => _value;
        public void SetValue(Vector2 value) => _value = value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Mouse
    {
        public static Mouse current { get; private set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();

        internal static void Reset() => current = new Mouse();

        // The scroll is a per-frame delta; the buttons remember this frame for the next.
        internal void EndFrame()
        {
            leftButton.EndFrame();
            scroll.SetValue(Vector2.zero);
        }
    }
}
