/*
 * Finds the game's ten save files in the persistent data folder, shows each slot with a short
 * summary read from the file, and lets the user delete one slot or all of them from an IMGUI
 * panel. Draw runs every GUI pass and calls Refresh when the slot list is missing or older than
 * five seconds, so files changed outside the menu show up shortly. A single delete takes two
 * clicks, and the first click's arming expires after five seconds; deleting everything is locked
 * until typed text matches. Each delete is followed by a Refresh and a reset of the game's own
 * save screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LoserCheats
{
    // Lists the game's 10 save slots and deletes them from here. Deleting is permanent; afterwards the game's own
    // save/load screen is refreshed so it stops showing the removed slots.
    internal static class Saves
    {
        /// <summary>
        /// Replaced wholesale by Refresh and null until the first Refresh, which is why Draw checks
        /// it before reading it.
        /// </summary>
        static List<Slot> slots;
        /// <summary>
        /// Time.realtimeSinceStartup of the last Refresh, compared by Draw for the five-second
        /// staleness check.
        /// </summary>
        static float refreshed;

        static string Folder => Application.persistentDataPath;

        public static void Refresh()
        {
            // Slot i maps to file{i}.save, so slot 0 is file0.save and is listed as "Slot 1".
            slots = new List<Slot>();
            for (int i = 0; i < 10; i++)
            {
                var s = new Slot { Index = i, Path = Path.Combine(Folder, "file" + i + ".save") };
                s.Exists = File.Exists(s.Path);
                // Info is read only for existing files; empty slots keep a null Info, which Draw
                // never touches because it checks Exists first.
                if (s.Exists) s.Info = ReadInfo(s.Path);
                slots.Add(s);
            }
            refreshed = Time.realtimeSinceStartup;
        }

        // A cheap peek at the save so the list shows something more useful than "file0.save".
        // No real JSON parse, just a regex over the start of the "buttonData" section.
        static string ReadInfo(string path)
        {
            try
            {
                string text = File.ReadAllText(path);
                int start = text.IndexOf("\"buttonData\"", StringComparison.Ordinal);
                if (start < 0) return "Saved game";
                // Only up to 2000 characters from the "buttonData" key onward are searched, so
                // same-named fields before that key or past that window are ignored.
                string kept = text.Substring(start, Math.Min(2000, text.Length - start));
                var kv = new Dictionary<string, string>();
                foreach (Match m in Field.Matches(kept))
                {
                    // Group 3 holds a quoted string value and group 4 a bare integer; only the
                    // first match for each key is kept.
                    string k = m.Groups[1].Value, v = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                    if (!kv.ContainsKey(k)) kv[k] = v;
                }
                string Pick(string k) => kv.TryGetValue(k, out var v) ? v : "";
                // Example: weekday Monday, time 14 and currentLocation Home give "Monday  14:00  ·
                // Home"; a saveTime adds a second line that Draw shows in the small style.
                string info = Pick("weekday") + (Pick("time") != "" ? "  " + Pick("time") + ":00" : "")
                             + (Pick("currentLocation") != "" ? "  ·  " + Pick("currentLocation") : "");
                if (Pick("saveTime") != "") info += "\nsaved " + Pick("saveTime");
                // When none of the fields were found the text is blank and the generic label is
                // returned instead.
                return info.Trim().Length > 0 ? info : "Saved game";
            }
            catch { return "Saved game (couldn't read details)"; }
        }

        // The screen only rebuilds its buttons when it opens, so without this a deleted slot keeps showing until
        // you leave the menu. This refreshes whatever instances are alive (the hidden one in a live game included).
        static void RefreshGameList()
        {
            try
            {
                // FindObjectsOfTypeAll also returns inactive objects and assets; the scene check
                // skips prefab assets so only instances in a loaded scene are reset.
                foreach (var sl in Resources.FindObjectsOfTypeAll<SaveNLoad>())
                    if (sl != null && sl.gameObject.scene.IsValid()) sl.resetLoadButtons();
            }
            catch (Exception e) { Plugin.Log(e); }
        }

        /// <summary>
        /// Success means the file is absent afterwards, so a slot whose file is already gone counts
        /// as deleted; exceptions are logged and reported as failure.
        /// </summary>
        static bool Delete(Slot s)
        {
            try { if (File.Exists(s.Path)) File.Delete(s.Path); return !File.Exists(s.Path); }
            catch (Exception e) { Plugin.Log(e); return false; }
        }

        // ----- UI -----
        static int armed = -1;
        static string deleteAllText = "";
        /// <summary>
        /// Captures one of four keys followed by either a quoted string or an integer with an
        /// optional minus sign.
        /// </summary>
        static readonly Regex Field = new Regex("\"(weekday|time|currentLocation|saveTime)\"\\s*:\\s*(\"([^\"]*)\"|(-?\\d+))");
        static GUIStyle wrap;
        /// <summary>
        /// Built lazily on first use because Theme.Label exists only after Theme.Init has run.
        /// </summary>
        static GUIStyle WrapLabel => wrap ?? (wrap = new GUIStyle(Theme.Label) { wordWrap = true });

        public static void Draw(float viewW)
        {
            if (slots == null || Time.realtimeSinceStartup - refreshed > 5f) Refresh();
            if (armed >= 0 && Time.realtimeSinceStartup > armedUntil) armed = -1;

            Theme.BeginCard(null);
            GUILayout.Label("Deleting is permanent. There is no undo.", new GUIStyle(Theme.Label) { normal = { textColor = C.Danger } });
            GUILayout.BeginHorizontal();
            // The path label gets the view width minus 330 for the two buttons, but never less
            // than 120; with viewW 700 it is 370 wide.
            GUILayout.Label(Folder, new GUIStyle(Theme.Small) { wordWrap = true }, GUILayout.Width(Mathf.Max(120, viewW - 330)));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Open folder", Theme.Button, GUILayout.Width(120))) Application.OpenURL("file:///" + Folder.Replace('\\', '/'));
            if (GUILayout.Button("Refresh", Theme.Button, GUILayout.Width(90))) Refresh();
            GUILayout.EndHorizontal();
            Theme.EndCard();

            Theme.BeginCard("Save slots");
            bool first = true;
            foreach (var s in slots)
            {
                if (!first) Theme.Divider();
                first = false;
                GUILayout.BeginHorizontal();
                GUILayout.Label("Slot " + (s.Index + 1), Theme.Label, GUILayout.Width(70));
                if (s.Exists)
                {
                    var lines = s.Info.Split('\n');
                    GUILayout.BeginVertical(GUILayout.Width(Mathf.Max(120, viewW - 300)));
                    GUILayout.Label(lines[0], WrapLabel);
                    if (lines.Length > 1) GUILayout.Label(lines[1], Theme.Small);
                    GUILayout.EndVertical();
                    GUILayout.FlexibleSpace();
                }
                else { GUILayout.Label("Empty", Theme.Muted); GUILayout.FlexibleSpace(); }

                if (s.Exists)
                {
                    // Only one slot can be armed at a time; clicking Delete on another slot moves
                    // the confirmation to it and restarts the five seconds.
                    bool confirming = armed == s.Index;
                    if (GUILayout.Button(confirming ? "Confirm?" : "Delete", confirming ? Theme.DangerSolid : Theme.Danger, GUILayout.Width(110)))
                    {
                        if (!confirming) { armed = s.Index; armedUntil = Time.realtimeSinceStartup + 5f; }
                        else
                        {
                            armed = -1;
                            Toasts.Add(Delete(s) ? "Deleted save slot " + (s.Index + 1) : "Couldn't delete slot " + (s.Index + 1));
                            // Refresh assigns a new list while this foreach is still enumerating
                            // the old one, so the loop finishes over the old slots without a
                            // collection-modified error.
                            Refresh(); RefreshGameList();
                        }
                    }
                }
                GUILayout.EndHorizontal();
            }
            Theme.EndCard();

            int used = slots.FindAll(x => x.Exists).Count;
            Theme.BeginCard("Delete all saves");
            GUILayout.Label(used == 0 ? "There are no saves to delete." : "Permanently deletes all " + used + " save" + (used == 1 ? "" : "s") + ". Type DELETE to unlock the button.", Theme.Muted);
            if (used > 0)
            {
                GUILayout.BeginHorizontal();
                deleteAllText = GUILayout.TextField(deleteAllText, Theme.Field, GUILayout.Width(180));
                GUILayout.FlexibleSpace();
                // Surrounding spaces are tolerated, but the word must be typed in upper case.
                bool ready = deleteAllText.Trim() == "DELETE";
                // GUI.enabled greys out and blocks the button until the text matches; it is set
                // back to true after the button so later controls stay usable.
                GUI.enabled = ready;
                if (GUILayout.Button("Delete all " + used + " saves", ready ? Theme.DangerSolid : Theme.Danger, GUILayout.Width(200)))
                {
                    int n = 0;
                    // n counts only files Delete reported gone, so the toast can show fewer than
                    // used when some deletions fail.
                    foreach (var s in slots) if (s.Exists && Delete(s)) n++;
                    deleteAllText = "";
                    Toasts.Add("Deleted " + n + " save" + (n == 1 ? "" : "s"));
                    Refresh(); RefreshGameList();
                }
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }
            Theme.EndCard();

            GUILayout.Label("The game's own save/load screen updates automatically. The game keeps running fine if you delete the save you're playing; just save again to keep your progress.",
                new GUIStyle(Theme.Small) { wordWrap = true }, GUILayout.Width(Mathf.Max(120, viewW - 40)));
        }

        /// <summary>
        /// Holds one slot's index, file path, existence flag and summary; filled only by Refresh.
        /// </summary>
        class Slot { public int Index; public string Path; public bool Exists; public string Info; }
        /// <summary>
        /// Deadline for the armed confirmation; with armed at -1 nothing is waiting, and Draw
        /// clears armed once this time passes.
        /// </summary>
        static float armedUntil;
    }
}
