/*
 * Names the source that MainWindow logs with each completed operation.
 */
namespace SoftwareRepairTool.Telemetry
{
    public interface ITelemetrySource
    {
        string Source();
    }
}
