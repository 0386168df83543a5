using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
namespace MHBridge
{
    /// <summary>The handle translations of one Face Board for one face.</summary>
    /// <remarks>
    /// A translation is the handle's offset from its rest position. Its coordinate on an axis is the dot product with
    /// axisX or axisY (board x or y when the axis vector is zero), clamped to the axis' source range when the axis is
    /// active and 0 when it is not.
    /// </remarks>
    public sealed class FaceBoardState
    {
        readonly FaceBoardAsset _asset;
        /// <summary>
        /// Coordinates are stored rather than translations, so stored values are already clamped
        /// and projected; GetTranslation rebuilds the vector.
        /// </summary>
        readonly Vector2[] _coords; // per handle: coordinate on its x axis and on its y axis

        public FaceBoardState(FaceBoardAsset asset)
        {
            _asset = asset;
            _coords = new Vector2[asset.controls != null ? asset.controls.Length : 0];
        }

        public FaceBoardAsset Asset => _asset;
        public int Count => _coords.Length;

        public int IndexOf(string handleName)
        {
            for (int i = 0; i < _coords.Length; i++)
                if (_asset.controls[i].name == handleName) return i;
            return -1;
        }

        public Vector2 GetTranslation(int i)
        {
            var c = _asset.controls[i];
            // Example: with default axes and coordinates (0.5, -0.2), the translation is (0.5,
            // -0.2).
            return AxisX(c) * _coords[i].x + AxisY(c) * _coords[i].y;
        }

        public void SetTranslation(int i, Vector2 t)
        {
            var c = _asset.controls[i];
            // An inactive axis stores 0, so the handle cannot move along it.
            _coords[i] = new Vector2(Coordinate(c.x, Vector2.Dot(t, AxisX(c))), Coordinate(c.y, Vector2.Dot(t, AxisY(c))));
        }

        public Vector2 HandlePos(int i) => _asset.controls[i].rest + GetTranslation(i);
        public void SetHandlePos(int i, Vector2 pos) => SetTranslation(i, pos - _asset.controls[i].rest);

        /// <summary>Puts every handle at rest.</summary>
        public void Reset() => System.Array.Clear(_coords, 0, _coords.Length);

        /// <summary>Changes when any translation changes.</summary>
        public int PoseHash()
        {
            unchecked
            {
                int h = 17;
                // An order-sensitive rolling hash over both coordinates of every handle; unchecked
                // lets it wrap on overflow.
                foreach (var c in _coords) h = (h * 31 + c.x.GetHashCode()) * 31 + c.y.GetHashCode();
                return h;
            }
        }

        /// <summary>
        /// Sets the GUI control of every active axis that names one of the face, mapped from the source range to the
        /// destination range; then each link adds its source handle's mapped value, times scale (Offset) or -scale
        /// (Mirror), to its target handle's GUI control. Names the face lacks are skipped.
        /// </summary>
        public void Apply(MHFace face)
        {
            // Every direct value is set before any link runs, so links add onto final direct
            // values whatever the link order.
            for (int i = 0; i < _coords.Length; i++)
            {
                var c = _asset.controls[i];
                SetGui(face, c.x, Mapped(c.x, _coords[i].x));
                SetGui(face, c.y, Mapped(c.y, _coords[i].y));
            }
            if (_asset.links == null) return;
            foreach (var link in _asset.links)
            {
                int from = IndexOf(link.fromControl), to = IndexOf(link.toControl);
                if (from < 0 || to < 0) continue;
                var fc = _asset.controls[from];
                var fromAxis = link.fromAxisY ? fc.y : fc.x;
                // Links from an inactive source axis are skipped.
                if (!fromAxis.active) continue;
                var toAxis = link.toAxisY ? _asset.controls[to].y : _asset.controls[to].x;
                // The target axis need not be active; only its target has to name a GUI control of
                // the face.
                int g = face.IndexOfGuiControl(toAxis.target);
                if (g < 0) continue;
                float v = Mapped(fromAxis, link.fromAxisY ? _coords[from].y : _coords[from].x);
                // Adds to the current value, so several links onto one control sum. Example:
                // mapped 0.4, scale 0.5 and Mirror add -0.2.
                face.SetGui(g, face.GetGui(g) + v * (link.mode == BoardLinkMode.Mirror ? -link.scale : link.scale));
            }
        }

        static void SetGui(MHFace face, BoardAxis axis, float value)
        {
            if (!axis.active) return;
            int g = face.IndexOfGuiControl(axis.target);
            if (g >= 0) face.SetGui(g, value);
        }

        static float Mapped(BoardAxis a, float coord)
            => a.srcMax == a.srcMin ? a.dstMin : a.dstMin + (coord - a.srcMin) / (a.srcMax - a.srcMin) * (a.dstMax - a.dstMin);

        static float Coordinate(BoardAxis a, float v)
            => a.active ? Mathf.Clamp(v, Mathf.Min(a.srcMin, a.srcMax), Mathf.Max(a.srcMin, a.srcMax)) : 0f;

        /// <summary>
        /// A zero axis vector means the board's own x or y.
        /// </summary>
        static Vector2 AxisX(BoardControl c) => c.axisX == Vector2.zero ? new Vector2(1f, 0f) : c.axisX;
        static Vector2 AxisY(BoardControl c) => c.axisY == Vector2.zero ? new Vector2(0f, 1f) : c.axisY;
    }

    /// <summary>The one shared board state per face and board, so the panel, the shot director and the stills move the same handles.</summary>
    public static class FaceBoardStates
    {
        /// <summary>
        /// ConditionalWeakTable does not keep a face alive; its boards go when the face is
        /// collected. Boards are keyed by asset reference.
        /// </summary>
        static readonly ConditionalWeakTable<MHFace, Dictionary<FaceBoardAsset, FaceBoardState>> States = new();

        public static FaceBoardState For(MHFace face, FaceBoardAsset asset)
        {
            if (face == null || asset == null) return null;
            var boards = States.GetOrCreateValue(face);
            // The first request creates a state at rest; later callers share the same instance.
            if (!boards.TryGetValue(asset, out var state)) boards[asset] = state = new FaceBoardState(asset);
            return state;
        }
    }
}
