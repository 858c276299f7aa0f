/*
 * Holds the title that App gives the main window.
 */
namespace SoftwareRepairTool.UIEngine
{
    using System.ComponentModel.Composition;

    [Export]
    public class AppUiStateController
    {
        public string Title { get; set; }
    }
}
