// Stand-in for BepInEx: the plug-in base class, its attribute, config entries, keyboard shortcuts, a
// console logger, and the loader that makes each plug-in of an assembly as BepInEx does.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
        public ManualLogSource Logger { get; }
        protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Each BepInPlugin class goes on a GameObject of its own, which runs its Awake.
        public static void LoadPlugins(Assembly asm)
        {
            foreach (var t in asm.GetTypes())
                if (t.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta) new GameObject(meta.Name).AddComponent(t);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T> { Value = defaultValue };
    }

    public class ConfigEntry<T> { public T Value { get; set; } }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey;
        public KeyboardShortcut(KeyCode main) { MainKey = main; }
        public bool IsDown() => Input.GetKeyDown(MainKey);
        public override string ToString() => MainKey.ToString();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object o) => Console.WriteLine("[Info   :" + source + "] " + o);
        public void LogError(object o) => Console.WriteLine("[Error  :" + source + "] " + o);
    }
}
