/*
 * Keeps a count of completed operations in a file in the temp folder. SaveCompletedOperations
 * writes it as invariant digits. TakeCompletedOperations reads the file and deletes it, so the
 * count applies to one launch only; with no file it returns 0.
 */
namespace SoftwareRepairTool.AppStateManagement
{
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Carries the number of completed operations across a restart of the program.
    /// </summary>
    public static class AppState
    {
        private static readonly string StatePath = Path.Combine(Path.GetTempPath(), "SoftwareRepairTool.state");

        public static void SaveCompletedOperations(int count)
        {
            File.WriteAllText(StatePath, count.ToString(CultureInfo.InvariantCulture));
        }

        public static int TakeCompletedOperations()
        {
            if (!File.Exists(StatePath))
            {
                return 0;
            }

            var count = int.Parse(File.ReadAllText(StatePath), CultureInfo.InvariantCulture);
            File.Delete(StatePath);
            return count;
        }
    }
}
