/*
 * Stand-in for BepInEx's ManualLogSource, written from the plug-in's callers: each message goes to
 * the console as one line "[Level:Source] message".
 */
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) { write("Info", data); }
        public void LogWarning(object data) { write("Warning", data); }
        public void LogError(object data) { write("Error", data); }

        void write(string level, object data)
        {
            Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}
