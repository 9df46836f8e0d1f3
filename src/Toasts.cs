/*
 * Keeps a short list of timed messages and draws them stacked in the bottom-right corner, newest
 * lowest, each fading and sliding in, then fading out before it is dropped.
 */
using UnityEngine;

namespace LoserCheats
{
    /// <summary>Bottom-right notifications for things that happen off the menu (e.g. a save deleted).</summary>
    internal static class Toasts
    {
        class Toast { public string Text; public float Born; }
        static readonly System.Collections.Generic.List<Toast> items = new System.Collections.Generic.List<Toast>();
        const float Life = 3.2f, Fade = 0.4f;

        public static void Add(string s)
        {
            items.Add(new Toast { Text = s, Born = Time.realtimeSinceStartup });
            // At most four toasts are kept; a fifth pushes out the oldest.
            if (items.Count > 4) items.RemoveAt(0);
        }

        public static void Draw(float vw, float vh)
        {
            float now = Time.realtimeSinceStartup;
            items.RemoveAll(t => now - t.Born > Life);
            float y = vh - 24;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var t = items[i];
                // Fades in over 0.15 s and out over the last 0.4 s of the 3.2 s life: at age 3.0
                // the fade-out term is 0.5, so a = 0.5 and the toast sits 10 pixels right of its
                // resting place.
                float age = now - t.Born, a = Mathf.Min(Mathf.Clamp01(age / 0.15f), Mathf.Clamp01((Life - age) / Fade));
                var content = new GUIContent(t.Text);
                var size = Theme.Toast.CalcSize(content);
                size.x = Mathf.Min(size.x + 8, 440);
                // Walking from the newest places it lowest, with each older toast stacked 8 pixels
                // above the previous one.
                y -= size.y + 8;
                var col = GUI.color;
                GUI.color = new Color(1, 1, 1, a);
                // slide in from the right
                var r = new Rect(vw - size.x - 24 + (1 - a) * 20, y, size.x, size.y);
                GUI.Label(r, content, Theme.Toast);
                GUI.DrawTexture(new Rect(r.x + 7, r.y + 10, 3, r.height - 20), Theme.AccentPixel);
                GUI.color = col;
            }
        }
    }
}
