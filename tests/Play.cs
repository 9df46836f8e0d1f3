using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using LoserCheats;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The plug-in's state is static, so one example host serves the whole run, on a copy of the example
    // world in a folder of its own. Each test starts with both windows closed and spoilers off.
    public abstract class Play
    {
        protected static readonly string Dir = Directory.CreateTempSubdirectory("loser").FullName;
        static readonly Host host;

        static Play()
        {
            File.Copy("world.json", Path.Combine(Dir, "world.json"));
            host = new Host(Path.Combine(Dir, "world.json"));
        }

        protected Play() { Plugin.Show = Guide.Show = false; Guide.Alpha = 0f; Plugin.ShowSpoilers.Value = false; }

        // Each command as a line of the host's input; what the last frame printed.
        protected static string Do(params string[] commands)
        {
            string o = "";
            foreach (var c in commands) { o = host.Run(c); Assert.False(o.StartsWith("no button"), o); }
            return o;
        }

        protected static string Tab(string name) => Guide.Show ? Do("click " + name) : Do("key F9", "click " + name);

        // "#N" for the first button that starts with text on the first line that holds row.
        protected static string On(string screen, string row, string text = "")
            => "#" + Regex.Match(screen.Split('\n').First(l => l.Contains(row)), @"\[#(\d+) " + Regex.Escape(text)).Groups[1].Value;

        protected static void Save(int slot, string text) => File.WriteAllText(Path.Combine(Dir, "file" + slot + ".save"), text);

        protected static string Logged(Action a)
        {
            var was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { a(); } finally { Console.SetOut(was); }
            return log.ToString();
        }
    }
}
