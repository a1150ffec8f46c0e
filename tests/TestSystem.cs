using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the process's registry, event log and environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.TMFramework.Connectivity.Tests
{
    /// <summary>
    /// What the tests run on: a registry and an event log of their own, and a simulated hardware
    /// file that a test writes, served by the native stand-ins of stubs/ (built into the folder on
    /// LD_LIBRARY_PATH).
    /// </summary>
    static class TestSystem
    {
        public static readonly string Root;
        public static readonly string Stubs = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
        public static readonly EventLog Log;

        static TestSystem()
        {
            string dir = Path.GetDirectoryName(typeof(TestSystem).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            Root = dir;
            // Mono reads both when the registry and the first event log are first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewFolder());
            Environment.SetEnvironmentVariable("PXI_STATE_DIR", NewFolder());
            EventLog.CreateEventSource("AgPxiService", "AgilentIOLibraries");
            Log = new EventLog("AgilentIOLibraries", ".", "AgPxiService");
        }

        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "ixvara-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a hardware file of these records and points the stand-ins at it.</summary>
        public static void UseHardware(params string[] records)
        {
            string path = Path.Combine(NewFolder(), "hardware.txt");
            File.WriteAllLines(path, records);
            Environment.SetEnvironmentVariable("PXI_HW_FILE", path);
        }

        /// <summary>Empties the PXISA tree of the registry and the event log.</summary>
        public static void Reset()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PXISA", false);
            Log.Clear();
        }

        public static void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }

        /// <summary>Writes a file of these lines into a new folder and returns the folder.</summary>
        public static string WriteFolder(string name, params string[] lines)
        {
            string folder = NewFolder();
            File.WriteAllLines(Path.Combine(folder, name), lines);
            return folder;
        }

        public static bool Logged(string text)
        {
            foreach (EventLogEntry entry in Log.Entries)
                if (entry.Message.Contains(text))
                    return true;
            return false;
        }

        /// <summary>A fresh %windir%.</summary>
        public static string UseWindir()
        {
            string windir = NewFolder();
            Environment.SetEnvironmentVariable("windir", windir);
            return windir;
        }
    }
}
