/*
 * Adds a Harmony postfix that blocks the game's hotkeys while the overlays are open, and draws an
 * archetype path map with a detail panel for one character in Unity's immediate-mode GUI. Draw
 * calls Build first, which lays out nodes only when the character changes or after Reset. Draw
 * then places boxes every GUI pass, paints them during Repaint and handles clicks before
 * DrawDetails shows the selection. The static fields nodes, unlinked, selected and revealed
 * persist between frames; Reset does not touch revealed. Cache, FpsCap and QueueWatchdog keep
 * their own timestamps from Time.realtimeSinceStartup and return early when called again too soon.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LoserCheats
{
    // Harmony hooks into the game.
    internal static class Patches
    {
        // While the menu or the guide is open, the game's hotkeys are off.
        [HarmonyPatch(typeof(gamemanager), nameof(gamemanager.HotkeysEnabled)), HarmonyPostfix]
        static void Hotkeys(ref bool __result) { if (Plugin.Show || Guide.Show) __result = false; }
    }

    // Every known path, as a small boxed flowchart read from the archetypes themselves. Named
    // archetypes are shown; names further into the future stay hidden until revealed or until
    // spoilers are on. Boxes are positioned in absolute coordinates under its own header.
    internal static class PathMap
    {
        /// <summary>
        /// Depth is the row, -1 until Build assigns it; Col is the slot within that row; R is the
        /// screen box recomputed by every Draw; Next holds links to deeper rows, Back holds links
        /// to the same or shallower rows.
        /// </summary>
        private class Node { public ArcheType AT; public int Depth; public int Col; public Rect R; public List<Node> Next = new List<Node>(); public List<Node> Back = new List<Node>(); }
        /// <summary>
        /// Clearing the key makes the next Build redo the layout, even for the same character.
        /// </summary>
        public static void Reset() => builtFor = null;

        /// <summary>
        /// The character the current layout was built for, as its ToString text; Build compares it
        /// to skip rebuilding.
        /// </summary>
        private static string builtFor;
        private static List<Node> nodes = new List<Node>();
        /// <summary>
        /// Archetypes that no archetype of this character lists in possibleATs, other than the
        /// root.
        /// </summary>
        private static HashSet<ArcheType> unlinked = new HashSet<ArcheType>();
        /// <summary>
        /// Names the user clicked to unhide, keyed by _NAME, so they stay revealed across rebuilds
        /// and character switches.
        /// </summary>
        private static readonly HashSet<string> revealed = new HashSet<string>();
        private static ArcheType selected;
        /// <summary>
        /// GUI pixel sizes; BoxW is only the widest a box may be, since Draw shrinks boxes down to
        /// 110 to fit.
        /// </summary>
        private const float BoxW = 190f, BoxH = 50f, GapX = 26f, GapY = 34f;

        static void Build(CharacterList who)
        {
            var key = who.ToString();
            if (builtFor == key) return;
            builtFor = key;
            // A rebuild drops the selection, so Draw falls back to the character's current
            // archetype.
            selected = null;

            var all = archetypes.ins.ATList.Where(a => a != null && a.associatedCharacter == who).ToList();
            // If two archetypes share a _NAME, only the first is a link target; the others are
            // placed by the fallback in the depth loop.
            var byName = all.GroupBy(a => a._NAME).ToDictionary(g => g.Key, g => g.First());
            nodes = all.Select(a => new Node { AT = a, Depth = -1 }).ToList();
            var map = nodes.ToDictionary(n => n.AT);
            // Every name any archetype of this character lists as a next step, used to find the
            // unlinked ones.
            var targets = new HashSet<string>(all.SelectMany(a => a.possibleATs ?? new List<string>()));
            // The single archetype with the lowest index is the root; with no archetypes there is
            // no root and no nodes.
            var roots = nodes.OrderBy(n => n.AT.index).Take(1).ToList();
            unlinked = new HashSet<ArcheType>(nodes.Where(n => !targets.Contains(n.AT._NAME) && !roots.Contains(n)).Select(n => n.AT));

            var queue = new Queue<Node>();
            foreach (var r in roots) { r.Depth = 0; queue.Enqueue(r); }
            // Breadth-first search from the root. When the queue drains while some nodes still
            // have depth -1, the first such node goes one row below the deepest and seeds a new
            // search, so every node gets a row. Example: root 0, its targets 1; an unreachable
            // node gets 2 and its unvisited targets 3.
            while (queue.Count > 0 || nodes.Any(n => n.Depth < 0))
            {
                while (queue.Count > 0)
                {
                    var at = queue.Dequeue();
                    foreach (var target in at.AT.possibleATs ?? new List<string>())
                    {
                        // Skips empty names, the literal "none" and names that are not this
                        // character's archetypes.
                        if (string.IsNullOrEmpty(target) || target == "none" || !byName.TryGetValue(target, out var d)) continue;
                        var n = map[d];
                        // Only the first visit sets a depth, so each node keeps its shortest
                        // distance from the search start.
                        if (n.Depth < 0) { n.Depth = at.Depth + 1; queue.Enqueue(n); }
                    }
                }
                var lost = nodes.FirstOrDefault(n => n.Depth < 0);
                if (lost == null) break;
                lost.Depth = nodes.Max(n => n.Depth) + 1;
                queue.Enqueue(lost);
            }

            // Sorts links by direction. Self-links are dropped. Links to deeper rows go into Next
            // and are drawn as connectors. Links to the same or a shallower row go into Back and
            // appear only in captions and details. Contains checks stop duplicates.
            foreach (var n in nodes)
                foreach (var target in n.AT.possibleATs ?? new List<string>())
                {
                    if (string.IsNullOrEmpty(target) || target == "none" || !byName.TryGetValue(target, out var d)) continue;
                    var other = map[d];
                    if (other == n) continue;
                    if (other.Depth > n.Depth) { if (!n.Next.Contains(other)) n.Next.Add(other); }
                    else if (!n.Back.Contains(other)) n.Back.Add(other);
                }
            // Within each row, columns are numbered from 0 in archetype index order.
            foreach (var g in nodes.GroupBy(n => n.Depth))
            {
                int c = 0;
                foreach (var n in g.OrderBy(n => n.AT.index)) n.Col = c++;
            }
        }

        /// <summary>
        /// A box shows its real name if spoilers are on, if it is the current archetype or a
        /// possible next step, or if the user revealed it.
        /// </summary>
        static bool Named(Node n, character_Script ch, List<ArcheType> next)
            => Plugin.ShowSpoilers.Value || n.AT == ch.Archtype || next.Contains(n.AT) || revealed.Contains(n.AT._NAME);

        public static void Draw(CharacterList who, character_Script ch)
        {
            // Draw runs for every GUI event; after the first call for a character, Build returns
            // immediately.
            Build(who);
            if (nodes.Count == 0) return;
            var next = Guide.NextATs(ch);
            if (selected == null) selected = ch.Archtype;
            // rows comes from the deepest depth, and cols is the size of the widest row. With 3
            // rows, height is 3*50 + 2*34 = 218.
            int rows = nodes.Max(n => n.Depth) + 1, cols = nodes.GroupBy(n => n.Depth).Max(g => g.Count());
            float height = rows * BoxH + (rows - 1) * GapY;

            Theme.BeginCard("Path map");
            GUILayout.Label("Click a box for details. Teal = current, outlined = next steps. Names further ahead stay hidden unless you reveal them or turn on Show spoilers.", Theme.Muted);
            GUILayout.Space(8f);
            // Reserves space in the layout; the boxes are then drawn at absolute positions inside
            // it.
            var area = GUILayoutUtility.GetRect(100f, height + 4f, GUILayout.ExpandWidth(true));
            // The widest row shares the available width, clamped to 110..190. With width 700 and 3
            // columns, (700-52)/3 = 216 becomes 190, total is 622 and x0 is area.x + 39.
            float w = Mathf.Clamp((area.width - (cols - 1) * GapX) / cols, 110f, BoxW);
            float total = cols * w + (cols - 1) * GapX;
            float x0 = area.x + Mathf.Max(0f, (area.width - total) / 2f);
            foreach (var g in nodes.GroupBy(n => n.Depth))
            {
                int count = g.Count();
                float rowW = count * w + (count - 1) * GapX;
                // Each row is centred within total. In the example above, a one-box row starts at
                // x0 + (622-190)/2 = x0 + 216.
                float start = x0 + (total - rowW) / 2f;
                foreach (var n in g)
                    n.R = new Rect(start + n.Col * (w + GapX), area.y + n.Depth * (BoxH + GapY), w, BoxH);
            }

            // Connectors are painted only in the Repaint pass, so layout and input passes draw
            // nothing.
            if (Event.current.type == EventType.Repaint)
            {
                var line = C.CardEdge;
                // Copying GUI.color's alpha makes the map fade along with the rest of the GUI.
                line.a = GUI.color.a;
                foreach (var n in nodes)
                    foreach (var f in n.Next)
                    {
                        // Each connector is an elbow: down from the parent's bottom centre to the
                        // middle of the row gap, across, then down to the child's top centre.
                        float x1 = n.R.center.x, y1 = n.R.yMax, x2 = f.R.center.x, y2 = f.R.y, my = y1 + GapY * 0.5f;
                        // Only links from the current archetype to one of its possible next steps
                        // use the accent colour.
                        var lit = n.AT == ch.Archtype && next.Contains(f.AT) ? C.Accent : line;
                        lit.a = GUI.color.a;
                        Line(new Rect(x1 - 1f, y1, 2f, my - y1 + 1f), lit);
                        Line(new Rect(Mathf.Min(x1, x2) - 1f, my - 1f, Mathf.Abs(x2 - x1) + 2f, 2f), lit);
                        Line(new Rect(x2 - 1f, my, 2f, y2 - my), lit);
                    }
            }

            foreach (var n in nodes)
            {
                var isCur = n.AT == ch.Archtype;
                var isNext = next.Contains(n.AT);
                var isSel = n.AT == selected;
                var named = Named(n, ch, next);
                if (Event.current.type == EventType.Repaint)
                {
                    var fill = isCur ? C.Accent : C.Btn;
                    fill.a = GUI.color.a;
                    // Rounded fill with radius 8; a border width of 0 draws a solid shape.
                    GUI.DrawTexture(n.R, Theme.Pixel, ScaleMode.StretchToFill, true, 0f, fill, 0f, 8f);
                    if (isNext || isSel)
                    {
                        // A selected box that is not current gets a text-coloured ring; next
                        // steps, and a selected current box, get an accent ring.
                        var ring = isSel && !isCur ? C.Text : C.Accent;
                        ring.a = GUI.color.a;
                        GUI.DrawTexture(n.R, Theme.Pixel, ScaleMode.StretchToFill, true, 0f, ring, 2f, 8f);
                    }
                    // Five pips, with the first starCount filled; starCount is clamped to 0..5.
                    int stars = Mathf.Clamp(n.AT.starCount, 0, 5);
                    for (int i = 0; i < 5; i++)
                    {
                        var sc = i < stars ? (isCur ? C.OnAccent : C.Warn) : (isCur ? new Color(0f, 0f, 0f, 0.25f) : C.Track);
                        sc.a *= GUI.color.a;
                        GUI.DrawTexture(new Rect(n.R.x + 10 + i * 10f, n.R.yMax - 13f, 6f, 6f), Theme.Pixel, ScaleMode.StretchToFill, true, 0f, sc, 0f, 3f);
                    }
                }
                var nameStyle = new GUIStyle(Theme.Label) { fontSize = 13, alignment = TextAnchor.UpperLeft, wordWrap = false, clipping = TextClipping.Clip };
                nameStyle.normal.textColor = isCur ? C.OnAccent : (named ? C.Text : C.Muted);
                GUI.Label(new Rect(n.R.x + 9f, n.R.y + 5f, n.R.width - 18f, 20f), named ? n.AT.Visiblename : "???", nameStyle);
                var sub = new GUIStyle(Theme.Small) { alignment = TextAnchor.LowerRight, fontSize = 11, clipping = TextClipping.Clip, wordWrap = false };
                sub.normal.textColor = isCur ? C.OnAccent : C.Muted;
                // Captions in priority order: "not linked"; then END for a node with no links
                // either way; then the first Back link with its star count and "+N" for any
                // others. A node with only Next links gets no caption.
                string caption = unlinked.Contains(n.AT) ? "not linked"
                    : n.Next.Count == 0 && n.Back.Count == 0 ? "END"
                    : n.Back.Count > 0 ? "→ " + (Named(n.Back[0], ch, next) ? n.Back[0].AT.Visiblename + " (" + n.Back[0].AT.starCount + ")" : "???") + (n.Back.Count > 1 ? " +" + (n.Back.Count - 1) : "") : "";
                if (caption.Length > 0) GUI.Label(new Rect(n.R.x + 64f, n.R.y, n.R.width - 72f, n.R.height - 4f), caption, sub);
                // Invisible button over the whole box. Clicking a hidden box reveals it for good
                // and selects it.
                if (GUI.Button(n.R, GUIContent.none, Theme.Empty))
                {
                    if (!named) revealed.Add(n.AT._NAME);
                    selected = n.AT;
                }
            }
            Theme.EndCard();
            DrawDetails(ch, next);
        }

        /// <summary>
        /// Solid rectangle with no rounding, used for the connector segments.
        /// </summary>
        static void Line(Rect r, Color c) => GUI.DrawTexture(r, Theme.Pixel, ScaleMode.StretchToFill, true, 0f, c, 0f, 0f);

        // Detail panel under the map: one selected archetype, in full. Requirements show only
        // while the selection is one of your possible next steps.
        static void DrawDetails(character_Script ch, List<ArcheType> next)
        {
            var at = selected;
            if (at == null) return;
            // node is null when the selection is not among the built nodes, for example a current
            // archetype outside this character's list; the links section is then skipped.
            var node = nodes.FirstOrDefault(n => n.AT == at);
            bool cur = at == ch.Archtype, near = next.Contains(at);
            Theme.BeginCard(cur ? "Current archetype" : near ? "Next step" : "Archetype");
            GUILayout.Label(at.Visiblename + "  ·  " + at.starCount + " star" + (at.starCount == 1 ? "" : "s"), new GUIStyle(Theme.H1) { fontSize = 22 });
            if (!string.IsNullOrEmpty(at.description)) GUILayout.Label(at.description, Theme.Muted);
            if (node != null)
            {
                // Lists forward and back links together, hiding names by the same rule as the
                // boxes.
                var leads = node.Next.Concat(node.Back).Select(n => Named(n, ch, next) ? n.AT.Visiblename : "???").ToArray();
                GUILayout.Label("Leads to: " + (leads.Length == 0 ? "nothing yet (end of this path in v0.13)" : string.Join(", ", leads)), Theme.Label);
                if (unlinked.Contains(at))
                    GUILayout.Label("No other archetype leads here in this version, so it can only be reached through a story event (or F8 Force).", Theme.Muted);
            }
            // Falls back to the asset name when no display name is set.
            var likes = (at.interests ?? new List<interestSO>()).Where(i => i != null).Select(i => string.IsNullOrEmpty(i.DisplayName) ? i.name : i.DisplayName).ToArray();
            var hates = (at.bans ?? new List<banSO>()).Where(b => b != null).Select(b => string.IsNullOrEmpty(b.DisplayName) ? b.name : b.DisplayName).ToArray();
            if (likes.Length > 0) GUILayout.Label("Likes: " + string.Join(", ", likes), Theme.Label);
            if (hates.Length > 0) GUILayout.Label("Dislikes: " + string.Join(", ", hates), Theme.Label);
            // Only positive caps or delays and flags that are set are listed.
            var bits = new List<string>();
            if (at.maxInterest > 0) bits.Add("Interest cap " + at.maxInterest);
            if (at.maxFollowers > 0) bits.Add("Follower cap " + at.maxFollowers);
            if (at.changeDelay > 0) bits.Add(at.changeDelay + "-week wait before the next change");
            if (at.unlockLiveStreaming) bits.Add("unlocks livestreaming");
            if (at.unlockSMPics || at.unlockPMPics || at.unlockOSPics) bits.Add("unlocks social media photos");
            if (at.Dates != null && at.Dates.Count > 0) bits.Add("has dates");
            if (bits.Count > 0) GUILayout.Label(string.Join("  ·  ", bits.ToArray()), Theme.Muted);
            var hints = Hints(at);
            // Hints are hidden when the selection is the current archetype.
            if (hints.Count > 0 && !cur) GUILayout.Label("To reach it: " + string.Join("  ·  ", hints.ToArray()), Theme.Small);
            if (near)
            {
                GUILayout.Space(6f);
                // Guide.Evaluate yields pass/fail flags with text, and each pair becomes one
                // CheckRow.
                foreach (var check in Guide.Evaluate(ch, at)) CheckRow(check.Key, check.Value);
                // The warning appears only when at least one encouraged interest is set.
                if (ch.interest1 != null || ch.interest2 != null)
                {
                    GUILayout.Space(4f);
                    var warn = new GUIStyle(Theme.Muted);
                    warn.normal.textColor = C.Warn;
                    GUILayout.Label("Changing archetype clears " + ch.Assigned + "'s encouraged interests (" + string.Join(", ", new[] { ch.interest1, ch.interest2 }.Where(i => i != null).Select(i => i.DisplayName).ToArray()) + ").", warn);
                }
            }
            Theme.EndCard();
        }

        static void CheckRow(bool ok, string text)
        {
            GUILayout.BeginHorizontal();
            // A fixed 22x24 slot for the status dot, so the labels line up.
            var r = GUILayoutUtility.GetRect(22f, 24f, GUILayout.Width(22f), GUILayout.Height(24f));
            if (Event.current.type == EventType.Repaint)
            {
                var c = ok ? C.Accent : C.Danger;
                c.a = GUI.color.a;
                // An 11-pixel square with radius 5.5 draws a circle: filled when the check passes,
                // a 2-pixel ring when it fails.
                GUI.DrawTexture(new Rect(r.x + 4f, r.y + 7f, 11f, 11f), Theme.Pixel, ScaleMode.StretchToFill, true, 0f, c, ok ? 0f : 2f, 5.5f);
            }
            GUILayout.Label(text, ok ? Theme.Label : Theme.Muted);
            GUILayout.EndHorizontal();
        }

        // The requirement object's Hint string fields, ordered by field name, cleaned up and
        // without duplicates.
        static List<string> Hints(ArcheType at)
        {
            var lines = new List<string>();
            if (at.requirements == null) return lines;
            // Reflection also picks up non-public instance fields, but only strings whose names
            // start with "Hint". Sorting by name puts Hint10 before Hint2.
            var fields = at.requirements.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string) && f.Name.StartsWith("Hint")).OrderBy(f => f.Name);
            foreach (var f in fields)
                if (f.GetValue(at.requirements) is string s && !string.IsNullOrEmpty(s))
                    lines.Add(s.Replace("||", "·").Replace("Requirements:", "").Trim());
            return lines.Distinct().ToList();
        }
    }

    // Short-lived memoisation: an answer is reused while it is younger than the given ttl
    // (seconds). The whole cache is emptied once it holds more than 400 entries.
    internal static class Cache
    {
        /// <summary>
        /// Each value is stored with the time it was computed.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<float, object>> cache = new Dictionary<string, KeyValuePair<float, object>>();
        public static T Get<T>(string key, float ttl, System.Func<T> make)
        {
            float now = Time.realtimeSinceStartup;
            // A hit must be younger than ttl and of type T. A value of another type under the same
            // key is recomputed and overwritten.
            if (cache.TryGetValue(key, out var hit) && now - hit.Key < ttl && hit.Value is T t) return t;
            var v = make();
            cache[key] = new KeyValuePair<float, object>(now, v);
            // The clear runs after the insert, so the 401st entry empties the cache, the new value
            // included; that value is still returned.
            if (cache.Count > 400) cache.Clear();
            return v;
        }
        public static void Clear() => cache.Clear();
    }

    // Frame rate limiting, re-applied at most every two seconds unless forced.
    // 0 = unchanged, -1 = VSync, N = N fps.
    internal static class FpsCap
    {
        /// <summary>
        /// Options and Names are parallel arrays, matched by index.
        /// </summary>
        public static readonly int[] Options = { 30, 60, 120, 144, -1, 0 };
        public static readonly string[] Names = { "30", "60", "120", "144", "VSync", "Off" };
        private static float next;
        public static void Apply(int cap, bool force = false)
        {
            // A forced call skips the throttle and also restarts the two-second window.
            if (!force && Time.realtimeSinceStartup < next) return;
            next = Time.realtimeSinceStartup + 2f;
            if (cap == 0) return;
            // VSync sets vSyncCount to 1 and targetFrameRate back to -1. Settings are written only
            // when they differ.
            if (cap == -1) { if (QualitySettings.vSyncCount != 1) QualitySettings.vSyncCount = 1; if (Application.targetFrameRate != -1) Application.targetFrameRate = -1; return; }
            // VSync must be off for Application.targetFrameRate to take effect.
            if (QualitySettings.vSyncCount != 0) QualitySettings.vSyncCount = 0;
            if (Application.targetFrameRate != cap) Application.targetFrameRate = cap;
        }
    }

    // Restarts the game's message queue when it holds waiting popups but has not shrunk
    // for ten seconds. Checked once a second.
    internal static class QueueWatchdog
    {
        /// <summary>
        /// -1 means no reading yet, at the start or after the manager was absent: the next reading
        /// starts the ten-second window.
        /// </summary>
        private static int lastCount = -1;
        /// <summary>
        /// lastProgress is when the queue last moved; nextCheck rate-limits Tick to once a second.
        /// </summary>
        private static float lastProgress, nextCheck;
        /// <summary>
        /// The private "actions" field of CoroutineQueue is looked up once and cached; while the
        /// lookup fails it is retried on each check.
        /// </summary>
        private static System.Reflection.FieldInfo actionsField;
        public static void Tick()
        {
            float now = Time.realtimeSinceStartup;
            if (now < nextCheck) return;
            nextCheck = now + 1f;
            try
            {
                var gm = gamemanager.ins;
                if (gm == null || gm.queue == null) { lastCount = -1; return; }
                if (actionsField == null) actionsField = AccessTools.Field(typeof(CoroutineQueue), "actions");
                var actions = actionsField != null ? actionsField.GetValue(gm.queue) as System.Collections.ICollection : null;
                // If the field is missing or not a collection, the check does nothing.
                if (actions == null) return;
                int c = actions.Count;
                // An empty queue, a count lower than last time or a first reading counts as progress.
                // An equal or growing count leaves the timer running.
                if (c == 0 || c < lastCount || lastCount < 0) { lastProgress = now; lastCount = c; return; } // moving (or idle)
                lastCount = c;
                // Example: a first reading of 3 at t=0 starts the window. If the count stays at 3
                // or grows, the check at t=11 finds 11 > 10 and restarts the queue.
                if (now - lastProgress > 10f)
                {
                    // Errors from StopLoop are ignored so that StartLoop still runs.
                    try { gm.queue.StopLoop(); } catch { }
                    gm.queue.StartLoop();
                    // Restarts the ten-second window, so another restart can come only after ten
                    // more seconds without progress.
                    lastProgress = now;
                    Plugin.LogMsg("Message queue was stuck with " + c + " waiting popups - restarted it.");
                }
            }
            catch (System.Exception e) { Plugin.Log(e); nextCheck = now + 30f; }
        }
    }
}
