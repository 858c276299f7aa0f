namespace SoftwareRepairTool.UIEngine
{
    using System;
    using System.Collections.Generic;

    public class OperationWithSuboperations : Operation, IOperationWithSuboperations
    {
        private readonly List<IOperation> subOperations = new List<IOperation>();

        public OperationWithSuboperations(string name)
            : base(name, null)
        {
        }

        public void AddSubOperation(IOperation operation)
        {
            subOperations.Add(operation);
        }

        /// <summary>
        /// Reports, out of 100, the shares of the finished sub-operations; stops at the first one
        /// that does not succeed and returns its result.
        /// </summary>
        public override OperationResult Execute(IProgress<decimal> progress)
        {
            var finished = 0m;
            foreach (var operation in subOperations)
            {
                var result = operation.Execute(new Progress<decimal>());
                if (result != OperationResult.Succeeded)
                {
                    return result;
                }

                finished += operation.ProgressShare;
                progress.Report(finished);
            }

            return OperationResult.Succeeded;
        }
    }
}
