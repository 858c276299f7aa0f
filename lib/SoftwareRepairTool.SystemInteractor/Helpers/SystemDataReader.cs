/*
 * Implements ISystemDataReader by running wmic once per class and property and parsing its
 * key=value output. It is exported as the ISystemDataReader for composition. SystemOperations also
 * calls Read directly for the battery status.
 */
namespace SoftwareRepairTool.SystemInteractor.Helpers
{
    using System.ComponentModel.Composition;
    using System.Text.RegularExpressions;

    [Export(typeof(ISystemDataReader))]
    public class SystemDataReader : ISystemDataReader
    {
        public string ReadDeviceSerialNumber()
        {
            return Read("Win32_BIOS", "SerialNumber");
        }

        public string ReadDeviceModelName()
        {
            return Read("Win32_ComputerSystem", "Model");
        }

        public string ReadOperatingSystemName()
        {
            return Read("Win32_OperatingSystem", "Caption");
        }

        public string ReadDeviceManufacturerName()
        {
            return Read("Win32_ComputerSystem", "Manufacturer");
        }

        public DeviceType ReadDeviceType()
        {
            int value;
            // For example, "PCSystemType=2" gives Mobile. A missing or non-numeric value gives
            // Unspecified, and a number outside the enum is cast through unchanged.
            return int.TryParse(Read("Win32_ComputerSystem", "PCSystemType"), out value) ? (DeviceType)value : DeviceType.Unspecified;
        }

        /// <summary>
        /// Reads one WMI property; null when wmic prints no value for it.
        /// </summary>
        internal static string Read(string className, string property)
        {
            string output;
            SystemCommand.Run("wmic", string.Format("path {0} get {1} /value", className, property), out output);
            // Multiline anchors ^ to each line, and (.*\S) drops trailing whitespace such as a
            // carriage return; a bare "Model=" line does not match, so Read returns null.
            var match = Regex.Match(output, "^" + property + @"=(.*\S)", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
