// Shared fixture: runs the example host in its own process (the game's managers are static singletons) with a script of host states.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class HostRun
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>The game's log (the host's standard error).</summary>
        public readonly List<string> Log = new List<string>();
        public string Persistent;

        /// <summary>The temporary files and folders made for the running test; TempFiles removes them after it.</summary>
        public static readonly List<string> Made = new List<string>();

        /// <summary>A new path in the temporary folder, removed after the test.</summary>
        public static string Temp(string prefix, string extension = "")
        {
            string path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + extension);
            Made.Add(path);
            return path;
        }

        /// <summary>Starts the host on a persistent folder (a new one unless given), feeds the script, and keeps what it printed.
        /// An option (--sdk-example) goes before the folder.</summary>
        public static HostRun Start(string script, string persistent = null, string sdkJson = null, string option = null, IDictionary<string, string> env = null)
        {
            var run = new HostRun { Persistent = persistent ?? Temp("avatar-test-") };
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + (option != null ? option + " " : "") + "\"" + run.Persistent + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (sdkJson != null) psi.Environment["HOST_SDK_JSON"] = sdkJson;
            if (env != null) foreach (var e in env) psi.Environment[e.Key] = e.Value;
            using (var p = Process.Start(psi))
            {
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (run.Log) run.Log.Add(e.Data); };
                p.BeginErrorReadLine();
                p.StandardInput.Write(script.Replace("\r", ""));
                p.StandardInput.Close();
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null) run.Lines.Add(line);
                Assert.True(p.WaitForExit(120000), "host did not stop");
                p.WaitForExit();
            }
            return run;
        }

        /// <summary>The messages sent to the host, as "state json".</summary>
        public List<string> Sent => Lines.Where(l => l.StartsWith("> ")).Select(l => l.Substring(2)).ToList();

        public List<string> SentState(string state) => Sent.Where(l => l.StartsWith(state + " ")).Select(l => l.Substring(state.Length + 1)).ToList();
    }

    /// <summary>A test class whose tests each remove, when done, the temporary files and folders they made.</summary>
    public abstract class TempFiles : IDisposable
    {
        public void Dispose()
        {
            foreach (string path in HostRun.Made)
                if (Directory.Exists(path)) Directory.Delete(path, true);
                else File.Delete(path);
            HostRun.Made.Clear();
        }
    }
}
