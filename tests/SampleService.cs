/*
 * Runs the service from the assembly holding IxvaRa under mono-service, isolated in a new folder:
 * environment variables point it at an edited copy of the sample hardware file, a copied registry,
 * a local event log, a windir and a state folder. Tests observe it only through files in that
 * folder, polling the event file for a state or the event log for a text. Dispose sends SIGTERM,
 * so a using block stops the service even when a test fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Agilent.TMFramework.Connectivity.Tests
{
    /// <summary>
    /// The service started as its users start it: mono-service on the sample system of
    /// stubs/sample, with a registry, event log, %windir% and state folder of its own.
    /// </summary>
    class SampleService : IDisposable
    {
        public readonly string Dir = TestSystem.NewFolder();
        readonly Process process;

        public string Windir { get { return Path.Combine(Dir, "windir"); } }
        public string EventFile { get { return Path.Combine(Dir, "state", "Global_Agilent_Shared_PXIRM_Event_{5DEC34FB-7521-4301-A969-AE95AB90EC56}"); } }
        public string DriverFile { get { return Path.Combine(Dir, "state", "PxiDriver"); } }

        /// <summary>Starts the service on the sample's hardware file with these replacements made in it.</summary>
        public SampleService(params string[] replacements)
        {
            string sample = Path.Combine(TestSystem.Root, "stubs", "sample");
            string hardware = File.ReadAllText(Path.Combine(sample, "hardware.txt"));
            // Replacements come in old/new pairs applied in order, so ("A","B","B","C") turns A
            // into C; an odd count makes the last replacements[i + 1] throw.
            for (int i = 0; i < replacements.Length; i += 2)
                hardware = hardware.Replace(replacements[i], replacements[i + 1]);
            File.WriteAllText(Path.Combine(Dir, "hardware.txt"), hardware);
            foreach (string file in Directory.GetFiles(Path.Combine(sample, "registry"), "values.xml", SearchOption.AllDirectories))
            {
                // Keeps each file's path below sample/registry, so sample/registry/x/values.xml is
                // copied to Dir/registry/x/values.xml.
                string copy = Dir + "/registry" + file.Substring(Path.Combine(sample, "registry").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // The placeholders become absolute paths of the sample and stubs folders.
                File.WriteAllText(copy, File.ReadAllText(file).Replace("@SAMPLE@", sample).Replace("@BUILD@", TestSystem.Stubs));
            }
            Directory.CreateDirectory(Windir);
            Directory.CreateDirectory(Path.Combine(Dir, "state"));

            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + Path.Combine(Dir, "IxvaRa.lock") + " " + typeof(IxvaRa).Assembly.Location);
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            start.EnvironmentVariables["windir"] = Windir;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["PXI_HW_FILE"] = Path.Combine(Dir, "hardware.txt");
            start.EnvironmentVariables["PXI_STATE_DIR"] = Path.Combine(Dir, "state");
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = TestSystem.Stubs;
            process = Process.Start(start);
        }

        /// <summary>Waits until the event's file says this state; returns what it says last.</summary>
        public string WaitForEvent(string state)
        {
            string text = null;
            // Up to 600 reads 100 ms apart, about a minute; the last read is returned, null if the
            // file never appeared, so callers compare it with state.
            for (int i = 0; i < 600 && text != state; i++)
            {
                Thread.Sleep(100);
                text = File.Exists(EventFile) ? File.ReadAllText(EventFile).Trim() : null;
            }
            return text;
        }

        /// <summary>Stops it as the service host does, with SIGTERM.</summary>
        public void Stop()
        {
            if (!process.HasExited)
            {
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                // Waits at most 30 seconds and does not throw if the process is still running.
                process.WaitForExit(30000);
            }
        }

        public bool Logged(string text)
        {
            // Searches every .log file at any depth under the eventlog folder.
            return Directory.GetFiles(Path.Combine(Dir, "eventlog"), "*.log", SearchOption.AllDirectories)
                .Any(file => File.ReadAllText(file).Contains(text));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
