/*
 * Restarting makes MainWindow save the next index and close.
 */
namespace SoftwareRepairTool.UIEngine
{
    public enum OperationResult
    {
        Succeeded,
        Failed,
        Restarting
    }
}
