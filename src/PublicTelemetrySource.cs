/*
 * Supplies "Public" as the telemetry source name to anything that imports ITelemetrySource.
 */
namespace SoftwareRepairTool.Public
{
    using System.ComponentModel.Composition;
    using SoftwareRepairTool.Telemetry;

    [Export(typeof(ITelemetrySource))]
    public class PublicTelemetrySource : ITelemetrySource
    {
        public string Source()
        {
            return "Public";
        }
    }
}
