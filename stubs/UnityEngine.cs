// Stand-in for UnityEngine: only the members the plug-in calls. It draws nothing; each call that shows
// text adds a line to Engine.Record, which a host reads, and Engine runs the frames and takes clicks,
// typing and keys.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // The host's side of the engine: frames, input and the record of the last frame drawn.
    public static class Engine
    {
        public static readonly List<string> Record = new List<string>();
        static readonly List<string> buttons = new List<string>();
        static readonly List<KeyCode> keys = new List<KeyCode>();
        static int click = -1, depth;
        static string typed;
        static StringBuilder row;

        public static void Press(KeyCode k) => keys.Add(k);
        internal static bool Down(KeyCode k) => keys.Contains(k);
        public static void Type(string text) => typed = text;

        // "#N" or a button's text as last drawn (the exact text first, else the first that holds it).
        // False when no such button was drawn.
        public static bool Click(string what)
        {
            int i = what.StartsWith("#") && int.TryParse(what.Substring(1), out var n) ? n - 1 : buttons.IndexOf(what);
            if (i < 0) i = buttons.FindIndex(b => b.Contains(what));
            click = i >= 0 && i < buttons.Count ? i + 1 : -1;
            return click > 0;
        }

        // One frame: every live behaviour's Update, an input pass when a click or typing waits, then the
        // repaint pass that is recorded.
        public static void Frame()
        {
            Time.Tick();
            foreach (var b in Object.live.OfType<MonoBehaviour>().ToList()) Call(b, "Update");
            if (click > 0 || typed != null) Pass(EventType.MouseUp);
            click = -1; typed = null;
            Pass(EventType.Repaint);
            keys.Clear();
        }

        static void Pass(EventType t)
        {
            Event.current = new Event { type = t };
            Record.Clear(); buttons.Clear(); depth = 0;
            GUI.enabled = true; GUI.color = Color.white;
            foreach (var b in Object.live.OfType<MonoBehaviour>().ToList()) Call(b, "OnGUI");
        }

        internal static void Call(object o, string method)
            => o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                ?.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal static void Show(string text, GUIStyle style = null)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (style != null && style.richText) text = Regex.Replace(text, "<[^>]*>", "");
            if (depth > 0) row.Append(row.Length > 0 ? "  " : "").Append(text);
            else Record.Add(text);
        }

        internal static bool Button(string text)
        {
            buttons.Add(text);
            Show("[#" + buttons.Count + " " + text + (GUI.enabled ? "]" : " (off)]"));
            return buttons.Count == click && GUI.enabled;
        }

        // The first field drawn then holds what was typed.
        internal static string Field(string text)
        {
            if (typed != null) { text = typed; typed = null; }
            Show("[field: " + text + "]");
            return text;
        }

        internal static void BeginRow() { if (depth++ == 0) row = new StringBuilder(); }
        internal static void EndRow() { if (--depth == 0 && row.Length > 0) Record.Add(row.ToString()); }
    }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        public string name;
        public HideFlags hideFlags;
        /// <summary>
        /// Every Object adds itself to live and is never removed. Unity keeps no such list, and
        /// both FindObjectsOfTypeAll and each frame here read it.
        /// </summary>
        public Object() { live.Add(this); }
    }

    public class ScriptableObject : Object { }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject;
    }

    public struct Scene
    {
        internal bool valid;
        public bool IsValid() => valid;
    }

    public class GameObject : Object
    {
        public Scene scene = new Scene { valid = true };
        public GameObject(string name) { this.name = name; }
        public T AddComponent<T>() where T : MonoBehaviour => (T)AddComponent(typeof(T));
        // As in Unity, Awake runs as the component is added.
        public MonoBehaviour AddComponent(Type t)
        {
            var c = (MonoBehaviour)Activator.CreateInstance(t, true);
            c.gameObject = this;
            Engine.Call(c, "Awake");
            return c;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Returns every stub Object of that type ever constructed, in creation order, whereas
        /// Unity returns the objects and assets currently loaded.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float last;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float unscaledDeltaTime { get; private set; }
        internal static void Tick() { float now = realtimeSinceStartup; unscaledDeltaTime = now - last; last = now; }
    }

    public static class Application
    {
        /// <summary>
        /// This is empty here, whereas Unity gives a per-application data folder, so unless a host
        /// sets it, save paths stay relative to the working folder.
        /// </summary>
        public static string persistentDataPath = "";
        public static int targetFrameRate = -1;
        /// <summary>
        /// Only writes a console line and opens nothing, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class QualitySettings { public static int vSyncCount; }

    /// <summary>
    /// Fixed at 1920 by 1080 instead of the real window size.
    /// </summary>
    public static class Screen { public static int width = 1920, height = 1080; }

    /// <summary>
    /// True only for keys the host passed to Engine.Press before this frame, whereas Unity reads
    /// the keyboard.
    /// </summary>
    public static class Input { public static bool GetKeyDown(KeyCode k) => Engine.Down(k); }

    public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string s, out Color c)
        {
            c = default;
            if (s == null || !s.StartsWith("#") || (s.Length != 7 && s.Length != 9)
                || !uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (s.Length == 7) v = v << 8 | 0xFF;
            c = new Color((v >> 24 & 255) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float v) => Math.Abs(v);
        public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = -2f * t * t * t + 3f * t * t; return to * t + from * (1f - t); }
        public static float MoveTowards(float cur, float target, float step) => Math.Abs(target - cur) <= step ? target : cur + Math.Sign(target - cur) * step;
    }

    public enum HideFlags { None, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum ScaleMode { StretchToFill }
    public enum TextAnchor { UpperLeft, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerRight }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }
    public enum EventType { MouseUp = 1, Repaint = 7 }

    public class Texture : Object { public int width; }

    public class Texture2D : Texture
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void SetPixels(Color[] px) => pixels = (Color[])px.Clone();
        public void Apply() { }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] names, int size) => new Font { name = names[0] };
    }

    public class Event
    {
        public static Event current = new Event { type = EventType.Repaint };
        public EventType type;
    }

    public class ExitGUIException : Exception { }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();
        public Font font;
        public int fontSize;
        public bool richText, wordWrap;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public TextClipping clipping;
        public float fixedWidth, fixedHeight;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            foreach (var f in typeof(GUIStyle).GetFields(BindingFlags.Instance | BindingFlags.Public)) f.SetValue(this, f.GetValue(other));
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
        }
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        // A rough size: half the font size a character, plus the padding.
        public Vector2 CalcSize(GUIContent c)
            => new Vector2(c.text.Length * fontSize * 0.5f + padding.left + padding.right, fontSize * 1.3f + padding.top + padding.bottom);
        /// <summary>
        /// Paints nothing, where Unity draws the style into the rect.
        /// </summary>
        public void Draw(Rect r, bool hover, bool active, bool on, bool focus) { }
    }

    public class GUISettings { public Color cursorColor, selectionColor; }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle verticalScrollbar = new GUIStyle(), verticalScrollbarThumb = new GUIStyle(), verticalScrollbarUpButton = new GUIStyle(),
            verticalScrollbarDownButton = new GUIStyle(), horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle();
        public GUISettings settings = new GUISettings();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static Color color = Color.white;
        public static bool enabled = true;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect r, string text, GUIStyle style) => Engine.Show(text, style);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Engine.Show(content.text, style);
        /// <summary>
        /// Ignores the rect and style. It returns true only when the host clicked this button's
        /// number and GUI.enabled holds, whereas Unity tests the mouse.
        /// </summary>
        public static bool Button(Rect r, string text, GUIStyle style) => Engine.Button(text);
        public static bool Button(Rect r, GUIContent content, GUIStyle style) => Engine.Button(content.text);
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alpha, float aspect, Color c, float border, float radius) { }
        public static void DragWindow(Rect r) { }
        /// <summary>
        /// Shows the title, runs the window function at once and returns r unchanged. In Unity the
        /// returned rect follows dragging, which DragWindow never does here.
        /// </summary>
        public static Rect Window(int id, Rect r, WindowFunction f, string title, GUIStyle style)
        {
            Engine.Show(title);
            f(id);
            return r;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) => Engine.Show(text, style);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] o) => Engine.Button(text);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] o) => Engine.Field(text);
        public static void BeginHorizontal(params GUILayoutOption[] o) => Engine.BeginRow();
        public static void EndHorizontal() => Engine.EndRow();
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] o) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect r) { }
        public static void BeginArea(Rect r, GUIStyle style) { }
        public static void EndArea() { }
        /// <summary>
        /// Returns pos unchanged, so no scrolling or clipping happens.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, bool h, bool v, GUIStyle hs, GUIStyle vs, GUIStyle bg, params GUILayoutOption[] o) => pos;
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float px) { }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool e) => new GUILayoutOption();
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Always gives a rect at 0,0 of the requested size, not a place in the layout as in Unity.
        /// </summary>
        public static Rect GetRect(float w, float h, params GUILayoutOption[] o) => new Rect(0, 0, w, h);
    }
}
