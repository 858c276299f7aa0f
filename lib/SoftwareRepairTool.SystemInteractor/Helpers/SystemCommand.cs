/*
 * Runs a program with no window, captures its standard output, and logs the command line with its
 * exit code. The output is read to the end before WaitForExit, so a child that fills the pipe
 * buffer cannot stall the wait.
 */
namespace SoftwareRepairTool.SystemInteractor.Helpers
{
    using System.Diagnostics;
    using SoftwareRepairTool.Diagnostics;

    public static class SystemCommand
    {
        public static int Run(string fileName, string arguments, out string output)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                MainEventSource.Log.CommandCompleted(fileName + " " + arguments, process.ExitCode);
                return process.ExitCode;
            }
        }
    }
}
