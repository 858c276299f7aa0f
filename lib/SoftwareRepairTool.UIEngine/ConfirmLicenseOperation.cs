/*
 * A sequence step that asks a Yes/No question about the license terms. It succeeds only on Yes; a
 * Failed result stops MainWindow's sequence.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Forms;

    [Export("ConfirmLicenseOperation", typeof(IOperation))]
    public class ConfirmLicenseOperation : Operation
    {
        public ConfirmLicenseOperation()
            : base("Accept the license terms", Confirm)
        {
        }

        private static OperationResult Confirm()
        {
            // Runs off the UI thread, so the question is asked on the main window's thread.
            var mainWindow = Application.OpenForms[0];
            // Takes the first open form as the main window. Invoke blocks this worker thread until
            // the user answers.
            var answer = (DialogResult)mainWindow.Invoke(new Func<DialogResult>(() => MessageBox.Show(mainWindow, "Do you accept the license terms?", mainWindow.Text, MessageBoxButtons.YesNo)));
            return answer == DialogResult.Yes ? OperationResult.Succeeded : OperationResult.Failed;
        }
    }
}
