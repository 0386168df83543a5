// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// Text measures roughly text.Length * fontSize * 0.55 wide and fontSize * 1.3 high in the layout.
using System;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set { _text = value ?? string.Empty; MarkDirtyRepaint(); }
        }
    }

    public class Label : TextElement
    {
        public static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty) { }

        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public static readonly string ussClassName = "unity-button";

        public event Action clicked;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            focusable = true;
            clicked += clickEvent;
            // Built-in look (inline style overrides it).
            sheetStyle.paddingLeft = sheetStyle.paddingRight = 6f;
            sheetStyle.paddingTop = sheetStyle.paddingBottom = 2f;
            sheetStyle.marginLeft = sheetStyle.marginRight = sheetStyle.marginTop = sheetStyle.marginBottom = 2f;
            sheetStyle.borderLeftWidth = sheetStyle.borderRightWidth = sheetStyle.borderTopWidth = sheetStyle.borderBottomWidth = 1f;
            ClickTracker.Attach(this, () => clicked?.Invoke());
        }
    }

    public class Toggle : VisualElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-toggle";
        public static readonly string labelUssClassName = "unity-toggle__label";
        public static readonly string inputUssClassName = "unity-toggle__input";
        public static readonly string checkmarkUssClassName = "unity-toggle__checkmark";

        readonly Label _labelElement;
        readonly VisualElement _input;
        readonly VisualElement _checkmark;
        string _label;
        bool _value;

        public Toggle() : this(null) { }

        // Children: a Label (while the label text is not empty), then the input holding the checkmark.
        public Toggle(string label)
        {
            AddToClassList(ussClassName);
            focusable = true;
            sheetStyle.flexDirection = FlexDirection.Row;
            sheetStyle.alignItems = Align.Center;
            sheetStyle.marginLeft = sheetStyle.marginRight = 3f;
            sheetStyle.marginTop = sheetStyle.marginBottom = 1f;

            _labelElement = new Label();
            _labelElement.AddToClassList(labelUssClassName);

            _input = new VisualElement();
            _input.AddToClassList(inputUssClassName);
            _input.sheetStyle.flexDirection = FlexDirection.Row;
            _input.sheetStyle.alignItems = Align.Center;

            _checkmark = new VisualElement();
            _checkmark.AddToClassList(checkmarkUssClassName);
            _checkmark.sheetStyle.width = 16f;
            _checkmark.sheetStyle.height = 16f;
            _input.Add(_checkmark);
            Add(_input);

            this.label = label;
            // Only a left pointer click flips the value here; Unity's Toggle also flips on a
            // submit from the keyboard.
            ClickTracker.Attach(this, () => value = !value);
        }

        public string label
        {
            get => _label;
            set
            {
                _label = value;
                _labelElement.text = value;
                if (string.IsNullOrEmpty(value)) _labelElement.RemoveFromHierarchy();
                else if (_labelElement.parent != this) Insert(0, _labelElement);
            }
        }

        public bool value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                SetValueWithoutNotify(value);
                // The change event is sent even when the toggle is on no panel, and it carries no
                // previousValue; Unity sends it only from a toggle attached to a panel and fills
                // both values.
                EventDispatch.Send(new ChangeEvent<bool> { newValue = value }, this);
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            if (_value == newValue) return;
            _value = newValue;
            MarkDirtyRepaint();
            _checkmark.MarkDirtyRepaint();
        }
    }

    // A click: pointer down (left button) on the element or a descendant, which captures the pointer,
    // then pointer up while over the element.
    internal sealed class ClickTracker
    {
        readonly VisualElement _owner;
        readonly Action _action;
        int _pointerId = -1;

        ClickTracker(VisualElement owner, Action action)
        {
            _owner = owner;
            _action = action;
        }

        internal static void Attach(VisualElement owner, Action action)
        {
            var t = new ClickTracker(owner, action);
            owner.RegisterCallback<PointerDownEvent>(t.OnDown);
            owner.RegisterCallback<PointerUpEvent>(t.OnUp);
        }

        void OnDown(PointerDownEvent e)
        {
            if (e.button != 0) return;
            _pointerId = e.pointerId;
            _owner.CapturePointer(e.pointerId);
            e.StopPropagation();
        }

        void OnUp(PointerUpEvent e)
        {
            if (e.pointerId != _pointerId || e.button != 0) return;
            _pointerId = -1;
            bool held = _owner.HasPointerCapture(e.pointerId);
            _owner.ReleasePointer(e.pointerId);
            e.StopPropagation();
            if (held && _owner.worldBound.Contains(e.position)) _action();
        }
    }
}
