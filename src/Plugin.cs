using System;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LoserCheats
{
    // What BepInEx loads: binds the config, applies the hook, and each frame runs the hotkeys, the
    // helpers' ticks, the menu, the guide and the toasts.
    [BepInPlugin("LoserCheats", "LoserCheats", "0.13.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static bool Show;
        public static ConfigEntry<bool> ShowSpoilers;
        public static ConfigEntry<KeyboardShortcut> MenuHotkey, GuideHotkey;
        /// <summary>
        /// One of FpsCap.Options.
        /// </summary>
        public static ConfigEntry<int> FrameCap;
        // The characters the guide walks: every one the game names.
        public static CharacterList[] Roster => Enum.GetValues<CharacterList>();

        static ManualLogSource log;
        static Rect menuWin;
        static Vector2 menuScroll;
        const float MenuW = 640f, MenuH = 620f;
        const int MenuId = 7301, GuideId = 7302;

        void Awake()
        {
            log = Logger;
            MenuHotkey = Config.Bind("Hotkeys", "Menu", new KeyboardShortcut(KeyCode.F8), "Opens and closes the menu.");
            GuideHotkey = Config.Bind("Hotkeys", "Guide", new KeyboardShortcut(KeyCode.F9), "Opens and closes the guide.");
            ShowSpoilers = Config.Bind("Guide", "Show spoilers", false, "Shows what undiscovered skills hide.");
            FrameCap = Config.Bind("Game", "Frame-rate cap", 0, "30, 60, 120 or 144 fps, -1 for VSync, 0 leaves it to the game.");
            // PatchAll skips Patches, whose attributes stand only on its method, so the hook is applied here.
            new Harmony("LoserCheats").Patch(AccessTools.Method(typeof(gamemanager), nameof(gamemanager.HotkeysEnabled)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(Patches), "Hotkeys")));
            Guide.Win = new Rect((Screen.width - Guide.W) / 2, (Screen.height - Guide.H) / 2, Guide.W, Guide.H);
            menuWin = new Rect((Screen.width - MenuW) / 2, (Screen.height - MenuH) / 2, MenuW, MenuH);
            ActionDB.Load();
        }

        void Update()
        {
            if (MenuHotkey.Value.IsDown()) Show = !Show;
            if (GuideHotkey.Value.IsDown())
            {
                Guide.Show = !Guide.Show;
                // Opened afresh, the guide reads the game again.
                if (Guide.Show) { PathMap.Reset(); Cache.Clear(); }
            }
            // A fade of a fifth of a second either way.
            Guide.Alpha = Mathf.MoveTowards(Guide.Alpha, Guide.Show ? 1f : 0f, Time.unscaledDeltaTime * 5f);
            FpsCap.Apply(FrameCap.Value);
            QueueWatchdog.Tick();
            ActionDB.Tick();
        }

        void OnGUI()
        {
            Theme.Init();
            Theme.ApplySkin();
            if (Show) menuWin = GUI.Window(MenuId, menuWin, DrawMenu, "", Theme.Window);
            if (Guide.Alpha > 0f) Guide.Win = GUI.Window(GuideId, Guide.Win, Guide.Draw, "", Theme.Window);
            Toasts.Draw(Screen.width, Screen.height);
        }

        // The menu, in the guide's shell: the frame-rate cap and the save slots.
        static void DrawMenu(int id)
        {
            GUI.Label(new Rect(24, 16, 300, 30), "Cheats", Theme.H1);
            GUI.Label(new Rect(MenuW - 230, 22, 160, 24), MenuHotkey.Value + " to hide", new GUIStyle(Theme.Small) { alignment = TextAnchor.UpperRight });
            if (GUI.Button(new Rect(MenuW - 54, 14, 34, 34), "×", Theme.Close)) Show = false;

            GUILayout.BeginArea(new Rect(14, 62, MenuW - 28, MenuH - 76));
            menuScroll = GUILayout.BeginScrollView(menuScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
            Theme.BeginCard("Frame-rate cap");
            int cur = Array.IndexOf(FpsCap.Options, FrameCap.Value), pick = Theme.Chips(cur, FpsCap.Names, 6);
            if (pick != cur) { FrameCap.Value = FpsCap.Options[pick]; FpsCap.Apply(FrameCap.Value, true); }
            Theme.EndCard();
            Saves.Draw(MenuW - 28);
            GUILayout.EndScrollView();
            GUILayout.EndArea();
            GUI.DragWindow(new Rect(0, 0, MenuW - 70, 56));
        }

        public static void Log(Exception e) => log.LogError(e);
        public static void LogMsg(string s) => log.LogInfo(s);

        // An enum name as words: "statRange" gives "Stat range", "Has_Boyfriend" gives "Has boyfriend".
        public static string Nice(string s)
        {
            s = Regex.Replace(s.Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ").Trim().ToLowerInvariant();
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}
