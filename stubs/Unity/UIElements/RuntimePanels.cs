// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// Stand-in only: the host's side of UI Toolkit. The live panels are the enabled UIDocuments; Update lays
// them out at the screen size, sends GeometryChangedEvents and repaints; the Send* calls deliver pointer
// events at panel positions (pixels, top-left origin) using the rectangles of the last Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Layout, GeometryChangedEvent and repaint happen only when Update is called, where Unity's
    /// panels do this every frame on their own.
    /// </summary>
    public static class RuntimePanels
    {
        static readonly List<UIDocument> _documents = new List<UIDocument>();
        internal static readonly Dictionary<int, IEventHandler> captures = new Dictionary<int, IEventHandler>();
        static readonly Dictionary<int, List<VisualElement>> _hovered = new Dictionary<int, List<VisualElement>>();

        internal static void Register(UIDocument doc)
        {
            if (!_documents.Contains(doc)) _documents.Add(doc);
        }

        internal static void Unregister(UIDocument doc) => _documents.Remove(doc);

        // Roots of the live panels, bottom first (sortingOrder ascending, then enabling order).
        static List<VisualElement> Roots()
        {
            var docs = new List<UIDocument>(_documents);
            var order = new Dictionary<UIDocument, int>();
            for (int i = 0; i < docs.Count; i++) order[docs[i]] = i;
            docs.Sort((a, b) => a.sortingOrder != b.sortingOrder ? a.sortingOrder.CompareTo(b.sortingOrder) : order[a].CompareTo(order[b]));
            var roots = new List<VisualElement>();
            foreach (var d in docs) if (d.rootVisualElement != null) roots.Add(d.rootVisualElement);
            return roots;
        }

        // Whether the element is in the tree of a live panel.
        internal static bool IsLive(VisualElement e)
        {
            if (e == null) return false;
            while (e.parent != null) e = e.parent;
            return e.document != null && _documents.Contains(e.document) && e.document.rootVisualElement == e;
        }

        // Lays out every live panel at Screen.width x Screen.height, sends GeometryChangedEvent to each
        // element whose layout rect changed (layout again if handlers changed it, a few times at most),
        // then repaints every element marked dirty or whose geometry changed.
        public static void Update()
        {
            float w = Screen.width, h = Screen.height;
            var changed = new List<VisualElement>();
            for (int pass = 0; pass < 8; pass++)
            {
                changed.Clear();
                foreach (var root in Roots()) Layout.LayoutRoot(root, w, h, changed);
                if (changed.Count == 0) break;
                foreach (var e in changed)
                {
                    e.geometryChanged = true;
                    EventDispatch.Send(new GeometryChangedEvent(), e);
                }
            }

            foreach (var e in new List<VisualElement>(Elements()))
            {
                if (!e.repaintDirty && !e.geometryChanged) continue;
                e.repaintDirty = false;
                e.geometryChanged = false;
                var handlers = e.generateVisualContent;
                if (handlers == null) continue;
                var painter = new Painter2D();
                e.lastRepaint = painter;
                handlers(new MeshGenerationContext(painter));
            }
        }

        // All elements of the live panels, depth first (each root first), bottom panel first.
        public static IEnumerable<VisualElement> Elements()
        {
            foreach (var root in Roots())
                foreach (var e in Walk(root)) yield return e;
        }

        static IEnumerable<VisualElement> Walk(VisualElement e)
        {
            yield return e;
            foreach (var c in e.childList.ToArray())
                foreach (var d in Walk(c)) yield return d;
        }

        // The topmost pickable element under a panel position, or null.
        public static VisualElement Pick(Vector2 panelPosition)
        {
            var roots = Roots();
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                var hit = PickIn(roots[i], panelPosition);
                if (hit != null) return hit;
            }
            return null;
        }

        static VisualElement PickIn(VisualElement e, Vector2 p)
        {
            var children = e.childList;
            for (int i = children.Count - 1; i >= 0; i--) // later siblings are on top
            {
                var hit = PickIn(children[i], p);
                if (hit != null) return hit;
            }
            if (e.pickingMode == PickingMode.Position && e.document == null && e.laidOut && e.worldBound.Contains(p)) return e;
            return null;
        }

        // The host's one pointer: the mouse, pressing its left button.
        public static bool SendPointerDown(Vector2 panelPosition) => SendPointer<PointerDownEvent>(panelPosition, 0, 0);

        public static bool SendPointerMove(Vector2 panelPosition) => SendPointer<PointerMoveEvent>(panelPosition, 0, -1);

        public static bool SendPointerUp(Vector2 panelPosition) => SendPointer<PointerUpEvent>(panelPosition, 0, 0);

        // Down then up at the centre of the element's worldBound.
        public static bool Click(VisualElement e)
        {
            if (e == null) return false;
            var wb = e.worldBound;
            var centre = new Vector2(wb.x + wb.width * 0.5f, wb.y + wb.height * 0.5f);
            bool down = SendPointerDown(centre);
            bool up = SendPointerUp(centre);
            return down || up;
        }

        // Forgets every panel, capture and hover state (a fresh world).
        public static void Reset()
        {
            _documents.Clear();
            captures.Clear();
            _hovered.Clear();
        }

        // The pointer goes to the element capturing it if any (and still live), else to the topmost
        // pickable element under it; it then bubbles. Elements the pointer left get a PointerLeaveEvent
        // first. Returns whether some element received it.
        static bool SendPointer<T>(Vector2 position, int pointerId, int button) where T : PointerEventBase<T>, new()
        {
            var under = Pick(position);
            UpdateHover(under, position, pointerId);

            IEventHandler target = under;
            if (captures.TryGetValue(pointerId, out var holder))
            {
                if (holder is VisualElement ve && !IsLive(ve)) captures.Remove(pointerId);
                else target = holder;
            }
            if (target == null) return false;
            EventDispatch.Send(new T { pointerId = pointerId, button = button, position = position }, target);
            return true;
        }

        /// <summary>
        /// Only leave events are sent here. Unity also sends PointerEnterEvent to the elements the
        /// pointer enters, which this stub never does.
        /// </summary>
        static void UpdateHover(VisualElement under, Vector2 position, int pointerId)
        {
            var now = new List<VisualElement>();
            for (var e = under; e != null; e = e.parent) now.Add(e);
            if (_hovered.TryGetValue(pointerId, out var before))
            {
                foreach (var e in before)
                    if (!now.Contains(e) && IsLive(e))
                        EventDispatch.Send(new PointerLeaveEvent { pointerId = pointerId, button = -1, position = position }, e);
            }
            _hovered[pointerId] = now;
        }
    }
}
