using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace garrazo.Tests
{
    /// <summary>
    /// Runs the built fenvomexvss.exe as its caller does: a child process with one argument, in a
    /// temporary working folder beside temporary log, destination and source folders. TMPDIR is that
    /// folder too, so the AlphaVSS stand-in keeps its snapshot sets there.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public readonly string Work = Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N"));
        public string Log => Path.Combine(Work, "log");
        public string Dest => Path.Combine(Work, "dest");
        public string Source => Path.Combine(Work, "src");

        public ProgramRun()
        {
            Directory.CreateDirectory(Log);
            Directory.CreateDirectory(Dest);
            Directory.CreateDirectory(Source);
        }

        /// <summary>Fills {log}, {dest} and {src} into the argument and runs the program until it ends.</summary>
        public void Start(string argument)
        {
            var info = new ProcessStartInfo("mono")
            {
                Arguments = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fenvomexvss.exe") + (argument.Length == 0 ? ""
                    : " \"" + argument.Replace("{log}", Log).Replace("{dest}", Dest).Replace("{src}", Source) + "\""),
                WorkingDirectory = Work,
                UseShellExecute = false,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["TMPDIR"] = Work;
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(60000), "the program did not end by itself");
                Assert.Equal(0, process.ExitCode);
            }
        }

        public string Read(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose() => Directory.Delete(Work, true);
    }
}
