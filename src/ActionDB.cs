using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace LoserCheats
{
    // The actions at each location and the base skill XP they give, learned from the game as the
    // player visits and kept in a small file, so the next run still knows the places recorded.
    internal static class ActionDB
    {
        internal class Action { public string Label, Location; public Dictionary<string, int> Xp = new Dictionary<string, int>(); }

        /// <summary>
        /// Keyed by location and label.
        /// </summary>
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>();
        public static readonly HashSet<string> Locations = new HashSet<string>();
        static string scanned;
        static float nextCheck;

        static string FilePath => Path.Combine(Application.persistentDataPath, "actions.txt");

        // The enum name with spaces, e.g. "Beckys Bedroom".
        public static string HereName => player.ins == null ? "" : player.ins.currentLocation.ToString().Replace('_', ' ');
        public static List<Action> Here => All.Values.Where(a => a.Location == HereName).ToList();

        // A scan when the player has moved, checked once a second.
        public static void Tick()
        {
            float now = Time.realtimeSinceStartup;
            if (now < nextCheck) return;
            nextCheck = now + 1f;
            if (HereName != scanned) ScanNow();
        }

        public static void ScanNow()
        {
            scanned = HereName;
            var gm = gamemanager.ins;
            var loc = gm == null || player.ins == null ? null : gm.locations.FirstOrDefault(l => l.ID == player.ins.currentLocation);
            if (loc == null) return;
            bool added = Locations.Add(scanned);
            foreach (var a in loc.actions)
            {
                var key = scanned + "|" + a.Name;
                added |= !All.ContainsKey(key);
                All[key] = new Action { Label = a.Name, Location = scanned, Xp = a.XP.ToDictionary(g => g.skill.Moniker, g => g.amount) };
            }
            if (added) Save();
        }

        // One line a location, then one an action: location, label and Moniker=xp pairs, tab-separated.
        static void Save()
        {
            try
            {
                File.WriteAllLines(FilePath, Locations.Concat(All.Values.Select(a =>
                    a.Location + "\t" + a.Label + "\t" + string.Join(",", a.Xp.Select(kv => kv.Key + "=" + kv.Value)))));
            }
            catch (System.Exception e) { Plugin.Log(e); }
        }

        public static void Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var f = line.Split('\t');
                    Locations.Add(f[0]);
                    if (f.Length < 3) continue;
                    All[f[0] + "|" + f[1]] = new Action
                    {
                        Location = f[0], Label = f[1],
                        Xp = f[2].Split(',').Where(p => p.Contains('=')).ToDictionary(p => p.Split('=')[0], p => int.Parse(p.Split('=')[1])),
                    };
                }
            }
            catch (System.Exception e) { Plugin.Log(e); }
        }
    }
}
