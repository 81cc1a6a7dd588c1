// Stand-in for Windows' Bluetooth LE API and the keyboard: the keyboard's GATT services and characteristics.
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
        AccessDenied
    }

    [Flags]
    public enum GattCharacteristicProperties
    {
        None = 0,
        Read = 2,
        WriteWithoutResponse = 4,
        Notify = 16
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1
    }

    public enum GattProtectionLevel
    {
        Plain
    }

    public enum GattWriteOption
    {
        WriteWithResponse,
        WriteWithoutResponse
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public class GattReadResult
    {
        internal GattReadResult(GattCommunicationStatus status, IBuffer value)
        {
            Status = status;
            Value = value;
        }

        public GattCommunicationStatus Status { get; }

        public IBuffer Value { get; }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }

        public IBuffer CharacteristicValue { get; }
    }

    public class GattDeviceService
    {
        private readonly GattCharacteristic[] characteristics;

        internal GattDeviceService(int shortUuid, params GattCharacteristic[] characteristics)
        {
            Uuid = GattCharacteristic.FullUuid(shortUuid);
            this.characteristics = characteristics;
        }

        public Guid Uuid { get; }

        /// <summary>
        /// Always reports Success with the fixed characteristics, whereas Windows can report
        /// Unreachable when the device is gone.
        /// </summary>
        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return new AsyncOperation<GattCharacteristicsResult>(new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics));
        }
    }

    public class GattCharacteristic
    {
        private readonly byte[] value;
        private readonly Action<byte[]> written;
        private bool notifying;

        internal GattCharacteristic(int shortUuid, GattCharacteristicProperties properties, byte[] value = null, Action<byte[]> written = null)
        {
            Uuid = FullUuid(shortUuid);
            CharacteristicProperties = properties;
            this.value = value ?? new byte[0];
            this.written = written;
        }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Guid Uuid { get; }

        public GattCharacteristicProperties CharacteristicProperties { get; }

        public GattProtectionLevel ProtectionLevel { get; set; }

        /// <summary>
        /// A 16-bit Bluetooth UUID on the Bluetooth base UUID.
        /// </summary>
        internal static Guid FullUuid(int shortUuid)
        {
            return new Guid(string.Format("0000{0:x4}-0000-1000-8000-00805f9b34fb", shortUuid));
        }

        /// <summary>
        /// The cache mode is ignored and the read always succeeds with the file's bytes, whereas on
        /// Windows Uncached reads the value from the device.
        /// </summary>
        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            return new AsyncOperation<GattReadResult>(new GattReadResult(GattCommunicationStatus.Success, CryptographicBuffer.CreateFromByteArray(value)));
        }

        /// <summary>
        /// Hands the bytes to the keyboard where the characteristic leads to it.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            // The write option is ignored and the status is always Success, whereas Windows sends
            // a write request or a write command as the option asks.
            byte[] bytes;
            CryptographicBuffer.CopyToByteArray(value, out bytes);
            written?.Invoke(bytes);
            return new AsyncOperation<GattCommunicationStatus>(GattCommunicationStatus.Success);
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            notifying = clientCharacteristicConfigurationDescriptorValue != GattClientCharacteristicConfigurationDescriptorValue.None;
            return new AsyncOperation<GattCommunicationStatus>(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// Raises ValueChanged, once notifications are on.
        /// </summary>
        internal void Notify(byte[] bytes)
        {
            if (notifying)
            {
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(CryptographicBuffer.CreateFromByteArray(bytes)));
            }
        }
    }
}
