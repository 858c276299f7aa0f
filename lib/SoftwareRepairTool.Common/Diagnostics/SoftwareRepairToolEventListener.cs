namespace SoftwareRepairTool.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Writes every event of MainEventSource to SoftwareRepairTool.log in the temp folder while it
    /// lives.
    /// </summary>
    public sealed class SoftwareRepairToolEventListener : TraceListener
    {
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "SoftwareRepairTool.log");

        public SoftwareRepairToolEventListener()
        {
            Trace.Listeners.Add(this);
        }

        /// <summary>
        /// Appended line by line, so that a second launch's lines do not overwrite the running
        /// instance's.
        /// </summary>
        public override void Write(string message)
        {
            File.AppendAllText(LogPath, message);
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
