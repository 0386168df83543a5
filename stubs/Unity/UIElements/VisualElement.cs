// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// A tree of elements with style, class list, queries, callbacks and the rectangles that the stand-in's
// layout (RuntimePanels.Update) gives them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
    }

    public class VisualElement : Focusable
    {
        readonly List<VisualElement> _children = new List<VisualElement>();
        readonly List<string> _classes = new List<string>();
        internal readonly InlineStyle inlineStyle = new InlineStyle();
        // Stand-in for the default style sheet: a control's built-in look, overridden by inline style.
        internal readonly InlineStyle sheetStyle = new InlineStyle();

        // Written by the layout.
        internal Rect layoutRect;
        internal float worldX, worldY;
        internal bool laidOut;
        internal float insetLeft, insetTop, insetRight, insetBottom; // border + padding
        internal bool repaintDirty = true;
        internal bool geometryChanged;
        internal UIDocument document; // set on a UIDocument's root

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style => inlineStyle;
        public PickingMode pickingMode { get; set; } = PickingMode.Position;

        // Called on repaint with a context whose painter2D records what is drawn.
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        // Stand-in only: the painter of this element's last repaint (null before the first one).
        public Painter2D lastRepaint { get; internal set; }

        // Position and size in panel space (top-left origin, pixels).
        public Rect worldBound => new Rect(worldX, worldY, layoutRect.width, layoutRect.height);
        // Local rect inside the border and the padding.
        public Rect contentRect => new Rect(insetLeft, insetTop,
            Math.Max(0f, layoutRect.width - insetLeft - insetRight), Math.Max(0f, layoutRect.height - insetTop - insetBottom));

        public void MarkDirtyRepaint() => repaintDirty = true;

        // ---- hierarchy ----

        public void Add(VisualElement child) => Insert(_children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child == this) throw new ArgumentException("Cannot add an element to itself.");
            for (var a = parent; a != null; a = a.parent)
                if (a == child) throw new ArgumentException("Cannot add an ancestor as a child.");
            if (child.parent == this)
            {
                int old = _children.IndexOf(child);
                _children.RemoveAt(old);
                if (old < index) index--;
            }
            else child.RemoveFromHierarchy();
            index = Math.Max(0, Math.Min(index, _children.Count));
            _children.Insert(index, child);
            child.parent = this;
        }

        public void Remove(VisualElement child)
        {
            if (child == null || child.parent != this) throw new ArgumentException("The element is not a child of this element.");
            child.RemoveFromHierarchy();
        }

        public void RemoveFromHierarchy()
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent = null;
            ForgetLayout(this);
        }

        public void Clear()
        {
            foreach (var c in _children.ToArray()) c.RemoveFromHierarchy();
        }

        public IEnumerable<VisualElement> Children() => _children;

        internal List<VisualElement> childList => _children;

        static void ForgetLayout(VisualElement e)
        {
            // Re-attached elements get a first-layout GeometryChangedEvent again, as on a new panel.
            e.laidOut = false;
            foreach (var c in e._children) ForgetLayout(c);
        }

        // ---- classes ----

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !_classes.Contains(className)) _classes.Add(className);
        }

        public bool ClassListContains(string className) => _classes.Contains(className);

        // ---- queries: first match among the descendants (self excluded), depth first ----

        public T Q<T>(string name = null, string className = null) where T : VisualElement => Find<T>(this, name, className);

        public VisualElement Q(string name = null, string className = null) => Find<VisualElement>(this, name, className);

        static T Find<T>(VisualElement e, string name, string className) where T : VisualElement
        {
            foreach (var c in e._children)
            {
                if (c is T t && (name == null || c.name == name) && (className == null || c.ClassListContains(className))) return t;
                var r = Find<T>(c, name, className);
                if (r != null) return r;
            }
            return null;
        }

        public override string ToString() => GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name) + " " + worldBound;
    }
}
