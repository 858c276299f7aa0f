/*
 * Lists the operations MainWindow runs in order, indexed for resuming.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System.Collections.Generic;

    public interface IOperationsSequence
    {
        IEnumerable<IOperation> OperationsSequence { get; }
    }
}
