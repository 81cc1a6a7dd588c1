/*
 * Finds nearby Bluetooth endpoints with one DeviceWatcher and keeps those whose name contains the
 * requested text and that are currently connected. They are reported through OnDeviceScan with
 * state 0 when added and 1 when removed. Accepted devices are stored in informations, keyed by id,
 * which GetBLEDeviceAsync and GetConnectBLEDeviceAsync read to build BLEDevice objects. The
 * watcher stops itself when enumeration completes. FindDevice either starts it at once or, if it
 * is busy, stops it and sets isKeepWatch so that the Stopped handler restarts it. Connection
 * checks in Matching finish asynchronously, after the Added callback has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Enumeration;

namespace CD34_Update_Tool
{
    class DeviceSearch
    {
        #region 属性
        /// <summary>
        /// Set by FindDevice. Added matches it as a case-insensitive substring, so "" admits every
        /// named device; the GetConnect methods need an exact match.
        /// </summary>
        private string localName { set; get; }
        /// <summary>
        /// Holds only devices that Matching saw connected; it is cleared at the start of each
        /// search.
        /// </summary>
        Dictionary<string, DeviceInformation> informations = null;
        public DeviceInformation CurrentDeviceInfo { get; set; }
        private DeviceWatcher deviceWatcher;
        /// <summary>
        /// True only between a FindDevice call that found the watcher busy and the Stopped event
        /// that restarts it.
        /// </summary>
        private bool isKeepWatch;
        #endregion

        #region 委托和事件
        /// <summary>
        /// State is 0 when a connected device is accepted and 1 when a stored device is removed.
        /// </summary>
        public delegate void DeviceScanEvent(DeviceInformation di, int state);

        public delegate void DeviceWatcherStoped();

        public event DeviceWatcherStoped OnWatcherStoped;
        public event DeviceScanEvent OnDeviceScan;

        #endregion

        public DeviceSearch()
        {
            InitBleDeviceWatcher();
        }

        ~DeviceSearch()
        {
            CurrentDeviceInfo = null;
        }

        #region 扫描和发现

        void InitBleDeviceWatcher()
        {
            informations = new Dictionary<string, DeviceInformation>();
            string selector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
            String[] requestedProperties = { "System.Devices.Aep.IsConnected" };
            // Created once and reused: every search restarts this same watcher, so the handlers
            // below are attached only once.
            deviceWatcher = DeviceInformation.CreateWatcher(
                selector,
                requestedProperties,
                DeviceInformationKind.AssociationEndpoint);

            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Updated += DeviceWatcher_Updated;
            deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
            deviceWatcher.Stopped += DeviceWatcher_Stopped;
            deviceWatcher.Removed += DeviceWatcher_Removed;
        }

        // 扫描发现
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            // Devices with empty names are skipped. Matching is not awaited, so this returns
            // before the connection check finishes.
            if (deviceInfo.Name.Length>0 && deviceInfo.Name.ToLower().Contains(localName.ToLower()))
            {
                Console.WriteLine(String.Format("发现设备:{0}-{1}", deviceInfo.Name, deviceInfo.Id));
                //发现设备
                Matching(deviceInfo);
                
            }
        }

        // 更新
        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {

        }



        // 搜索完成
        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            Console.WriteLine("枚举结束");
            if (deviceWatcher != null && sender == deviceWatcher)
            {
                // Stopping here makes each search a single enumeration pass rather than continuous
                // watching.
                deviceWatcher.Stop();
            }
        }

        // 搜索结束
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
            // Raised for every stop, whether after enumeration, after StopWatcher, or before an
            // isKeepWatch restart.
            if (OnWatcherStoped != null)
            {
                OnWatcherStoped();
            }

            // Set by FindDevice when a search is asked for while the watcher is still running; the
            // watcher is restarted here once it has fully stopped, and the flag is cleared so the
            // restart happens only once. Earlier results are cleared, as FindDevice does.
            if (isKeepWatch)
            {
                isKeepWatch = false;
                informations.Clear();
                deviceWatcher.Start();
            }
        }

        // 删除设备
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // Only ids that Matching accepted are reported as removed.
            if (informations != null && informations.ContainsKey(args.Id))
            {
                DeviceInformation info = informations[args.Id];
                informations.Remove(args.Id);
                Console.WriteLine("BLE Remove :" + args.Id);
                OnDeviceScan?.Invoke(info, 1);
            }
        }
        #endregion

        #region 获取该设备的BluetoothLEDevice
        public async Task<BluetoothLEDevice> GetConnectedAsync(string devid)
        {
            BluetoothLEDevice btDevice = await BluetoothLEDevice.FromIdAsync(devid);
            Console.WriteLine("==="+btDevice?.Name);
            // Unlike the search, this needs an exact, case-sensitive name match and a live
            // connection, otherwise it returns null, as it does for an unavailable device.
            if (btDevice != null && (btDevice.Name.Equals(this.localName)) && btDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                return btDevice;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Makes no Bluetooth call and completes synchronously. It wraps stored info and returns
        /// null for an id not found in the current search.
        /// </summary>
        public async Task<BLEDevice> GetBLEDeviceAsync(string devid)
        {
            BLEDevice device = null;
            if (informations.ContainsKey(devid))
            {
                DeviceInformation di = informations[devid];
                device = new BLEDevice(di);                
            }
            return device;
        }

        /// <summary>
        /// 获取已连接的键盘实体
        /// 目前只支持单个键盘链接，如果检测到，则只执行第一个查询到的
        /// </summary>
        /// <returns></returns>
        public async Task<BLEDevice> GetConnectBLEDeviceAsync()
        {
            // A device is returned only when exactly one stored entry is connected under the exact
            // name; zero or several matches give null.
            int count = 0;
            BLEDevice bleDevice = null;
            // Each stored device is opened again; failures are logged and skipped, so one
            // unreachable entry does not stop the loop. A copy is walked, since the watcher's
            // callbacks may change the stored devices while a device is opened.
            foreach (KeyValuePair<string, DeviceInformation> kv in informations.ToList())
            {
                try
                {
                    BluetoothLEDevice btDevice = await BluetoothLEDevice.FromIdAsync(kv.Value.Id);
                    // If FromIdAsync returns null, reading Name throws; the catch below logs it
                    // and moves on to the next entry.
                    if ((btDevice.Name.Equals(this.localName)) && btDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                    {
                        bleDevice = new BLEDevice(kv.Value);
                        count++;
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return count==1? bleDevice : null;
        }

        

        public void FindDevice(string deviceName = "")
        {
            try
            {
                this.localName = deviceName;

                // Created or Stopped means the watcher can start now; any other status means it is
                // still running or stopping, so it is stopped and the restart is left to
                // DeviceWatcher_Stopped.
                if (deviceWatcher != null && (deviceWatcher.Status == DeviceWatcherStatus.Created || deviceWatcher.Status == DeviceWatcherStatus.Stopped))
                {
                    informations.Clear();
                    deviceWatcher.Start();
                }
                else
                {
                    isKeepWatch = true;
                    // For example, if a second search is asked for mid-enumeration, Stop runs;
                    // when the Stopped event fires, the list is cleared and the watcher restarts
                    // with the new localName already set.
                    deviceWatcher.Stop();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public void StopWatcher()
        {
            // No call is made when the watcher is not in the Started state; after enumeration
            // completes, the watcher is already being stopped by
            // DeviceWatcher_EnumerationCompleted.
            if(deviceWatcher != null && deviceWatcher.Status == DeviceWatcherStatus.Started)
            {
                deviceWatcher.Stop();
            }
        }

        /// <summary>
        /// The returned Task ends at once, and the real work runs in the Completed callback.
        /// Devices that are not connected are dropped without being reported. OnDeviceScan fires
        /// even for an id already stored, and DaltenixOta ignores such duplicates.
        /// </summary>
        private async Task Matching(DeviceInformation deviceInfo)
        {
            try
            {
                BluetoothLEDevice.FromIdAsync(deviceInfo.Id).Completed = async (asyncInfo, asyncStatus) =>
                {
                    if (asyncStatus == Windows.Foundation.AsyncStatus.Completed)
                    {
                        BluetoothLEDevice bleDevice = asyncInfo.GetResults();
                        if(bleDevice == null) return;
                        if (bleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                        {
                            if (!informations.ContainsKey(deviceInfo.Id))
                            {
                                informations.Add(deviceInfo.Id, deviceInfo);
                            }                            
                            OnDeviceScan?.Invoke(deviceInfo,0);
                        }
                    }
                };
            }
            catch (Exception e)
            {
                string msg = "没有发现设备" + e.ToString();                
            }

        }
    }
}
