// Stand-in for Windows' Bluetooth LE API and the keyboard: device enumeration over the devices file.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        Stopping,
        Stopped
    }

    public class DeviceInformation
    {
        internal DeviceInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();

        /// <summary>
        /// Every watcher lists the devices of the devices file, whatever it is asked for.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceInformationUpdate
    {
        /// <summary>
        /// Id is never set, so it is always null, unlike Windows, which gives the updated device's
        /// id.
        /// </summary>
        public string Id { get; }
    }

    public class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        /// <summary>
        /// Start checks no status, unlike Windows, which throws InvalidOperationException unless
        /// the watcher is Created, Stopped or Aborted. The stub reads the file on the caller's
        /// thread and never raises Updated or Removed.
        /// </summary>
        public void Start()
        {
            List<Keyboard> devices = Keyboard.ReadAll();
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                foreach (Keyboard device in devices)
                {
                    Added?.Invoke(this, new DeviceInformation(device.Id, device.Name));
                }
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        /// <summary>
        /// The watcher is Stopped before Stopped is raised, so a handler may start it again.
        /// </summary>
        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopping;
            Task.Run(() =>
            {
                Status = DeviceWatcherStatus.Stopped;
                Stopped?.Invoke(this, null);
            });
        }
    }

    // Pairing: only the tool's unused pairing path names these, so they need only compile.
    public enum DevicePairingKinds
    {
        ConfirmOnly
    }

    public enum DevicePairingResultStatus
    {
        Paired
    }

    public class DevicePairingResult
    {
        public DevicePairingResultStatus Status { get; }
    }

    public class DevicePairingRequestedEventArgs
    {
        public void Accept()
        {
        }
    }

    public class DeviceInformationPairing
    {
        public bool IsPaired { get; }

        public DeviceInformationCustomPairing Custom { get; } = new DeviceInformationCustomPairing();
    }

    public class DeviceInformationCustomPairing
    {
        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            throw new NotSupportedException("Pairing is not part of the stand-in.");
        }
    }
}
