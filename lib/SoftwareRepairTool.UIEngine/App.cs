/*
 * Wraps the WinForms main window. InitializeComponent must run first, after CompositionContainer
 * is set, to build MainWindow and give it the title. Run blocks on the message loop until the
 * window closes. BringOnTop can be called from any thread because it posts its work to the
 * window's thread.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows.Forms;

    [Export]
    public class App
    {
        private MainWindow mainWindow;

        [Import]
        public AppUiStateController AppUiStateController { get; set; }

        public CompositionContainer CompositionContainer { get; set; }

        public void InitializeComponent()
        {
            Application.EnableVisualStyles();
            mainWindow = CompositionContainer.GetExportedValue<MainWindow>();
            mainWindow.Text = AppUiStateController.Title;
        }

        public void Run()
        {
            Application.Run(mainWindow);
        }

        public void BringOnTop(bool topMost)
        {
            mainWindow.BeginInvoke(new Action(() =>
            {
                mainWindow.WindowState = FormWindowState.Normal;
                mainWindow.Activate();
                mainWindow.TopMost = topMost;
            }));
        }
    }
}
