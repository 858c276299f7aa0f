namespace SoftwareRepairTool.SystemInteractor.Helpers
{
    /// <summary>
    /// The values of Win32_ComputerSystem.PCSystemType.
    /// </summary>
    public enum DeviceType
    {
        Unspecified = 0,
        Desktop = 1,
        Mobile = 2,
        Workstation = 3
    }
}
