/*
 * A UI Toolkit element that draws a face board and lets the pointer drag its handles. On
 * construction it slices decorations and controls into stretched child layers, and each layer
 * draws its range of shapes with Painter2D after refitting the board extents to its own rect.
 * Handle positions are read from and written to the shared FaceBoardState, so a drag updates the
 * state, repaints only the control layers and raises onChanged. Overlay buttons and the toggle
 * only raise events, and the owner of the element acts on them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
namespace MHBridge
{
    public sealed class FaceBoardElement : VisualElement
    {
        static readonly Color PanelColor = new Color(0.86f, 0.86f, 0.86f, 0.95f);
        static readonly Color PanelBorderColor = new Color(0f, 0f, 0f, 0.45f);
        static readonly Color OverlayTextColor = new Color(0.08f, 0.08f, 0.08f, 1f);
        readonly FaceBoardAsset _asset;
        readonly FaceBoardState _state;
        /// <summary>
        /// UpdateTransform sets both centres; _grabOffset is the handle-minus-pointer distance
        /// taken at press, so the handle keeps its place under the pointer instead of jumping to
        /// it.
        /// </summary>
        Vector2 _boardCenter, _elemCenter, _grabOffset;
        Toggle _guiToggle;
        [Tooltip("Board-space radius used to select the nearest handle when the pointer is outside a handle frame.")]
        public float pickRadius = 0.6f;
        /// <summary>
        /// Pixels per board unit, recomputed before every layer draws.
        /// </summary>
        float _scale = 1f;
        /// <summary>
        /// Indexes into asset.controls; -1 means no handle is dragged or hovered.
        /// </summary>
        int _dragged = -1, _hovered = -1;
        public event Action onChanged;
        public event Action onResetPose;
        public event Action onSavePose;
        public event Action onLoadPose;
        public event Action<bool> onGuiControlsChanged;
        const float Pad = 8f;
        const int MaxLayerPts = 6000;
        const float OverlayFontSize = 22f;
        const float PanelPadX = 12f;
        const float PanelPadY = 8f;
        const float PanelRadius = 6f;
        // Layers are immutable after construction (sliced to MaxLayerPts)
        readonly List<BoardLayer> _controlLayers = new();
        public FaceBoardElement(FaceBoardAsset asset, FaceBoardState state)
        {
            _asset = asset; _state = state;
            // The board itself is the pointer target: layers ignore picking, and the pointer
            // handlers reject events whose target is an overlay child.
            style.flexGrow = 1f; focusable = true; pickingMode = PickingMode.Position;
            style.backgroundColor = new Color(0.55f, 0.55f, 0.55f);
            BuildLayers(); BuildOverlay();
            // The transform depends on the element size, so a resize redraws every layer,
            // including the decoration layers.
            RegisterCallback<GeometryChangedEvent>(_ => RepaintAll());
            // All pointer handling lives on the board, with capture, so a drag that strays off a
            // handle keeps the pointer until it is released.
            RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<PointerMoveEvent>(OnPointerMove);
            RegisterCallback<PointerUpEvent>(OnPointerUp);
            // Leaving the element clears the hover highlight, but only repaints when a handle was
            // lit.
            RegisterCallback<PointerLeaveEvent>(_ => { if (_hovered != -1) { _hovered = -1; RepaintControls(); } });
        }
        public void Refresh() { RepaintControls(); }
        /// <summary>
        /// Without notify, syncing the toggle from the face does not raise onGuiControlsChanged
        /// back to the face.
        /// </summary>
        public void SetGuiControlsEnabled(bool on) => _guiToggle?.SetValueWithoutNotify(on);

        void BuildOverlay()
        {
            // Absolute row along the bottom edge: space-between puts Reset on the left and the
            // toggle panel on the right, and ignoring picking lets the empty middle pass presses
            // through to the board.
            var bottomRow = new VisualElement();
            bottomRow.style.position = Position.Absolute;
            bottomRow.style.left = 0f;
            bottomRow.style.right = 0f;
            bottomRow.style.bottom = 0f;
            bottomRow.style.flexDirection = FlexDirection.Row;
            bottomRow.style.justifyContent = Justify.SpaceBetween;
            bottomRow.style.alignItems = Align.FlexEnd;
            bottomRow.pickingMode = PickingMode.Ignore;

            var reset = OverlayButton("Reset Pose", () => onResetPose?.Invoke());
            reset.style.marginLeft = Pad;
            reset.style.marginBottom = Pad;
            bottomRow.Add(reset);

            _guiToggle = new Toggle("Control face from GUI");
            _guiToggle.style.color = OverlayTextColor;
            // Inside the panel, the panel supplies the edge, so clear the toggle's own margins.
            _guiToggle.style.marginLeft = _guiToggle.style.marginRight = _guiToggle.style.marginTop = _guiToggle.style.marginBottom = 0f;
            // When off, the face ignores the board.
            _guiToggle.RegisterValueChangedCallback(e => onGuiControlsChanged?.Invoke(e.newValue));
            // Size the label and the checkbox square to the overlay font.
            var label = _guiToggle.Q<Label>();
            if (label != null)
            {
                label.style.minWidth = 0f;
                label.style.marginRight = Pad;
                label.style.fontSize = OverlayFontSize;
            }
            // The checkmark box is found by its USS class name and sized to match the label font.
            var checkmark = _guiToggle.Q(null, Toggle.checkmarkUssClassName);
            if (checkmark != null) { checkmark.style.width = OverlayFontSize; checkmark.style.height = OverlayFontSize; }
            var toggleWrap = new VisualElement { style = { marginRight = Pad, marginBottom = Pad } };
            StylePanel(toggleWrap);
            toggleWrap.Add(_guiToggle);
            bottomRow.Add(toggleWrap);
            Add(bottomRow);

            // Save and Load buttons are added only when FileDialogs reports support; the bottom
            // row is built either way.
            if (!FileDialogs.IsSupported) return;
            var pose = new VisualElement();
            pose.style.position = Position.Absolute;
            pose.style.top = Pad;
            pose.style.right = Pad;
            pose.style.alignItems = Align.Stretch;
            pose.pickingMode = PickingMode.Ignore;
            var save = OverlayButton("Save Pose", () => onSavePose?.Invoke());
            save.style.marginBottom = Pad;
            pose.Add(save);
            pose.Add(OverlayButton("Load Pose", () => onLoadPose?.Invoke()));
            Add(pose);
        }
        static Button OverlayButton(string text, Action click)
        {
            var b = new Button(click) { text = text };
            StylePanel(b);
            // Margins cleared because the caller supplies the edge insets.
            b.style.fontSize = OverlayFontSize;
            b.style.color = OverlayTextColor;
            b.style.marginLeft = b.style.marginRight = b.style.marginTop = b.style.marginBottom = 0f;
            return b;
        }
        static void StylePanel(VisualElement e)
        {
            e.style.backgroundColor = PanelColor;
            e.style.flexGrow = 0f;
            e.style.flexShrink = 0f;
            e.style.paddingLeft = e.style.paddingRight = PanelPadX;
            e.style.paddingTop = e.style.paddingBottom = PanelPadY;
            e.style.borderTopLeftRadius = e.style.borderTopRightRadius = e.style.borderBottomLeftRadius = e.style.borderBottomRightRadius = PanelRadius;
            e.style.borderLeftWidth = e.style.borderRightWidth = e.style.borderTopWidth = e.style.borderBottomWidth = 1f;
            e.style.borderLeftColor = e.style.borderRightColor = e.style.borderTopColor = e.style.borderBottomColor = PanelBorderColor;
        }
        // Decorations and controls live in separate layers: a repaint on value change touches the
        // control layers only, and the decoration layers keep their cache. Each array is sliced into
        // layers of at most MaxLayerPts points; a shape is never split across layers.
        void BuildLayers()
        {
            BuildSlices(_asset?.decorations, controls: false);
            BuildSlices(_asset?.controls, controls: true);
        }
        /// <summary>
        /// Example with MaxLayerPts 6000 and shapes of 4000, 3000 and 500 points: at the second
        /// shape 4000+3000 exceeds the limit, so layer [0,1) is closed; the rest totals 3500,
        /// giving layer [1,3). A null shape counts as zero points.
        /// </summary>
        void BuildSlices(BoardShape[] arr, bool controls)
        {
            if (arr == null || arr.Length == 0) return;
            int from = 0, pts = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                int n = PointCount(arr[i]);
                // The i > from guard keeps layers from being empty, so one shape with more than
                // MaxLayerPts points gets a layer of its own.
                if (i > from && pts + n > MaxLayerPts)
                {
                    AddLayer(controls, from, i);
                    from = i;
                    pts = 0;
                }
                pts += n;
            }
            // Closes the remaining range; the early return above guarantees it holds at least one
            // shape.
            AddLayer(controls, from, arr.Length);
        }

        void AddLayer(bool controls, int from, int to)
        {
            var layer = new BoardLayer(this, controls, from, to);
            Add(layer);
            // Only control layers are tracked, so RepaintControls leaves decoration layers with
            // their cached meshes.
            if (controls) _controlLayers.Add(layer);
        }

        static int PointCount(BoardShape s)
        {
            int n = 0;
            if (s?.contours != null) foreach (var c in s.contours) if (c?.pts != null) n += c.pts.Length;
            return n;
        }
        void RepaintControls() { foreach (var l in _controlLayers) l.MarkDirtyRepaint(); }
        void RepaintAll() { foreach (VisualElement child in Children()) child.MarkDirtyRepaint(); }
        /// <summary>
        /// Uniform scale fitting the extents inside the rect less Pad on each side, with centres
        /// aligned. Example: extents 10 by 20 in a 216 by 416 rect give min(200/10, 400/20) = 20.
        /// Zero-size extents are clamped to 1e-4, and a non-positive or infinite scale, as in a
        /// rect narrower than 16 pixels, falls back to 1.
        /// </summary>
        void UpdateTransform(Rect r)
        {
            var mn = _asset.extentsMin; var mx = _asset.extentsMax;
            float bw = Mathf.Max(1e-4f, mx.x - mn.x), bh = Mathf.Max(1e-4f, mx.y - mn.y);
            _scale = Mathf.Min((r.width - 2 * Pad) / bw, (r.height - 2 * Pad) / bh);
            if (_scale <= 0f || float.IsInfinity(_scale)) _scale = 1f;
            _boardCenter = (mn + mx) * 0.5f;
            _elemCenter = new Vector2(r.width * 0.5f, r.height * 0.5f);
        }
        /// <summary>
        /// Board y points up and pixel y points down, hence the negation; ToBoard is the exact
        /// inverse. Example: board centre (0,0), element centre (100,100), scale 20 maps board
        /// (1,2) to pixel (120,60).
        /// </summary>
        Vector2 ToPx(Vector2 b) => _elemCenter + new Vector2((b.x - _boardCenter.x) * _scale, -(b.y - _boardCenter.y) * _scale);
        Vector2 ToBoard(Vector2 p) => _boardCenter + new Vector2((p.x - _elemCenter.x) / _scale, -(p.y - _elemCenter.y) / _scale);
        /// <summary>
        /// Draws shapes in the half-open range [from, to) of either array.
        /// </summary>
        void DrawSlice(Painter2D p, bool controls, int from, int to)
        {
            if (controls)
            {
                for (int i = from; i < to; i++)
                {
                    var c = _asset.controls[i];
                    // A control is drawn moved by its handle's displacement from rest; only a
                    // hovered control that drives something is lightened.
                    var tint = i == _hovered && c.DrivesAnything ? Lighten(c.color) : c.color;
                    EmitShape(p, c, _state.HandlePos(i) - c.rest, tint);
                }
            }
            else
            {
                for (int i = from; i < to; i++)
                    EmitShape(p, _asset.decorations[i], Vector2.zero, _asset.decorations[i].color);
            }
        }
        void EmitShape(Painter2D p, BoardShape s, Vector2 boardOffset, Color32 tint)
        {
            if (s.contours == null || s.contours.Length == 0) return;
            var origin = s.rest + boardOffset; // board-space translation; ToPx flips y
            p.fillColor = tint;
            // Contours sharing a group bake as one path (one winding-number composite), so cut outs
            // drawn over slabs punch through; ungrouped contours composite among themselves.
            int group = int.MinValue; bool open = false;
            foreach (var c in s.contours)
            {
                var pts = c.pts;
                // A contour with fewer than three points is skipped and does not change the
                // current group.
                if (pts == null || pts.Length < 3) continue; // degenerate subpath
                // A change of group fills the path built so far and starts a new one; the
                // int.MinValue sentinel makes the first usable contour open a path for any other
                // group value.
                if (c.group != group) { if (open) p.Fill(FillRule.NonZero); p.BeginPath(); group = c.group; open = true; }
                p.MoveTo(ToPx(origin + pts[0]));
                for (int i = 1; i < pts.Length; i++) p.LineTo(ToPx(origin + pts[i]));
                p.ClosePath();
            }
            // Fills the last path, which the loop leaves unfilled.
            if (open) p.Fill(FillRule.NonZero);
        }
        /// <summary>
        /// Moves each colour channel 35% of the way to 255 and keeps alpha; for example, r = 100
        /// becomes 100 + 155 × 0.35 = 154.25, stored as 154.
        /// </summary>
        static Color32 Lighten(Color32 c) => new Color32(
            (byte)(c.r + (255 - c.r) * 0.35f), (byte)(c.g + (255 - c.g) * 0.35f), (byte)(c.b + (255 - c.b) * 0.35f), c.a);
        void OnPointerDown(PointerDownEvent e)
        {
            // Presses on overlay buttons or the toggle have those as target and are left to them.
            if (e.target != this) return;
            var b = ToBoard(e.localPosition);
            int i = Pick(b);
            if (i < 0) return;
            _dragged = i; _grabOffset = _state.HandlePos(i) - b;
            // Capture keeps move and up events coming to the board even when the pointer leaves it
            // mid-drag.
            this.CapturePointer(e.pointerId);
            e.StopPropagation();
        }
        void OnPointerMove(PointerMoveEvent e)
        {
            if (e.target != this) return;
            var b = ToBoard(e.localPosition);
            // While dragging, the handle follows the pointer plus the grab offset; hover tracking
            // is suspended until release.
            if (_dragged >= 0) { _state.SetHandlePos(_dragged, b + _grabOffset); RepaintControls(); onChanged?.Invoke(); e.StopPropagation(); return; }
            int h = Pick(b);
            if (h != _hovered) { _hovered = h; RepaintControls(); }
        }
        void OnPointerUp(PointerUpEvent e)
        {
            // No target check here, so a release anywhere while captured ends the drag.
            if (_dragged < 0) return;
            _dragged = -1;
            this.ReleasePointer(e.pointerId);
            e.StopPropagation();
        }
        /// <summary>
        /// Returns the index of the control to grab, or -1. The first pass looks only at hit
        /// frames; the second pass runs only when no frame contains the point.
        /// </summary>
        int Pick(Vector2 board)
        {
            var controls = _asset.controls;
            if (controls == null) return -1;
            // Inside a handle frame: the nearest handle among all frames containing the press.
            int best = -1; float bestD = float.MaxValue;
            for (int i = 0; i < controls.Length; i++)
            {
                var c = controls[i];
                if (!c.DrivesAnything) continue;
                var pos = _state.HandlePos(i);
                var frame = new Rect(c.frame.position + (pos - c.rest), c.frame.size);
                if (!frame.Contains(board)) continue;
                // Among overlapping frames, the handle whose position is nearest the point wins,
                // by squared distance.
                float d = (pos - board).sqrMagnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            // If no frame matched, bestD is still float.MaxValue here, so the radius test alone
            // decides the second pass.
            if (best >= 0 || pickRadius <= 0f) return best;
            // Near a handle: nearest within pickRadius.
            float r2 = pickRadius * pickRadius;
            for (int i = 0; i < controls.Length; i++)
            {
                if (!controls[i].DrivesAnything) continue;
                float d = (_state.HandlePos(i) - board).sqrMagnitude;
                if (d < bestD && d <= r2) { bestD = d; best = i; }
            }
            return best;
        }
        /// <summary>
        /// A non-pickable child stretched over the board that draws one slice of shapes whenever it
        /// is repainted.
        /// </summary>
        sealed class BoardLayer : VisualElement
        {
            readonly FaceBoardElement _owner;
            readonly bool _controls;
            readonly int _from, _to;
            public BoardLayer(FaceBoardElement owner, bool controls, int from, int to)
            {
                _owner = owner; _controls = controls; _from = from; _to = to;
                pickingMode = PickingMode.Ignore;
                style.position = Position.Absolute; style.left = style.top = style.right = style.bottom = 0f;
                generateVisualContent += OnGenerate;
            }
            void OnGenerate(MeshGenerationContext mgc)
            {
                // Each layer recomputes the transform from its own rect; all layers fill the
                // board, so they arrive at the same values.
                _owner.UpdateTransform(contentRect);
                _owner.DrawSlice(mgc.painter2D, _controls, _from, _to);
            }
        }
    }
}
