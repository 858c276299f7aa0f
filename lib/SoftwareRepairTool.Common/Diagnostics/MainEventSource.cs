/*
 * Formats each program event as one Trace line: the local time in round-trip form, the event name,
 * then the values joined by commas. For example, OperationCompleted with s, n and Succeeded gives
 * "T OperationCompleted: s, n, Succeeded". Every public method only names its event and passes its
 * arguments to Write. The line then goes to whatever Trace listeners are registered, such as the
 * one that appends to the log file. The single instance is reached through Log.
 */
namespace SoftwareRepairTool.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The program's events, one line each, through Trace: Mono's EventSource hands no events to
    /// listeners.
    /// </summary>
    public sealed class MainEventSource
    {
        public static readonly MainEventSource Log = new MainEventSource();

        private MainEventSource()
        {
        }

        public void ApplicationStart(int processId)
        {
            Write("ApplicationStart", processId);
        }

        public void AppStartupFeatures(string features)
        {
            Write("AppStartupFeatures", features);
        }

        public void WriteApplicationInfo(string productName, string productVersion)
        {
            Write("WriteApplicationInfo", productName, productVersion);
        }

        public void WriteCommandLine(string commandLine)
        {
            Write("WriteCommandLine", commandLine);
        }

        public void WriteTimeZone(string baseUtcOffset)
        {
            Write("WriteTimeZone", baseUtcOffset);
        }

        public void WriteOsVersion(string osVersion)
        {
            Write("WriteOsVersion", osVersion);
        }

        public void ChangeCurrentCulture(string culture)
        {
            Write("ChangeCurrentCulture", culture);
        }

        public void ApplicationClose(int processId)
        {
            Write("ApplicationClose", processId);
        }

        public void UnhandledException(string exception)
        {
            Write("UnhandledException", exception);
        }

        public void UnexpectedErrorOccurred(string message, string exception)
        {
            Write("UnexpectedErrorOccurred", message, exception);
        }

        public void WriteMachineInfo(string manufacturer, string model, string osName, string serialNumber, string deviceType)
        {
            // ProgramTests matches this line by text, so the order of these five values is fixed.
            Write("WriteMachineInfo", manufacturer, model, osName, serialNumber, deviceType);
        }

        public void ApplicationAlreadyRunning(int processId)
        {
            Write("ApplicationAlreadyRunning", processId);
        }

        public void OperationCompleted(string source, string operationName, string result)
        {
            Write("OperationCompleted", source, operationName, result);
        }

        public void CommandCompleted(string commandLine, int exitCode)
        {
            Write("CommandCompleted", commandLine, exitCode);
        }

        private static void Write(string eventName, params object[] values)
        {
            // ProgramTests looks for text such as "ApplicationStart: " followed by a process id,
            // so changing this layout breaks those checks.
            Trace.WriteLine(string.Format("{0:O} {1}: {2}", DateTime.Now, eventName, string.Join(", ", values)));
        }
    }
}
