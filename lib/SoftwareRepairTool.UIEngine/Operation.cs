/*
 * Adapts a delegate into an IOperation. Execute returns the delegate's result and ignores the
 * progress argument, so null progress is accepted. WithProgressShare sets the share on this same
 * instance and returns it for chaining.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System;

    public class Operation : IOperation
    {
        private readonly Func<OperationResult> execute;

        public Operation(string name, Func<OperationResult> execute)
        {
            Name = name;
            this.execute = execute;
        }

        public string Name { get; private set; }

        public decimal ProgressShare { get; private set; }

        public IOperation WithProgressShare(decimal progressShare)
        {
            ProgressShare = progressShare;
            return this;
        }

        public virtual OperationResult Execute(IProgress<decimal> progress)
        {
            return execute();
        }
    }
}
