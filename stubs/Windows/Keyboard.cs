// Stand-in for Windows' Bluetooth LE API and the keyboard: one keyboard of the devices file, with its
// device information and its side of the update exchange.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public class Keyboard
    {
        private const int Ready = 100000;
        private const byte MinimumBattery = 20;
        private const int WaitTimeout = 1000;
        private const int RestartTimeout = 3000;
        private const int BatchLength = 2048;
        private const int PacketData = 235;
        private const int PacketsPerBatch = (BatchLength + PacketData - 1) / PacketData;
        // An answer crosses the radio link a few connection intervals after the write, in milliseconds.
        private const int LinkLatency = 50;

        private static readonly Dictionary<string, Keyboard> opened = new Dictionary<string, Keyboard>();

        internal readonly string Id;
        internal readonly string Name;
        internal readonly bool Connected;
        private readonly string[] fields;

        private readonly List<byte> image = new List<byte>();
        private readonly Timer idle;
        private int packets;
        private GattCharacteristic notifier;
        private Task replies = Task.FromResult(0);

        private Keyboard(int lineNumber, string line)
        {
            fields = line.Split('|');
            Id = "BluetoothLE#" + lineNumber;
            Name = fields[0];
            Connected = bool.Parse(fields[1]);
            idle = new Timer(state => Done());
        }

        /// <summary>
        /// The devices file: BLE_DEVICES, else ble-devices.txt beside this assembly. One device a line,
        /// Name|Connected|Manufacturer|Model|Firmware|Software|Battery; lines starting with # are skipped.
        /// </summary>
        internal static List<Keyboard> ReadAll()
        {
            string path = Environment.GetEnvironmentVariable("BLE_DEVICES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Keyboard).Assembly.Location), "ble-devices.txt");
            }
            string[] lines = File.ReadAllLines(path);
            List<Keyboard> keyboards = new List<Keyboard>();
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length > 0 && !lines[i].StartsWith("#"))
                {
                    keyboards.Add(new Keyboard(i + 1, lines[i]));
                }
            }
            return keyboards;
        }

        internal static Keyboard Open(string id)
        {
            Keyboard keyboard = ReadAll().Find(k => k.Id == id);
            lock (opened)
            {
                if (keyboard != null)
                {
                    opened[id] = keyboard;
                }
            }
            return keyboard;
        }

        /// <summary>
        /// The image bytes that the keyboard last opened under this id has received.
        /// </summary>
        public static byte[] Received(string deviceId)
        {
            Keyboard keyboard;
            lock (opened)
            {
                keyboard = opened[deviceId];
            }
            lock (keyboard)
            {
                return keyboard.image.ToArray();
            }
        }

        internal IReadOnlyList<GattDeviceService> Services()
        {
            notifier = new GattCharacteristic(0xe601, GattCharacteristicProperties.Notify);
            return new[]
            {
                new GattDeviceService(0x180a,
                    new GattCharacteristic(0x2a29, GattCharacteristicProperties.Read, Encoding.ASCII.GetBytes(fields[2])),
                    new GattCharacteristic(0x2a24, GattCharacteristicProperties.Read, Encoding.ASCII.GetBytes(fields[3])),
                    new GattCharacteristic(0x2a26, GattCharacteristicProperties.Read, Encoding.ASCII.GetBytes(fields[4])),
                    new GattCharacteristic(0x2a28, GattCharacteristicProperties.Read, Encoding.ASCII.GetBytes(fields[5]))),
                // An empty Battery field leaves the battery service out.
                fields[6].Length == 0 ? null : new GattDeviceService(0x180f,
                    new GattCharacteristic(0x2a19, GattCharacteristicProperties.Read, new[] { byte.Parse(fields[6]) })),
                new GattDeviceService(0xe600,
                    notifier,
                    new GattCharacteristic(0xe602, GattCharacteristicProperties.WriteWithoutResponse, null, Write))
            }.Where(service => service != null).ToList();
        }

        /// <summary>
        /// Takes what the tool writes to e602 and answers on e601.
        /// </summary>
        private void Write(byte[] data)
        {
            lock (this)
            {
                if (data.Length < 2 || data[0] != 0x09)
                {
                    return;
                }
                switch (data[1])
                {
                    case 0x01: // update information: the status code and the lowest battery level
                        Reply(new byte[] { 0x09, 0x01, 0x7F, 0x03 }, BigEndian(Ready, 3), new byte[] { 0x00, 0x00, 0x00, MinimumBattery });
                        break;
                    case 0x02: // update parameters: the wait and restart timeouts
                        Reply(new byte[] { 0x09, 0x02, 0x7F, 0x02 }, BigEndian(WaitTimeout, 2), new byte[] { 0x00, 0x02 }, BigEndian(RestartTimeout, 2));
                        break;
                    case 0x09: // enable the update: the offset to start at and the batch length
                        if (data.Length > 4 && data[4] == 1)
                        {
                            image.Clear();
                            packets = 0;
                            Reply(new byte[] { 0x09, 0x03, 0x7F, 0x04 }, BigEndian(image.Count, 4), new byte[] { 0x00, 0x04 }, BigEndian(BatchLength, 4));
                        }
                        break;
                    case 0x04: // an image packet
                        image.AddRange(data.Skip(3));
                        idle.Change(WaitTimeout, Timeout.Infinite);
                        if (++packets % PacketsPerBatch == 0)
                        {
                            Reply(new byte[] { 0x09, 0x03, 0x7F });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// No packet for the wait timeout: the image is complete.
        /// </summary>
        private void Done()
        {
            lock (this)
            {
                Console.WriteLine("Keyboard {0} received {1} image bytes", Name, image.Count);
                Reply(new byte[] { 0x09, 0x06 });
            }
        }

        /// <summary>
        /// Answers off the writer's thread, in the order written, once the answer has crossed the link.
        /// </summary>
        private void Reply(params byte[][] parts)
        {
            byte[] data = parts.SelectMany(part => part).ToArray();
            replies = replies.ContinueWith(task =>
            {
                Thread.Sleep(LinkLatency);
                notifier.Notify(data);
            }, TaskScheduler.Default);
        }

        private static byte[] BigEndian(int value, int length)
        {
            return Enumerable.Range(1, length).Select(i => (byte)(value >> (8 * (length - i)))).ToArray();
        }
    }
}
