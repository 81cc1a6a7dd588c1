namespace CD34_Update_Tool
{
    /// <summary>
    /// The step under way: a device information read or an update step. The names are dictionary keys through ToString().
    /// </summary>
    public enum Command
    {
        Init,
        Manufacture,
        ModelNumber,
        Firmware,
        Software,
        Battery,
        UpdateInfo,
        UpdateParameter,
        EnableUpdateStatus,
        OTA
    }
}
