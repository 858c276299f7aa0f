// The tests set the process's environment for the stand-ins, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SoftwareRepairTool.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Starts the built program as a user would, with the stand-ins first on PATH and its own temp
    /// folder.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Five directories up from the test binaries, then stubs/bin; SequenceTests also puts this
        /// folder first on PATH.
        /// </summary>
        internal static readonly string StubsBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));

        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own directory under a fresh
        /// GUID.
        /// </summary>
        private readonly string tempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        [Fact]
        public void ASecondLaunchHandsOverToTheRunningInstance()
        {
            using (var first = Start(string.Empty))
            {
                try
                {
                    // Waiting for this line gives the first instance time to take its lock before
                    // the second launch.
                    Assert.Contains("WriteMachineInfo: Contoso, Surface Laptop 3, Microsoft Windows 10 Pro, SRT-2026-0042, Mobile", WaitFor("SoftwareRepairTool.log", "WriteMachineInfo"));
                    var second = Start("one two");
                    // A second instance that ran the app instead of handing over would keep
                    // running and fail this 30-second wait.
                    Assert.True(second.WaitForExit(30000));
                    // Both processes append to the same log; the test waits for the
                    // already-running line that carries the first process's id, then checks that
                    // the second logged its own start.
                    Assert.Contains("ApplicationStart: " + second.Id, WaitFor("SoftwareRepairTool.log", "ApplicationAlreadyRunning: " + first.Id));
                }
                finally
                {
                    // In finally, so no process is left running when an assertion fails.
                    first.Kill();
                }
            }
        }

        [Fact]
        public void TheRestartedProgramGoesOnAfterTheCompletedOperations()
        {
            // A saved 6 starts the program at index 6, which in the order SequenceTests checks is
            // Windows Update and then Restart the computer.
            File.WriteAllText(Path.Combine(tempPath, "SoftwareRepairTool.state"), "6");
            using (var program = Start(string.Empty))
            {
                try
                {
                    // Exactly these two lines show that no earlier step's tool ran and that the
                    // license question was skipped.
                    Assert.Equal("UsoClient ScanInstallWait\nshutdown /r /t 0\n", WaitFor("tools.log", "shutdown"));
                    // TakeCompletedOperations deletes the file when it reads it.
                    Assert.False(File.Exists(Path.Combine(tempPath, "SoftwareRepairTool.state")));
                }
                finally
                {
                    program.Kill();
                }
            }
        }

        private Process Start(string arguments)
        {
            // UseShellExecute must be false for EnvironmentVariables to reach the child.
            var startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoftwareRepairTool.Public.exe"), arguments) { UseShellExecute = false };
            // On Unix, Path.GetTempPath follows TMPDIR, so the program's state, lock and log files
            // land in tempPath.
            startInfo.EnvironmentVariables["TMPDIR"] = tempPath;
            // The tests expect each tool run to append its command line to this file.
            startInfo.EnvironmentVariables["SRT_TOOLS_LOG"] = Path.Combine(tempPath, "tools.log");
            startInfo.EnvironmentVariables["PATH"] = StubsBin + Path.PathSeparator + startInfo.EnvironmentVariables["PATH"];
            return Process.Start(startInfo);
        }

        private string WaitFor(string fileName, string text)
        {
            var path = Path.Combine(tempPath, fileName);
            // 120 tries 500 ms apart wait about a minute; the file is read again on every try
            // because the program keeps appending to it.
            for (var tries = 0; tries < 120; tries++)
            {
                // A file not yet created counts as empty instead of throwing.
                var content = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
                if (content.Contains(text))
                {
                    return content;
                }

                Thread.Sleep(500);
            }

            throw new TimeoutException(text + " not in " + fileName);
        }
    }
}
