/*
 * An operation that takes sub-operations through AddSubOperation before running.
 */
namespace SoftwareRepairTool.UIEngine
{
    public interface IOperationWithSuboperations : IOperation
    {
        void AddSubOperation(IOperation operation);
    }
}
