using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CD34_Update_Tool.Tests
{
    /// <summary>
    /// Devices files for the stand-in keyboard: each test writes its own and points BLE_DEVICES at it.
    /// </summary>
    static class Devices
    {
        public const string Keyboard = "GALVORIO Ultrathin Keyboard";

        public static string Line(string software = "CD34 1.0.0.150", int? battery = 80, bool connected = true, string name = Keyboard)
        {
            return string.Join("|", name, connected, "GALVORIO", "CD34", software, software, battery);
        }

        public static string Write(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("BLE_DEVICES", path);
            return path;
        }
    }
}
