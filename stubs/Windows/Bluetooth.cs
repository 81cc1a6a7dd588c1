// Stand-in for Windows' Bluetooth LE API and the keyboard: a device of the devices file, as the tool opens it.
using System.Collections.Generic;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public enum BluetoothCacheMode
    {
        Cached,
        Uncached
    }

    public class BluetoothLEDevice
    {
        private readonly Keyboard keyboard;

        private BluetoothLEDevice(Keyboard keyboard)
        {
            this.keyboard = keyboard;
            DeviceInformation = new DeviceInformation(keyboard.Id, keyboard.Name);
            ConnectionStatus = keyboard.Connected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;
        }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public DeviceInformation DeviceInformation { get; }

        public string Name => keyboard.Name;

        public BluetoothConnectionStatus ConnectionStatus { get; }

        /// <summary>
        /// Reads the device's line of the devices file as it is now; an id with no line gives null.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            Keyboard keyboard = Keyboard.Open(deviceId);
            return new AsyncOperation<BluetoothLEDevice>(keyboard == null ? null : new BluetoothLEDevice(keyboard));
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode = BluetoothCacheMode.Cached)
        {
            if (ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                return new AsyncOperation<GattDeviceServicesResult>(new GattDeviceServicesResult(GattCommunicationStatus.Success, keyboard.Services()));
            }
            return new AsyncOperation<GattDeviceServicesResult>(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new List<GattDeviceService>()));
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    // The tool imports this namespace but uses nothing in it.
    internal static class Unused
    {
    }
}
