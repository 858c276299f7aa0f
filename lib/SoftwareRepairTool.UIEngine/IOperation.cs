/*
 * A named step: ProgressShare is its part of the bar, and Execute runs it.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System;

    public interface IOperation
    {
        string Name { get; }

        decimal ProgressShare { get; }

        IOperation WithProgressShare(decimal progressShare);

        OperationResult Execute(IProgress<decimal> progress);
    }
}
