/*
 * Runs DaltenixOta's update on the stub keyboard. Connect writes the devices file, waits for
 * exactly one match, connects, and requests the device information once connected. It then
 * requires an update to be offered. Upgrade starts the update and waits for the final message.
 * Progress values are collected separately from the end message. AssertSent checks the end type,
 * the bytes the keyboard received and the shape of the progress values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using Windows.Devices.Bluetooth;
using Xunit;

namespace CD34_Update_Tool.Tests
{
    /// <summary>
    /// The update, through DaltenixOta as Form1 drives it, on the stand-in keyboard.
    /// </summary>
    public class UpdateTests
    {
        readonly DaltenixOta ota = new DaltenixOta();
        readonly List<int> progress = new List<int>();
        /// <summary>
        /// Set when device information arrives; Connect waits up to 5 seconds for it.
        /// </summary>
        readonly ManualResetEventSlim informed = new ManualResetEventSlim();
        /// <summary>
        /// Set by any message other than Progress; endType and endMessage hold the latest such
        /// message.
        /// </summary>
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        List<string> found;
        MsgType endType;
        string endMessage;

        /// <summary>
        /// Finds, connects and reads the keyboard, and checks that an update is offered.
        /// </summary>
        void Connect(string software, int battery = 80)
        {
            Devices.Write(Devices.Line(software, battery));
            ota.OnDeviceScan += list => found = list;
            ota.OnConnected += connected =>
            {
                if (connected)
                {
                    ota.GetDeviceInfomation();
                }
            };
            ota.OnDeviceInfoReceive += info => informed.Set();
            ota.MessageChanged += (type, message, data) =>
            {
                // This lock pairs with the one in AssertSent, so the list and the end fields are
                // not read while a handler is writing them.
                lock (progress)
                {
                    if (type == MsgType.Progress)
                    {
                        progress.Add(int.Parse(message));
                        return;
                    }
                    endType = type;
                    endMessage = message;
                }
                ended.Set();
            };
            ota.FindDevice(Devices.Keyboard);
            // SpinUntil polls for up to 5 seconds, and exactly one matching device must be found.
            Assert.True(SpinWait.SpinUntil(() => found != null && found.Count == 1, 5000));
            ota.ConnectDevice(found[0]);
            Assert.True(informed.Wait(5000));
            Assert.True(ota.CheckUpdate().Item1);
        }

        void Upgrade(bool isLocal, string path)
        {
            ota.Upgrade(isLocal, path);
            Assert.True(ended.Wait(30000));
        }

        void AssertSent(byte[] image)
        {
            Assert.Equal(MsgType.Success, endType);
            Assert.Equal(image, Keyboard.Received(found[0]));
            lock (progress)
            {
                Assert.NotEmpty(progress);
                // Values must lie from 0 to 99, never fall, and end above where they started.
                Assert.All(progress, value => Assert.InRange(value, 0, 99));
                Assert.Equal(progress.OrderBy(value => value), progress);
                Assert.True(progress.Last() > progress.First());
            }
        }

        [Theory]
        [InlineData("CD34 1.0.0.150", "CD34_1_0_0_160")]
        [InlineData("CD34 2.0.0.100", "CD34_2_0_0_160")]
        public void UpdateSendsTheBundledImageThroughToSuccess(string software, string image)
        {
            Connect(software);
            Upgrade(false, "");
            // Reads the image by its resource name directly, giving the same bytes as the CD34_
            // properties of Resources.
            ResourceManager resources = new ResourceManager("CD34_Update_Tool.Properties.Resources", typeof(DaltenixOta).Assembly);
            AssertSent((byte[])resources.GetObject(image));
        }

        [Fact]
        public void ALowBatteryStopsTheUpdate()
        {
            // A level of 19 is below the stub keyboard's lowest allowed level of 20, so the update
            // must stop before any image byte arrives.
            Connect("CD34 1.0.0.150", 19);
            Upgrade(false, "");
            Assert.Equal(MsgType.Error, endType);
            Assert.Equal("Battery is low.", endMessage);
            Assert.Empty(Keyboard.Received(found[0]));
        }

        [Fact]
        public void UpgradeFromALocalFileSendsThatFile()
        {
            // 3000 bytes in a pattern repeating every 251 values, more than the stub keyboard's
            // 2048-byte batch, so the transfer crosses a batch boundary.
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i % 251)).ToArray();
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            Connect("CD34 1.0.0.150");
            Upgrade(true, path);
            AssertSent(image);
        }

        [Fact]
        public void UpgradeFromAFileThatCannotBeReadReportsNoFirmware()
        {
            Connect("CD34 1.0.0.150");
            // The path lies under a folder that does not exist, so reading the file fails.
            Upgrade(true, Path.Combine(Path.GetTempPath(), "no such folder", "firmware.bin"));
            Assert.Equal(MsgType.Error, endType);
            Assert.Equal("Upgrade error, firmware does not exist.", endMessage);
        }
    }
}
