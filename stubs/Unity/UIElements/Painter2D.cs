// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// The painter draws nothing: it records each filled path (color, fill rule, closed subpaths in the
// element's local pixels) so that a host or a test can find where a shape was drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public enum FillRule { NonZero, OddEven }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(Painter2D painter)
        {
            painter2D = painter;
        }

        public Painter2D painter2D { get; }
    }

    public class Painter2D
    {
        readonly List<RecordedFill> _fills = new List<RecordedFill>();
        readonly List<List<Vector2>> _subpaths = new List<List<Vector2>>();
        List<Vector2> _current;       // open subpath, or null
        Vector2? _closedStart;        // after ClosePath, the next LineTo starts here

        public Color fillColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        // Stand-in only: one entry per Fill call, in order.
        public IReadOnlyList<RecordedFill> fills => _fills;

        public void BeginPath()
        {
            _subpaths.Clear();
            _current = null;
            _closedStart = null;
        }

        public void MoveTo(Vector2 pos)
        {
            _current = new List<Vector2> { pos };
            _subpaths.Add(_current);
            _closedStart = null;
        }

        public void LineTo(Vector2 pos)
        {
            if (_current == null)
            {
                MoveTo(_closedStart ?? pos);
                if (_current[0].Equals(pos)) return;
            }
            _current.Add(pos);
        }

        public void ClosePath()
        {
            if (_current == null) return;
            _closedStart = _current[0];
            _current = null;
        }

        // Fills the current path (every subpath closed implicitly); the path stays until BeginPath.
        public void Fill(FillRule fillRule = FillRule.NonZero)
        {
            var copy = new List<IReadOnlyList<Vector2>>();
            foreach (var sp in _subpaths) if (sp.Count > 0) copy.Add(sp.ToArray());
            _fills.Add(new RecordedFill(fillColor, fillRule, copy));
        }
    }

    // Stand-in only: one filled path recorded by Painter2D.
    public sealed class RecordedFill
    {
        internal RecordedFill(Color color, FillRule fillRule, IReadOnlyList<IReadOnlyList<Vector2>> subpaths)
        {
            this.color = color;
            this.fillRule = fillRule;
            this.subpaths = subpaths;
        }

        public Color color { get; }
        public FillRule fillRule { get; }
        // Closed subpaths, each a list of points in the element's local pixels.
        public IReadOnlyList<IReadOnlyList<Vector2>> subpaths { get; }

        // Bounding box of all the points (zero rect when there are none).
        public Rect bounds
        {
            get
            {
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                foreach (var sp in subpaths)
                    foreach (var p in sp)
                    {
                        x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
                        x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
                    }
                return x0 > x1 ? new Rect(0f, 0f, 0f, 0f) : new Rect(x0, y0, x1 - x0, y1 - y0);
            }
        }

        // Whether a local point is inside the filled area under this fill's rule.
        public bool Contains(Vector2 point)
        {
            int winding = 0;
            foreach (var sp in subpaths)
            {
                int n = sp.Count;
                if (n < 3) continue;
                for (int i = 0; i < n; i++)
                {
                    Vector2 a = sp[i], b = sp[(i + 1) % n];
                    float side = (b.x - a.x) * (point.y - a.y) - (point.x - a.x) * (b.y - a.y);
                    if (a.y <= point.y) { if (b.y > point.y && side > 0f) winding++; }
                    else if (b.y <= point.y && side < 0f) winding--;
                }
            }
            return fillRule == FillRule.NonZero ? winding != 0 : (winding & 1) != 0;
        }
    }
}
