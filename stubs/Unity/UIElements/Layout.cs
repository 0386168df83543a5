// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// A small subset of flexbox, enough for buttons to get real rectangles, a flexGrow element to fill its
// parent and absolute overlays to sit at their edges:
// - absolute children: left/top/right/bottom/width/height in pixels or percent of the parent's padding
//   box; left+right without width stretches; bottom (or right) without top (or left) anchors to that edge;
//   neither: the content start; no width/height: the content size.
// - relative children flow in flexDirection (Column by default, or Row) with margins; flexGrow shares the
//   leftover main-axis space, flexShrink (default 1) takes back an overflow; justifyContent FlexStart or
//   SpaceBetween; on the cross axis a child stretches unless it has a size or alignItems
//   is not Stretch (then it takes its content size, placed per alignItems).
// - content size: text measures Length * fontSize * 0.55 by fontSize * 1.3 (fontSize inherited, 12 at
//   the root); a container measures its relative children; padding and border widths added; minWidth
//   respected.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UIElements
{
    internal static class Layout
    {
        struct Edges { public float l, t, r, b; }

        internal static void LayoutRoot(VisualElement root, float width, float height, List<VisualElement> changed)
        {
            Place(root, 0f, 0f, width, height, 0f, 0f, width, changed);
        }

        // ---- resolved style: inline, else the control's built-in value, else the initial value ----

        static Length? Len(VisualElement e, Func<IStyle, StyleLength> f)
        {
            var a = f(e.inlineStyle);
            if (a.keyword == StyleKeyword.Undefined) return a.value;
            var b = f(e.sheetStyle);
            if (b.keyword == StyleKeyword.Undefined) return b.value;
            return null;
        }

        static float Flt(VisualElement e, Func<IStyle, StyleFloat> f, float initial)
        {
            var a = f(e.inlineStyle);
            if (a.keyword == StyleKeyword.Undefined) return a.value;
            var b = f(e.sheetStyle);
            return b.keyword == StyleKeyword.Undefined ? b.value : initial;
        }

        static T Enm<T>(VisualElement e, Func<IStyle, StyleEnum<T>> f, T initial) where T : struct, Enum
        {
            var a = f(e.inlineStyle);
            if (a.keyword == StyleKeyword.Undefined) return a.value;
            var b = f(e.sheetStyle);
            return b.keyword == StyleKeyword.Undefined ? b.value : initial;
        }

        // Pixels, or null when unset (or a percent of an unknown size).
        static float? Px(Length? l, float basis)
        {
            if (l == null) return null;
            var v = l.Value;
            if (v.unit == LengthUnit.Percent) return float.IsNaN(basis) ? (float?)null : basis * v.value / 100f;
            return v.value;
        }

        internal static float FontSize(VisualElement e)
        {
            var l = Len(e, s => s.fontSize);
            float inherited = e.parent != null ? FontSize(e.parent) : 12f;
            if (l == null) return inherited;
            return l.Value.unit == LengthUnit.Percent ? inherited * l.Value.value / 100f : l.Value.value;
        }

        static bool IsAbsolute(VisualElement e) => Enm(e, s => s.position, Position.Relative) == Position.Absolute;

        static Edges Border(VisualElement e) => new Edges
        {
            l = Flt(e, s => s.borderLeftWidth, 0f), t = Flt(e, s => s.borderTopWidth, 0f),
            r = Flt(e, s => s.borderRightWidth, 0f), b = Flt(e, s => s.borderBottomWidth, 0f),
        };

        // Percent margins and paddings are of the containing block's width, as in CSS.
        static Edges Padding(VisualElement e, float basisW) => new Edges
        {
            l = Px(Len(e, s => s.paddingLeft), basisW) ?? 0f, t = Px(Len(e, s => s.paddingTop), basisW) ?? 0f,
            r = Px(Len(e, s => s.paddingRight), basisW) ?? 0f, b = Px(Len(e, s => s.paddingBottom), basisW) ?? 0f,
        };

        static Edges Margin(VisualElement e, float basisW) => new Edges
        {
            l = Px(Len(e, s => s.marginLeft), basisW) ?? 0f, t = Px(Len(e, s => s.marginTop), basisW) ?? 0f,
            r = Px(Len(e, s => s.marginRight), basisW) ?? 0f, b = Px(Len(e, s => s.marginBottom), basisW) ?? 0f,
        };

        static float MinW(VisualElement e, float basisW) => Px(Len(e, s => s.minWidth), basisW) ?? 0f;

        // ---- measuring: outer size without margins ----

        static void Measure(VisualElement e, float basisW, float basisH, out float w, out float h)
        {
            var b = Border(e);
            var p = Padding(e, basisW);
            float? ew = Px(Len(e, s => s.width), basisW);
            float? eh = Px(Len(e, s => s.height), basisH);
            float cw = 0f, ch = 0f;
            if (ew == null || eh == null)
            {
                float innerW = ew.HasValue ? Math.Max(0f, ew.Value - b.l - b.r - p.l - p.r) : float.NaN;
                float innerH = eh.HasValue ? Math.Max(0f, eh.Value - b.t - b.b - p.t - p.b) : float.NaN;
                MeasureContent(e, innerW, innerH, out cw, out ch);
            }
            // Only minWidth is applied; maxWidth, minHeight and maxHeight are never read, so they
            // have no effect here, while Unity clamps the layout size to all four.
            w = Math.Max(ew ?? cw + p.l + p.r + b.l + b.r, MinW(e, basisW));
            h = eh ?? ch + p.t + p.b + b.t + b.b;
        }

        static void MeasureContent(VisualElement e, float innerW, float innerH, out float w, out float h)
        {
            if (e is TextElement t && !string.IsNullOrEmpty(t.text))
            {
                float fs = FontSize(e);
                // Unity measures text with the font's glyph metrics; this estimate looks at the
                // character count and font size only, so the same label can come out wider or
                // narrower than in Unity.
                w = t.text.Length * fs * 0.55f;
                h = fs * 1.3f;
                return;
            }
            bool row = Enm(e, s => s.flexDirection, FlexDirection.Column) == FlexDirection.Row;
            float main = 0f, cross = 0f;
            foreach (var c in e.childList)
            {
                if (IsAbsolute(c)) continue;
                var m = Margin(c, innerW);
                Measure(c, innerW, innerH, out float cw, out float chh);
                float ow = cw + m.l + m.r, oh = chh + m.t + m.b;
                if (row) { main += ow; cross = Math.Max(cross, oh); }
                else { main += oh; cross = Math.Max(cross, ow); }
            }
            w = row ? main : cross;
            h = row ? cross : main;
        }

        // ---- placing ----

        static void Place(VisualElement e, float x, float y, float w, float h, float parentWorldX, float parentWorldY,
            float basisW, List<VisualElement> changed)
        {
            w = Math.Max(0f, w);
            h = Math.Max(0f, h);
            var old = e.layoutRect;
            if (!e.laidOut || old.x != x || old.y != y || old.width != w || old.height != h) changed.Add(e);
            e.layoutRect = new Rect(x, y, w, h);
            e.laidOut = true;
            e.worldX = parentWorldX + x;
            e.worldY = parentWorldY + y;

            var b = Border(e);
            var p = Padding(e, basisW);
            e.insetLeft = b.l + p.l; e.insetTop = b.t + p.t;
            e.insetRight = b.r + p.r; e.insetBottom = b.b + p.b;

            // Padding box (absolute children) and content box (flowing children), in e's local space.
            float pbw = Math.Max(0f, w - b.l - b.r), pbh = Math.Max(0f, h - b.t - b.b);
            float cx = b.l + p.l, cy = b.t + p.t;
            float cw = Math.Max(0f, pbw - p.l - p.r), ch = Math.Max(0f, pbh - p.t - p.b);

            Flow(e, cx, cy, cw, ch, changed);
            foreach (var c in e.childList.ToArray())
                if (IsAbsolute(c)) PlaceAbsolute(e, c, b.l, b.t, pbw, pbh, cx, cy, changed);
        }

        static void PlaceAbsolute(VisualElement e, VisualElement c, float ox, float oy, float pw, float ph,
            float cx, float cy, List<VisualElement> changed)
        {
            var m = Margin(c, pw);
            float? l = Px(Len(c, s => s.left), pw), r = Px(Len(c, s => s.right), pw);
            float? t = Px(Len(c, s => s.top), ph), bo = Px(Len(c, s => s.bottom), ph);
            float? ew = Px(Len(c, s => s.width), pw), eh = Px(Len(c, s => s.height), ph);
            float mw = 0f, mh = 0f;
            if ((ew == null && (l == null || r == null)) || (eh == null && (t == null || bo == null)))
                Measure(c, pw, ph, out mw, out mh);

            float w = ew ?? (l != null && r != null ? pw - l.Value - r.Value - m.l - m.r : mw);
            float h = eh ?? (t != null && bo != null ? ph - t.Value - bo.Value - m.t - m.b : mh);
            w = Math.Max(w, MinW(c, pw));

            float x = l != null ? ox + l.Value + m.l : r != null ? ox + pw - r.Value - w - m.r : cx + m.l;
            float y = t != null ? oy + t.Value + m.t : bo != null ? oy + ph - bo.Value - h - m.b : cy + m.t;
            Place(c, x, y, w, h, e.worldX, e.worldY, pw, changed);
        }

        sealed class Item
        {
            public VisualElement e;
            public Edges m;
            public float main, cross, grow, shrink, minMain;
        }

        static void Flow(VisualElement e, float cx, float cy, float cw, float ch, List<VisualElement> changed)
        {
            // Only Row counts as a row: RowReverse falls through to the column layout and
            // ColumnReverse is laid out as a plain column, whereas Unity reverses the order along
            // the matching axis.
            bool row = Enm(e, s => s.flexDirection, FlexDirection.Column) == FlexDirection.Row;
            var justify = Enm(e, s => s.justifyContent, Justify.FlexStart);
            // alignItems is taken from the parent only; a child's alignSelf is never read, while
            // Unity lets alignSelf override it per child.
            var align = Enm(e, s => s.alignItems, Align.Stretch);
            if (align == Align.Auto) align = Align.Stretch;
            float mainAvail = row ? cw : ch, crossAvail = row ? ch : cw;

            var items = new List<Item>();
            float used = 0f, growSum = 0f, shrinkSum = 0f;
            // Neither a child's display nor the parent's flexWrap is read, so children with
            // display None still take space and items never wrap onto a new line, unlike Unity.
            foreach (var c in e.childList)
            {
                if (IsAbsolute(c)) continue;
                var it = new Item { e = c, m = Margin(c, cw) };
                Measure(c, cw, ch, out float mw, out float mh);
                // The measured size serves as the flex basis; a flexBasis style is never read,
                // whereas Unity starts growing and shrinking from it.
                it.main = row ? mw : mh;
                it.minMain = row ? MinW(c, cw) : 0f;
                bool crossSet = Px(Len(c, row ? (Func<IStyle, StyleLength>)(s => s.height) : s => s.width), row ? ch : cw) != null;
                float crossMargins = row ? it.m.t + it.m.b : it.m.l + it.m.r;
                it.cross = !crossSet && align == Align.Stretch
                    ? Math.Max(row ? 0f : MinW(c, cw), crossAvail - crossMargins)
                    : (row ? mh : mw);
                it.grow = Math.Max(0f, Flt(c, s => s.flexGrow, 0f));
                it.shrink = Math.Max(0f, Flt(c, s => s.flexShrink, 1f));
                used += it.main + (row ? it.m.l + it.m.r : it.m.t + it.m.b);
                growSum += it.grow;
                shrinkSum += it.shrink * it.main;
                items.Add(it);
            }
            if (items.Count == 0) return;

            float free = mainAvail - used;
            if (free > 0f && growSum > 0f)
            {
                foreach (var it in items) it.main += free * it.grow / growSum;
                free = 0f;
            }
            else if (free < 0f && shrinkSum > 0f)
            {
                float over = -free;
                foreach (var it in items) it.main = Math.Max(it.minMain, it.main - over * it.shrink * it.main / shrinkSum);
                free = 0f;
            }
            free = Math.Max(0f, free);

            float pos = 0f, gap = 0f;
            // Any justifyContent other than SpaceBetween starts the items at the main-axis start,
            // so Center, FlexEnd and SpaceAround place them as FlexStart does, unlike Unity.
            if (justify == Justify.SpaceBetween && items.Count > 1) gap = free / (items.Count - 1);

            foreach (var it in items)
            {
                float ms = row ? it.m.l : it.m.t, me = row ? it.m.r : it.m.b;
                float cs = row ? it.m.t : it.m.l, ce = row ? it.m.b : it.m.r;
                float mainPos = pos + ms;
                float crossPos;
                switch (align)
                {
                    case Align.FlexEnd: crossPos = crossAvail - it.cross - ce; break;
                    case Align.Center: crossPos = cs + (crossAvail - cs - ce - it.cross) * 0.5f; break;
                    default: crossPos = cs; break;
                }
                if (row) Place(it.e, cx + mainPos, cy + crossPos, it.main, it.cross, e.worldX, e.worldY, cw, changed);
                else Place(it.e, cx + crossPos, cy + mainPos, it.cross, it.main, e.worldX, e.worldY, cw, changed);
                pos += ms + it.main + me + gap;
            }
        }
    }
}
