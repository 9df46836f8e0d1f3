using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Example
{
    // The game's state as WORLD.json holds it, in the game stand-in's own classes.
    public class World
    {
        public gamemanager game;
        public Inventory inventory;
        public player player;
        public archetypes archetypes;
        public characters characters;
    }

    // Does the host's part and no more: sets up the game from a world file, loads the plug-in as BepInEx
    // would, and runs one frame a command, returning what it drew and a line of the game's state.
    public class Host
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            ReferenceHandler = ReferenceHandler.Preserve,
            Converters = { new JsonStringEnumConverter() },
        };
        readonly SaveNLoad screen;

        public Host(string worldPath)
        {
            // The world's folder holds the save slots.
            Application.persistentDataPath = Path.GetDirectoryName(Path.GetFullPath(worldPath));
            var w = JsonSerializer.Deserialize<World>(File.ReadAllText(worldPath), Options);
            gamemanager.ins = w.game; Inventory.ins = w.inventory; player.ins = w.player;
            archetypes.ins = w.archetypes; characters.ins = w.characters;
            screen = new GameObject("SaveNLoad").AddComponent<SaveNLoad>();
            screen.resetLoadButtons();
            Chainloader.LoadPlugins(Assembly.Load("LoserCheats"));
        }

        public string Run(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "key": Engine.Press(Enum.Parse<KeyCode>(arg, true)); break;
                case "click": if (!Engine.Click(arg)) return "no button " + arg + " on screen\n"; break;
                case "type": Engine.Type(arg); break;
                case "go": player.ins.currentLocation = Enum.Parse<Location_list>(arg.Replace(' ', '_'), true); break;
                case "popups":
                    // The loop stalls with the popups waiting.
                    gamemanager.ins.queue.StopLoop();
                    for (int i = 0; i < int.Parse(arg); i++) gamemanager.ins.queue.Add("popup " + i);
                    break;
                case "wait":
                    for (var until = Time.realtimeSinceStartup + float.Parse(arg, CultureInfo.InvariantCulture); Time.realtimeSinceStartup < until; Thread.Sleep(50))
                        Engine.Frame();
                    break;
                case "frame": break;
                case "": return "";
                default: return "commands: key KEY, click TEXT, click #N, type TEXT, go LOCATION, popups N, wait SECONDS, frame\n";
            }
            Engine.Frame();
            return string.Join("\n", Engine.Record) + (Engine.Record.Count > 0 ? "\n" : "") + Status() + "\n";
        }

        string Status() => "-- game: hotkeys " + (gamemanager.ins.HotkeysEnabled() ? "on" : "off")
            + " · targetFrameRate " + Application.targetFrameRate + " · vSyncCount " + QualitySettings.vSyncCount
            + " · popups waiting " + gamemanager.ins.queue.Waiting + " · save screen lists: "
            + (screen.buttons.Count == 0 ? "none" : string.Join(", ", screen.buttons));
    }
}
