/*
 * Builds the shared IMGUI look for the menu: C holds the colour palette parsed from hex strings,
 * and Theme turns it into GUIStyles backed by generated textures, plus a few custom-drawn
 * controls. Init must run before any style is used, since every style field is null until then,
 * and ApplySkin then copies the scrollbar and slider styles onto the active GUI.skin. Textures
 * come from Rounded, which caches each radius, fill and border combination so styles asking for
 * the same one share a texture. The helper controls are GUILayout calls meant to run inside an
 * OnGUI pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LoserCheats
{
    internal static class C
    {
        /// <summary>
        /// Prefixes "#" for the parser, and the alpha argument always replaces whatever alpha the
        /// parsed colour had.
        /// </summary>
        public static Color Hex(string h, float a = 1f) { ColorUtility.TryParseHtmlString("#" + h, out var c); c.a = a; return c; }

        // Slate + a single muted teal. Red is reserved for "this deletes data", not a brand colour.
        public static readonly Color Bg = Hex("15181D", 0.94f);
        public static readonly Color Side = Hex("1A1E24", 0.96f);
        public static readonly Color Card = Hex("21262D", 1f);
        public static readonly Color CardEdge = Hex("2C333C", 1f);
        public static readonly Color Btn = Hex("2B313A", 1f);
        public static readonly Color BtnHover = Hex("353D47", 1f);
        public static readonly Color BtnDown = Hex("232930", 1f);
        public static readonly Color Field = Hex("0F1216", 1f);
        public static readonly Color Text = Hex("E6E9ED", 1f);
        public static readonly Color Muted = Hex("8A939E", 1f);
        public static readonly Color Accent = Hex("3DD6C4", 1f);
        public static readonly Color AccentHover = Hex("5EE3D3", 1f);
        public static readonly Color AccentDim = Hex("3DD6C4", 0.16f);
        public static readonly Color OnAccent = Hex("0E1A19", 1f);
        public static readonly Color Track = Hex("323943", 1f);
        public static readonly Color Danger = Hex("E5675F", 1f);
        public static readonly Color DangerBg = Hex("3A2427", 1f);
        public static readonly Color DangerHover = Hex("4A2C30", 1f);
        public static readonly Color Warn = Hex("E8B85C", 1f);
    }

    /// <summary>
    /// One place for the look. Everything the menu draws goes through these styles; if it reads wrong, fix it
    /// here once and every tab follows. Textures are generated once and cached.
    /// </summary>
    internal static class Theme
    {
        /// <summary>
        /// Set at the end of Init so later calls return early instead of rebuilding the font and
        /// textures.
        /// </summary>
        public static bool Ready;
        public static Font Font;

        public static GUIStyle Window, Sidebar, Card;
        public static GUIStyle H1, H2, Label, Muted, Small, Value;
        public static GUIStyle Button, Accent, Danger, DangerSolid;
        public static GUIStyle Tab, TabActive;
        public static GUIStyle Chip, ChipOn;
        public static GUIStyle Field;
        public static GUIStyle BarFill, BarTrack;
        public static GUIStyle SwitchTrackOn, SwitchTrackOff;
        public static GUIStyle Toast;
        public static GUIStyle Close;
        public static GUIStyle ScrollV, ScrollThumb, Slider, SliderThumb;
        public static GUIStyle Empty;
        public static Texture2D Knob, Pixel, AccentPixel;

        /// <summary>
        /// Keyed by radius, fill, edge colour and edge width joined as text; entries stay for the
        /// whole session.
        /// </summary>
        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        public static void Init()
        {
            if (Ready) return;
            // Asks the OS for the first of these fonts that is available, at size 16; each style
            // sets its own fontSize on top.
            Font = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Segoe UI Variable", "Arial" }, 16);
            Pixel = Solid(Color.white);
            AccentPixel = Solid(C.Accent);
            // Circle(22) becomes Rounded(11), a 24-pixel texture, because Rounded makes 2r+2
            // pixels per side.
            Knob = Circle(22, Color.white);

            Window = Box(Rounded(14, C.Bg, C.Hex("2A3038"), 1), 0);
            Sidebar = Box(Rounded(12, C.Side, Color.clear, 0), 10);
            Card = Box(Rounded(10, C.Card, C.CardEdge, 1), 14);
            // Cards get a 10-pixel bottom margin so stacked cards keep a gap between them.
            Card.margin = new RectOffset(0, 0, 0, 10);

            Label = TextStyle(15, C.Text); Label.wordWrap = true;
            Muted = TextStyle(13, C.Muted); Muted.wordWrap = true;
            Small = TextStyle(12, C.Muted);
            Value = TextStyle(15, C.Text); Value.alignment = TextAnchor.MiddleRight; Value.fontStyle = FontStyle.Bold;
            H1 = TextStyle(20, C.Text); H1.fontStyle = FontStyle.Bold;
            H2 = TextStyle(14, C.Accent); H2.fontStyle = FontStyle.Bold; H2.margin = new RectOffset(0, 0, 0, 8);

            Button = Btn(C.Btn, C.BtnHover, C.BtnDown, C.Text, C.Text);
            Accent = Btn(C.Accent, C.AccentHover, C.Hex("2FB8A8"), C.OnAccent, C.OnAccent); Accent.fontStyle = FontStyle.Bold;
            Danger = Btn(C.DangerBg, C.DangerHover, C.DangerBg, C.Danger, C.Danger);
            DangerSolid = Btn(C.Danger, C.Hex("EE7F78"), C.Hex("C9534C"), Color.white, Color.white); DangerSolid.fontStyle = FontStyle.Bold;

            Tab = Btn(Color.clear, C.Hex("242A31"), C.Hex("242A31"), C.Muted, C.Text);
            Tab.alignment = TextAnchor.MiddleLeft; Tab.padding = new RectOffset(16, 10, 10, 10);
            Tab.fixedHeight = 40; Tab.margin = new RectOffset(0, 0, 2, 2); Tab.border = new RectOffset(8, 8, 8, 8);
            // TabActive copies Tab and overrides only the normal and hover looks, so size, padding
            // and the pressed state stay identical.
            TabActive = new GUIStyle(Tab);
            TabActive.normal.background = TabActive.hover.background = Rounded(8, C.AccentDim, Color.clear, 0);
            TabActive.normal.textColor = TabActive.hover.textColor = C.Accent;
            TabActive.fontStyle = FontStyle.Bold;

            Chip = Btn(C.Btn, C.BtnHover, C.BtnDown, C.Muted, C.Text);
            Chip.fontSize = 13; Chip.padding = new RectOffset(10, 10, 6, 6); Chip.margin = new RectOffset(3, 3, 3, 3);
            ChipOn = new GUIStyle(Chip);
            ChipOn.normal.background = ChipOn.hover.background = Rounded(6, C.AccentDim, C.Accent, 1);
            ChipOn.normal.textColor = ChipOn.hover.textColor = C.Accent;

            Field = new GUIStyle { font = Font, fontSize = 15, padding = new RectOffset(10, 10, 7, 7), margin = new RectOffset(4, 4, 4, 4) };
            // The 6-pixel border matches the 6-pixel radius of the field textures so the corners
            // are not stretched.
            Field.border = new RectOffset(6, 6, 6, 6);
            Field.fixedHeight = 36;
            Field.normal.background = Rounded(6, C.Field, C.CardEdge, 1);
            Field.focused.background = Rounded(6, C.Field, C.Accent, 1);
            Field.normal.textColor = Field.focused.textColor = Field.hover.textColor = C.Text;
            // Hover reuses the normal texture so the field does not change under the mouse; only
            // focus swaps the edge colour.
            Field.hover.background = Field.normal.background;
            Field.clipping = TextClipping.Overflow;

            BarTrack = Box(Rounded(4, C.Track, Color.clear, 0), 0);
            // The fill texture is white so callers can tint it with GUI.color.
            BarFill = Box(Rounded(4, Color.white, Color.clear, 0), 0);

            SwitchTrackOn = Box(Rounded(11, C.Accent, Color.clear, 0), 0);
            SwitchTrackOff = Box(Rounded(11, C.Track, Color.clear, 0), 0);

            Toast = Box(Rounded(10, C.Hex("1E2329", 0.97f), C.Accent, 1), 0);
            Toast.font = Font; Toast.fontSize = 14; Toast.normal.textColor = C.Text;
            Toast.padding = new RectOffset(16, 16, 10, 10); Toast.alignment = TextAnchor.MiddleLeft;

            Close = Btn(Color.clear, C.DangerBg, C.DangerBg, C.Muted, C.Danger);
            Close.fontSize = 18; Close.padding = new RectOffset(0, 0, 0, 2);

            ScrollV = new GUIStyle { fixedWidth = 6, margin = new RectOffset(6, 0, 0, 0), border = new RectOffset(3, 3, 3, 3) };
            ScrollV.normal.background = Rounded(3, C.Hex("ffffff", 0.04f), Color.clear, 0);
            ScrollThumb = new GUIStyle { fixedWidth = 6, border = new RectOffset(3, 3, 3, 3) };
            ScrollThumb.normal.background = Rounded(3, C.Hex("ffffff", 0.22f), Color.clear, 0);
            Slider = new GUIStyle { fixedHeight = 6, margin = new RectOffset(4, 4, 12, 12), border = new RectOffset(3, 3, 3, 3) };
            Slider.normal.background = Rounded(3, C.Track, Color.clear, 0);
            // The -6 top margin centres the 18-pixel thumb on the 6-pixel track, since (18 - 6) /
            // 2 = 6.
            SliderThumb = new GUIStyle { fixedWidth = 18, fixedHeight = 18, margin = new RectOffset(0, 0, -6, 0) };
            SliderThumb.normal.background = SliderThumb.hover.background = SliderThumb.active.background = Circle(18, C.Accent);

            Empty = new GUIStyle();
            // Set last, so an exception part-way through leaves Ready false and the next call runs
            // Init again.
            Ready = true;
        }

        // The skin supplies the scrollbar and slider styles the layout calls ask for; without these they fall back
        // to the default IMGUI skin.
        public static void ApplySkin()
        {
            // GUI.skin can only be reached during OnGUI, and the styles assigned here are null
            // until Init has run.
            var sk = GUI.skin;
            sk.verticalScrollbar = ScrollV;
            sk.verticalScrollbarThumb = ScrollThumb;
            // A zero-sized style hides the scrollbar's up and down arrow buttons.
            var blank = new GUIStyle { fixedHeight = 0, fixedWidth = 0 };
            sk.verticalScrollbarDownButton = sk.verticalScrollbarUpButton = blank;
            sk.horizontalSlider = Slider;
            sk.horizontalSliderThumb = SliderThumb;
            sk.settings.cursorColor = C.Accent;
            sk.settings.selectionColor = C.Hex("3DD6C4", 0.35f);
        }

        /// <summary>
        /// Rich text is on, so label strings may carry markup tags such as bold or colour.
        /// </summary>
        static GUIStyle TextStyle(int size, Color col) => new GUIStyle
        {
            font = Font,
            fontSize = size,
            richText = true,
            padding = new RectOffset(2, 2, 3, 3),
            margin = new RectOffset(2, 2, 2, 2),
            normal = { textColor = col }
        };

        static GUIStyle Box(Texture2D tex, int pad)
        {
            // Rounded textures are 2r+2 pixels wide, so b equals the radius: a radius-10 card
            // texture is 22 pixels with 10-pixel borders, leaving a 2-pixel middle that stretches.
            int b = (tex.width - 2) / 2;
            return new GUIStyle { border = new RectOffset(b, b, b, b), padding = new RectOffset(pad, pad, pad, pad), normal = { background = tex } };
        }

        /// <summary>
        /// Each state gets its own radius-6 texture; the 6-pixel border slices its corners and
        /// fixedHeight 34 keeps every button the same height.
        /// </summary>
        static GUIStyle Btn(Color n, Color h, Color a, Color txt, Color txtHover) => new GUIStyle
        {
            font = Font,
            fontSize = 14,
            alignment = TextAnchor.MiddleCenter,
            padding = new RectOffset(14, 14, 8, 8),
            margin = new RectOffset(4, 4, 4, 4),
            border = new RectOffset(6, 6, 6, 6),
            fixedHeight = 34,
            normal = { background = Rounded(6, n, Color.clear, 0), textColor = txt },
            hover = { background = Rounded(6, h, Color.clear, 0), textColor = txtHover },
            active = { background = Rounded(6, a, Color.clear, 0), textColor = txtHover },
        };

        static Texture2D Solid(Color c)
        {
            // HideAndDontSave keeps the texture out of the hierarchy and stops it being unloaded
            // by scene changes or unused-asset cleanup.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, c); t.Apply(); return t;
        }

        // Anti-aliased rounded rect with a hairline border, baked once per (radius, fill, border) combo.
        public static Texture2D Rounded(int r, Color fill, Color edge, int edgeW)
        {
            string key = r + "|" + fill + "|" + edge + "|" + edgeW;
            if (cache.TryGetValue(key, out var cached)) return cached;
            // The texture is two corner radii plus a 2-pixel middle, so r = 6 gives 14 by 14.
            int n = r * 2 + 2;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Clamping the pixel centre into the inner square from r to n-r makes d the
                    // distance to that square minus r: negative inside the shape, zero on its
                    // outline. For r = 10 the corner pixel (0,0) lies about 13.4 from (10,10), so
                    // d is about 3.4 and the pixel is fully transparent.
                    float cx = Mathf.Clamp(x + 0.5f, r, n - r), cy = Mathf.Clamp(y + 0.5f, r, n - r);
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy)) - r;
                    // Alpha ramps from 1 at d = -0.5 to 0 at d = 0.5, giving a one-pixel
                    // anti-aliased outline.
                    float aa = Mathf.Clamp01(0.5f - d);
                    Color c = fill;
                    // With edgeW 1 the colour blends from fill at d = -1.5 to the edge colour from
                    // d = -0.5 outward, so the outermost visible ring is the border.
                    if (edgeW > 0 && d > -edgeW - 0.5f)
                        c = Color.Lerp(fill, edge, Mathf.Clamp01(d + edgeW + 0.5f));
                    // Multiplying keeps any alpha already in fill or edge, so translucent colours
                    // stay translucent at the rim.
                    c.a *= aa;
                    px[y * n + x] = c;
                }
            t.SetPixels(px); t.Apply();
            cache[key] = t; return t;
        }

        /// <summary>
        /// d is the full diameter, so Circle(18) is Rounded(9), a 20-pixel texture.
        /// </summary>
        static Texture2D Circle(int d, Color c) => Rounded(d / 2, c, Color.clear, 0);

        /// <summary>On/off switch: track + knob, clicking the track toggles. Returns the new value.</summary>
        public static bool Switch(bool on, string label, string hint = null)
        {
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.Label(label, Label);
            if (hint != null) GUILayout.Label(hint, Muted);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            // The rect is reserved on every event so layout stays consistent between passes; only
            // the drawing is limited to Repaint.
            var h = GUILayoutUtility.GetRect(44, 24, GUILayout.Width(44), GUILayout.Height(24));
            h.y += 4;
            if (Event.current.type == EventType.Repaint)
            {
                (on ? SwitchTrackOn : SwitchTrackOff).Draw(h, false, false, false, false);
                // The 18-pixel knob sits 3 pixels in from either end of the 44-pixel track: at x+3
                // when off, and at xMax-21 when on, spanning 23 to 41.
                var k = new Rect(on ? h.xMax - 21 : h.x + 3, h.y + 3, 18, 18);
                // Copies the alpha of GUI.color so the knob follows any fade applied through
                // GUI.color.
                var col = on ? C.OnAccent : C.Text; col.a = GUI.color.a;
                // A corner radius of 9, half the knob's size, draws the one-pixel texture as a
                // circle.
                GUI.DrawTexture(k, Pixel, ScaleMode.StretchToFill, true, 0, col, 0, 9);
            }
            // A button with the blank Empty style over the track takes the click without drawing
            // anything of its own.
            bool hit = GUI.Button(h, GUIContent.none, Empty);
            GUILayout.EndHorizontal();
            GUILayout.Space(4);
            return hit ? !on : on;
        }

        /// <summary>Rounded progress bar filled with <paramref name="col"/>.</summary>
        public static void ProgressBar(float frac, Color col, float height = 8)
        {
            // Reserves a full-width row of the given height on every event; drawing happens only
            // on Repaint.
            var r = GUILayoutUtility.GetRect(10, height, GUILayout.ExpandWidth(true), GUILayout.Height(height));
            if (Event.current.type != EventType.Repaint) return;
            float a = GUI.color.a;
            // Track and fill both copy the alpha of GUI.color so the bar fades with the rest of
            // the GUI.
            GUI.DrawTexture(r, Pixel, ScaleMode.StretchToFill, true, 0, new Color(C.Track.r, C.Track.g, C.Track.b, a), 0, height / 2);
            frac = Mathf.Clamp01(frac);
            // Zero or negative fractions draw only the track.
            if (frac <= 0) return;
            // The fill is never narrower than its height so it stays a rounded pill: on a
            // 200-pixel track with height 8, frac 0.02 would give 4 pixels, raised to 8.
            GUI.DrawTexture(new Rect(r.x, r.y, Mathf.Max(height, r.width * frac), r.height), Pixel, ScaleMode.StretchToFill, true, 0, new Color(col.r, col.g, col.b, a), 0, height / 2);
        }

        /// <summary>A wrap-aware chip row; returns the selected index.</summary>
        public static int Chips(int sel, string[] items, int perRow)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // perRow must be at least 1. A row opens at each multiple of perRow and closes at
                // its last index or the final item, so 5 items with perRow 3 give rows 0-2 and
                // 3-4.
                if (i % perRow == 0) GUILayout.BeginHorizontal();
                bool on = i == sel;
                // sel changes only on a click; a sel outside the range highlights no chip.
                if (GUILayout.Button(items[i], on ? ChipOn : Chip)) sel = i;
                if (i % perRow == perRow - 1 || i == items.Length - 1) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); }
            }
            return sel;
        }

        public static void BeginCard(string title = null)
        {
            // Opens a vertical group that the matching EndCard must close.
            GUILayout.BeginVertical(Card);
            if (title != null) GUILayout.Label(title.ToUpperInvariant(), H2);
        }

        public static void EndCard() => GUILayout.EndVertical();

        public static void Divider()
        {
            var r = GUILayoutUtility.GetRect(10, 1, GUILayout.ExpandWidth(true), GUILayout.Height(1));
            // The line is drawn 4 pixels below its 1-pixel rect, inside the 8-pixel space that
            // follows, and GUI.color is restored afterwards.
            if (Event.current.type == EventType.Repaint) { var c = GUI.color; GUI.color = C.CardEdge; GUI.DrawTexture(new Rect(r.x, r.y + 4, r.width, 1), Pixel); GUI.color = c; }
            GUILayout.Space(8);
        }
    }
}
