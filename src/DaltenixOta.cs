/*
 * Wraps keyboard discovery, connection, version checking and firmware upgrade behind events for a
 * calling form. FindDevice starts a DeviceSearch scan, and its add and remove callbacks keep
 * deviceList current and raise OnDeviceScan. ConnectDevice stops the scan, builds a BLEDevice from
 * the search results and subscribes to it. Once the service scan reports "ok", notifications are
 * enabled and OnConnected(true) is raised. Calls must follow this order: connect, then
 * GetDeviceInfomation to fill the dev_ fields, then CheckUpdate to set CurrentVersion, then
 * Upgrade, which hands the device to Pixart and forwards its messages through MessageChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.Devices.Enumeration;

namespace CD34_Update_Tool
{
    /// <summary>
    /// 主要类
    /// | -- 该类是蓝牙库的主要类，用于升级包内和外部调用
    /// </summary>
    public class DaltenixOta
    {
        /// <summary>
        /// Receives deviceList itself, not a copy, so a subscriber's list keeps changing as later
        /// scan callbacks arrive.
        /// </summary>
        public delegate void DeviceScanEvent(List<string> deviceList);

        public delegate void ConnectedStateEvent(bool connected);

        public delegate void DeviceInfoReceiveEvent(Dictionary<string, string> dict);

        public delegate void MessageChangedEvent(MsgType type, string message, byte[] data = null);

        #region  变量
        private string dev_manufacture = "";
        private string dev_model = "";
        private string dev_firmware = "";
        private string dev_software = "";
        private int battery = 0;
        /// <summary>
        /// Set by CheckUpdate to the bundled version string for the keyboard's variant, or to ""
        /// for an unknown variant; Upgrade refuses to run while it is "".
        /// </summary>
        public string CurrentVersion = "";

        #endregion

        private DeviceSearch deviceSearch = null;
        /// <summary>
        /// Ids found in the current search, reset by FindDevice; listDevice is rebuilt on each
        /// callback and only its count is logged.
        /// </summary>
        private List<string> deviceList;
        private List<string> listDevice;

        
        protected BLEDevice deviceBLE;
        /// <summary>
        /// 自定义
        /// </summary>
        private Pixart pixart;
        private String[] sProducts;

        public event DeviceScanEvent OnDeviceScan;
        public event ConnectedStateEvent OnConnected;
        public event DeviceInfoReceiveEvent OnDeviceInfoReceive;
        public event MessageChangedEvent MessageChanged;

        /// <summary>
        /// One DeviceSearch, with its single watcher, serves every later search.
        /// </summary>
        public DaltenixOta()
        {
            deviceSearch = new DeviceSearch();
            deviceSearch.OnDeviceScan += DeviceSearch_OnDeviceScan;
            deviceSearch.OnWatcherStoped += DeviceSearch_OnWatcherStoped;
        }

        /// <summary>
        /// 查找设备根据名称
        /// 若为空则查找当前已配对的键盘
        /// </summary>
        /// <param name="name"></param>
        public void FindDevice(string name = "")
        {
            // Must happen before the scan starts, because DeviceSearch_OnDeviceScan reads this
            // list and ids from earlier searches must not carry over.
            deviceList = new List<string>();
            deviceSearch.FindDevice(name);
        }


        /// <summary>
        /// 连接键盘，根据搜索结果，deviceId，逐个尝试连接
        /// 注意异步调度
        /// </summary>
        /// <param name="deviceId"></param>
        public void ConnectDevice(string deviceId)
        {
            // Runs on a thread-pool thread, so OnConnected and the device's events can arrive off
            // the UI thread.
            Task.Run(() =>
            {
                deviceSearch.StopWatcher();
                Thread.Sleep(500);
                // This is null if deviceId was not found in the current search, which is reported
                // as a failed connection; the handlers below are attached only for this connection.
                deviceBLE = deviceSearch.GetBLEDeviceAsync(deviceId).Result;
                if (deviceBLE == null)
                {
                    OnConnected?.Invoke(false);
                    return;
                }
                deviceBLE.OnConnected += Device_OnConnected;
                deviceBLE.OnServiceScan += Device_OnServiceScan;
                deviceBLE.OnNotification += Device_OnNotification;
                deviceBLE.OnDataReceive += Device_OnDataReceive;
                deviceBLE.OnDeviceInfoReceive += Device_OnDeviceInfoReceive;
                // The outcome comes back later through Device_OnConnected on failure, or through
                // Device_OnServiceScan and Device_OnNotification on success.
                deviceBLE.Connect();

            });
        }

        /// <summary>
        /// 获取键盘驱动信息
        /// </summary>
        public void GetDeviceInfomation()
        {
            // deviceBLE is null until ConnectDevice has found the device, so calling this earlier
            // throws; results arrive in Device_OnDeviceInfoReceive.
            deviceBLE.GetDeviceInformation();
        }

        /// <summary>
        /// 经过判断内部需要升级则升级
        /// </summary>
        public (bool, string, string, string) CheckUpdate()
        {
            // Returns (canUpdate, the device's current version, the bundled version string, error
            // text); both names stay "" when no update is offered.
            bool canUpdate = false;
            string fwName = "";
            string fwPath = "";
            string err = "";
            if (dev_software.Substring(5, 1) == "1")
            {
                CurrentVersion = Config.InternalVersion1;
            }
            else if (dev_software.Substring(5, 1) == "2")
            {
                CurrentVersion = Config.InternalVersion2;
            }
            else
            {
                CurrentVersion = "";
            }
            if (CurrentVersion == "")
            {
                canUpdate = false;
                err = "Your keyboard is up to date.";
            }
            else
            {
                string[] ver = CurrentVersion.Split('.');
                string[] currver = dev_software.Split('.');
                // Index 0 is skipped because it holds the shared prefix, such as "CD34 1". The first
                // later part that differs decides: an update is offered only when the bundled part
                // is greater, so 160 against 150 gives true and an equal version gives false. Both
                // strings must have the same number of dot-separated numeric parts.
                for (int i = 1; i < ver.Length; i++)
                {
                    if (Convert.ToInt32(ver[i]) != Convert.ToInt32(currver[i]))
                    {
                        canUpdate = Convert.ToInt32(ver[i]) > Convert.ToInt32(currver[i]);
                        break;
                    }
                }
                if (canUpdate)
                {
                    fwName = dev_software;
                    fwPath = CurrentVersion;
                }
            }

            return (canUpdate, fwName, fwPath, err);
        }
        public void Upgrade(bool isLocal = false, string sFwPath = "")
        {
            // Only CurrentVersion is checked, so the upgrade proceeds for any recognised variant
            // even when CheckUpdate returned false.
            if (CurrentVersion == "")
            {
                MessageBox.Show("Firmware version check error.");
                return;
            }

            // Detaching these handlers stops this class from reacting to the connection once
            // Pixart drives it; a later ConnectDevice attaches them to a new BLEDevice.
            deviceBLE.OnConnected -= Device_OnConnected;
            deviceBLE.OnServiceScan -= Device_OnServiceScan;
            deviceBLE.OnNotification -= Device_OnNotification;
            deviceBLE.OnDataReceive -= Device_OnDataReceive;
            deviceBLE.OnDeviceInfoReceive -= Device_OnDeviceInfoReceive;
            pixart = new Pixart(deviceBLE);
            pixart.MessageChanged += OTA_MessageChange;
            // Shared static state, set before the Pixart call: it is null unless a local file path
            // is given.
            Config.UpdateFilePath = isLocal ? sFwPath : null;
            // battery comes from the last device info received and is 0 if none was received.
            pixart.GetUpdateInformation(battery, CurrentVersion);
        }

        #region 事件
        /// <summary>
        /// State 0 adds the id and any other state removes it; repeated adds and removes of an
        /// unknown id change nothing, but subscribers are notified either way.
        /// </summary>
        private void DeviceSearch_OnDeviceScan(DeviceInformation di, int state)
        {
            Console.WriteLine(di.Id);
            listDevice = new List<string>();
            if (state == 0)
            {
                if (!deviceList.Contains(di.Id))
                {
                    deviceList.Add(di.Id);
                    listDevice.AddRange(deviceList);
                }
            }
            else
            {
                if (deviceList.Contains(di.Id))
                {
                    deviceList.Remove(di.Id);
                    listDevice.AddRange(deviceList);
                }
            }
            Console.WriteLine("************" + listDevice.Count.ToString());
            OnDeviceScan?.Invoke(deviceList);
        }

        private void DeviceSearch_OnWatcherStoped()
        {
            Console.WriteLine("OnWatcherStoped");
        }

        /// <summary>
        /// A successful connect does nothing here; success is reported only after notifications
        /// open in Device_OnNotification.
        /// </summary>
        private void Device_OnConnected(bool connected, Command command)
        {
            if (connected)
            {


            }
            else
            {
                OnConnected?.Invoke(false);
            }
        }

        private void Device_OnServiceScan(string suuid)
        {
            Console.WriteLine(suuid);
            // Any other value is only logged.
            if (suuid.Equals("ok"))
            {
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    // Notifications use the notify characteristic, with the mode taken from
                    // Config.
                    SetNotify(Config.serviceUuid, Config.characUuid_notify, Config.mode);
                });
            }
        }

        /// <summary>
        /// Unlike the other events, MessageChanged is invoked without a null check, so a subscriber
        /// must be attached before connecting.
        /// </summary>
        private void Device_OnNotification(bool open, string msg)
        {
            string str = "Notify " + open.ToString();
            Console.WriteLine(str);
            if (open)
            {
                OnConnected?.Invoke(true);
            }
            else
            {
                MessageChanged(MsgType.Error, msg);
            }
        }

        private void Device_OnDataReceive(Command comm, string cuuid, byte[] datas)
        {

        }

        /// <summary>
        /// The dictionary must hold all five keys, and Battery must parse as an integer; otherwise
        /// this throws before OnDeviceInfoReceive is raised. CheckUpdate later reads the stored
        /// dev_software.
        /// </summary>
        private void Device_OnDeviceInfoReceive(Dictionary<string, string> dictInfo)
        {
            dev_manufacture = dictInfo[Command.Manufacture.ToString()];
            dev_model = dictInfo[Command.ModelNumber.ToString()];
            dev_firmware = dictInfo[Command.Firmware.ToString()];
            dev_software = dictInfo[Command.Software.ToString()];
            battery = Convert.ToInt32(dictInfo[Command.Battery.ToString()]);
            OnDeviceInfoReceive?.Invoke(dictInfo);
        }

        #endregion

        #region 转发
        private void OTA_MessageChange(MsgType type, string message, byte[] data)
        {
            // Passes Pixart progress and error messages unchanged to this class's subscribers.
            MessageChanged(type, message, data);
        }
        #endregion

        #region 私有方法
        private void SetNotify(string s_uuid, string c_uuid, int mode)
        {
            deviceBLE.SetNotify(s_uuid, c_uuid, mode);
        }
        #endregion
    }
}
