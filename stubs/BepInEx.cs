// Stand-in for the BepInEx plugin host's API: the plugin attribute, the plugin base class and its logger.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPluginAttribute : Attribute
    {
        public BepInPluginAttribute(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPluginAttribute)Attribute.GetCustomAttribute(GetType(), typeof(BepInPluginAttribute));
            Logger = new ManualLogSource(info.Name);
        }

        public ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, which tests capture; real BepInEx passes messages to
        /// registered log listeners.
        /// </summary>
        public void LogError(object data) => Console.WriteLine($"[Error: {SourceName}] {data}");
    }
}
