/*
 * Shows each repair step as a line in a list, with a progress bar beneath, and runs the composed
 * operations one after another once the form appears. Each operation executes on a pool thread.
 * Its result replaces its line and is logged with the telemetry source. A Failed result stops the
 * run, and a Restarting result saves the step count and closes the window.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using SoftwareRepairTool.AppStateManagement;
    using SoftwareRepairTool.Diagnostics;
    using SoftwareRepairTool.Telemetry;

    [Export]
    public class MainWindow : Form
    {
        private readonly IOperationsSequence operationsSequence;
        private readonly ITelemetrySource telemetrySource;
        private readonly ListBox stepsListBox = new ListBox { Dock = DockStyle.Fill };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom };

        [ImportingConstructor]
        public MainWindow(IOperationsSequence operationsSequence, ITelemetrySource telemetrySource)
        {
            this.operationsSequence = operationsSequence;
            this.telemetrySource = telemetrySource;
            Controls.Add(stepsListBox);
            Controls.Add(progressBar);
        }

        /// <summary>
        /// Runs the sequence from the step after those completed before a restart of the program.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            var operations = operationsSequence.OperationsSequence.ToList();
            // TakeCompletedOperations deletes the saved count, so only the first launch after a
            // restart skips steps; a saved 6 starts at the seventh operation.
            for (var index = AppState.TakeCompletedOperations(); index < operations.Count; index++)
            {
                var operation = operations[index];
                // Includes the shares of skipped steps, so the bar resumes where it stopped: with
                // shares 0,0,0,0,25,25,50,0, index 6 starts at 50.
                var finished = operations.Take(index).Sum(x => x.ProgressShare);
                var line = stepsListBox.Items.Add(operation.Name + "...");
                // Built on the UI thread, so reports update the bar there. A stage with share 50
                // after 50 finished that reports 10 sets 50 + 50 × 10 / 100 = 55.
                var progress = new Progress<decimal>(value => progressBar.Value = (int)Math.Round(finished + operation.ProgressShare * value / 100));
                var result = await Task.Run(() => operation.Execute(progress));
                stepsListBox.Items[line] = operation.Name + ": " + result;
                MainEventSource.Log.OperationCompleted(telemetrySource.Source(), operation.Name, result.ToString());
                // Later steps do not run, and the window stays open showing the failed line.
                if (result == OperationResult.Failed)
                {
                    return;
                }

                if (result == OperationResult.Restarting)
                {
                    // index + 1 counts the restarting step as done; when a sub-operation restarts,
                    // its whole stage is skipped next launch.
                    AppState.SaveCompletedOperations(index + 1);
                    Close();
                    return;
                }
            }
        }
    }
}
