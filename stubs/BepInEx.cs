// Stand-in for the BepInEx plug-in loader: the plug-in attribute, its base class and its log.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string Name;
        /// <summary>
        /// Keeps only the name, whereas the BepInEx attribute also keeps the guid and version it is
        /// given.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { Name = name; }
    }

    public abstract class BaseUnityPlugin
    {
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(string data) => Log("Info", data);
        public void LogWarning(string data) => Log("Warning", data);
        public void LogError(string data) => Log("Error", data);
        void Log(string level, string data) => Console.WriteLine($"[{level}:{source}] {data}");
    }
}
