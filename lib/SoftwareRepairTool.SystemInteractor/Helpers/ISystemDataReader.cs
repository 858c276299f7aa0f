/*
 * Reads facts about the machine; SystemDataReader gets each one from wmic.
 */
namespace SoftwareRepairTool.SystemInteractor.Helpers
{
    public interface ISystemDataReader
    {
        string ReadDeviceSerialNumber();

        string ReadDeviceModelName();

        string ReadOperatingSystemName();

        string ReadDeviceManufacturerName();

        DeviceType ReadDeviceType();
    }
}
