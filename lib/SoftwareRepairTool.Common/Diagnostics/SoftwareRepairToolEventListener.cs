namespace SoftwareRepairTool.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Writes every event of MainEventSource to SoftwareRepairTool.log in the temp folder while it
    /// lives.
    /// </summary>
    public sealed class SoftwareRepairToolEventListener : IDisposable
    {
        private readonly TextWriterTraceListener listener;

        public SoftwareRepairToolEventListener()
        {
            // Shared for writing so that a second launch logs into the same file.
            var stream = new FileStream(Path.Combine(Path.GetTempPath(), "SoftwareRepairTool.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            listener = new TextWriterTraceListener(stream);
            Trace.AutoFlush = true;
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            listener.Dispose();
        }
    }
}
