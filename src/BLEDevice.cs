/*
 * Wraps one Windows Bluetooth LE device for the update tool: connecting, discovering its GATT
 * services and characteristics, reading device-information values, writing bytes and receiving
 * notifications, with every result reported through events. Connect blocks on StartMatching, which
 * opens the device and fills DictGattCharacteristics under short "service-characteristic" keys.
 * All later reads, writes and notification setup look characteristics up by those keys, so
 * discovery must finish before they are called. The shared command field tags the operation in
 * progress; the device-information chain branches on it, and writes and notifications pass it to
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;

namespace CD34_Update_Tool
{
    /// <summary>
    /// Holds one device connection; the characteristic dictionary and the command field are shared
    /// by all methods, so concurrent operations on one instance see each other's state.
    /// </summary>
    public class BLEDevice
    {
        private DeviceInformation information { get; set; }

        private BluetoothLEDevice Device { get; set; }

        /// <summary>
        /// Filled during discovery and reset by each Connect call.
        /// </summary>
        private List<GattDeviceService> Services;
        private Dictionary<string, string> DicDeviceInfo = new Dictionary<string, string>();    
        /// <summary>
        /// Keyed by the 4 hex digits after the first 4 characters of the service and characteristic
        /// UUID strings, e.g. "180a-2a29"; Guid.ToString gives lowercase hex, so callers must pass
        /// lowercase codes.
        /// </summary>
        private Dictionary<string, GattCharacteristic> DictGattCharacteristics = new Dictionary<string, GattCharacteristic>();

        public delegate void ConnectedStateEvent(bool connected,Command comm);
        public event ConnectedStateEvent OnConnected;

        public delegate void ServiceScanEvent(string suuid);
        public event ServiceScanEvent OnServiceScan;

        public delegate void NotificationEvent(bool open, string msg);
        public event NotificationEvent OnNotification;
        private const GattClientCharacteristicConfigurationDescriptorValue CHARACTERISTIC_NOTIFICATION_TYPE = GattClientCharacteristicConfigurationDescriptorValue.Notify;

        public delegate void CharacteristicScanEvent(string cuuid);
        public event CharacteristicScanEvent OnCharacteristicScan;

        //MessageChanged
        public delegate void MsgChangedEvent(MsgType type);
        public event MsgChangedEvent MessageChanged;

        public delegate void DataReceiveEvent(Command comm,string cuuid, byte[] datas);
        public event DataReceiveEvent OnDataReceive;

        public delegate void DeviceInfoReceive(Dictionary<string,string> dict);
        public event DeviceInfoReceive OnDeviceInfoReceive;

        /// <summary>
        /// Last operation started; GetInfo branches on it and the data and connection events report
        /// it, so setting it elsewhere changes how replies are tagged.
        /// </summary>
        private Command command = Command.Init;


        private string dev_manufacture = "";
        private string dev_model = "";
        private string dev_firmware = "";
        private string dev_software = "";
        private int battery = 0;


        public BLEDevice(DeviceInformation di)
        {
            information = di;       
        }

        /// <summary>
        /// Blocks the calling thread until discovery finishes, then raises OnConnected with the
        /// outcome; exceptions are only written to the console and raise no event.
        /// </summary>
        public  void Connect()
        {
            try
            {
                Services = new List<GattDeviceService>();
                // Rebuilding Services before discovery keeps services from an earlier connection
                // out of the list.
                var isOK = StartMatching().Result;
                Console.WriteLine("Connect ...");
                if (!isOK)
                {
                    Console.WriteLine("Connect Faild");
                    OnConnected?.Invoke(false,command);
                }      
                else 
                {
                    Console.WriteLine("Connect Success");
                    OnConnected?.Invoke(true, command);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());               
            }          

        }

        /// <summary>
        /// Subscribing to ConnectionStatusChanged before discovery lets later disconnects reach
        /// OnConnected. Any exception here, such as a null device from FromIdAsync, is reported as
        /// a failed connection.
        /// </summary>
        private async Task<bool> StartMatching()
        {
            try
            {
                Device = await BluetoothLEDevice.FromIdAsync(information.Id);
                Device.ConnectionStatusChanged += CurrentDevice_ConnectionStatusChanged;
                return await GetGattServicesAsync(Device);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Pairs first when needed, accepting the ConfirmOnly request automatically, then discovers
        /// services the same way as GetGattServicesAsync. Returns true if at least one service's
        /// characteristics were read. It uses Add without a key check, so a key already in the
        /// dictionary throws ArgumentException.
        /// </summary>
        private async Task<bool> PairToDeviceAsync(BluetoothLEDevice device)
        {
            bool ret = false;
            if (device != null)
            {
                DevicePairingResultStatus status;
                if (!device.DeviceInformation.Pairing.IsPaired)
                {
                    var customPairing = device.DeviceInformation.Pairing.Custom;

                    customPairing.PairingRequested += (sender, args) => { args.Accept(); };
                    var result = await device.DeviceInformation.Pairing.Custom.PairAsync(
                        DevicePairingKinds.ConfirmOnly);

                    status = result.Status;
                }
                else
                {
                    status = DevicePairingResultStatus.Paired;
                }

                if (status == DevicePairingResultStatus.Paired)
                {
                    GattDeviceServicesResult serviceResult = await device.GetGattServicesAsync();

                    if (serviceResult.Status == GattCommunicationStatus.Success)
                    {
                        foreach (GattDeviceService service in serviceResult.Services)
                        {
                            string id = service.Uuid.ToString();
                            Console.WriteLine(id);
                            Services.Add(service);
                            GattCharacteristicsResult characteristicResult = await service.GetCharacteristicsAsync();
                            if (characteristicResult.Status == GattCommunicationStatus.Success)
                            {
                                foreach (GattCharacteristic gattcharacteristic in characteristicResult.Characteristics)
                                {
                                    string cid = gattcharacteristic.Uuid.ToString();
                                    // For service "0000180a-0000-1000-8000-00805f9b34fb" and
                                    // characteristic "00002a29-..." this yields "180a-2a29".
                                    string c_code = string.Format("{0}-{1}", id.Substring(4, 4), cid.Substring(4, 4));
                                    Console.WriteLine("add1 -" + c_code);                                  
                                    DictGattCharacteristics.Add(c_code, gattcharacteristic);

                                }
                                ret = true;
                            }
                            else
                            {
                                Console.WriteLine(id);
                            }
                            
                        }
                        OnServiceScan?.Invoke("ok");
                    }
                }
            }

            return ret;

        }


        /// <summary>
        /// Returns true once the service list is read, even if some services deny characteristic
        /// access. The only exception is AccessDenied on the service matching Config.serviceUuid,
        /// which raises MessageChanged and returns false. Exceptions are logged and give false.
        /// </summary>
        [Obsolete]
        private async Task<bool> GetGattServicesAsync(BluetoothLEDevice device)
        {
            bool ret = false;
            try
            {
                if (device != null)
                {
                    // The token is handed only to Task.Run, so it can stop the task from starting
                    // but does not limit how long the GATT query runs.
                    CancellationTokenSource timeout = new CancellationTokenSource(5000);
                    
                    // Uncached mode makes Windows query the device instead of reusing services
                    // cached from an earlier connection.
                    var serviceResult = await Task.Run(() => device.GetGattServicesAsync(BluetoothCacheMode.Uncached), timeout.Token).Result;

                    if (serviceResult.Status == GattCommunicationStatus.Success)
                    {
                        foreach (GattDeviceService service in serviceResult.Services)
                        {
                            string id = service.Uuid.ToString();
                            Services.Add(service);
                            GattCharacteristicsResult characteristicResult = await service.GetCharacteristicsAsync();

                            if (characteristicResult.Status == GattCommunicationStatus.Success)
                            {
                                foreach (GattCharacteristic gattcharacteristic in characteristicResult.Characteristics)
                                {
                                    string cid = gattcharacteristic.Uuid.ToString();
                                    string c_code = string.Format("{0}-{1}", id.Substring(4, 4), cid.Substring(4, 4));
                                    Console.WriteLine("add3 -" + c_code);                                    
                                    // When two characteristics map to the same short code, the
                                    // first one found is kept.
                                    if (!DictGattCharacteristics.ContainsKey(c_code))
                                        DictGattCharacteristics.Add(c_code, gattcharacteristic);
                                }
                            }
                            else
                            {
                                Console.WriteLine(characteristicResult.Status.ToString());
                                Console.WriteLine("Get GATT Characteristics Result : AccessDenied - " + id);
                                if (id.ToLower().Contains(Config.serviceUuid) && characteristicResult.Status == GattCommunicationStatus.AccessDenied)
                                {
                                    MessageChanged(MsgType.AccessDenied);                                    
                                    return false;
                                }
                            }
                            
                        }
                        OnServiceScan?.Invoke("ok");
                        ret = true;
                    }
               

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());               
            }
            return ret;


        }      

        /// <summary>
        /// Only checks that characteristic "0003" of service "fe59" was found during discovery;
        /// nothing is read from the device.
        /// </summary>
        public async Task<bool> GetGattServices_fe59()
        {
            bool ret = false;
            try
            {
                var characteristicFe59 = FilterCharacteristic("fe59", "0003");
                if (characteristicFe59 != null)
                {
                    ret = true;
                }
            }catch
            {
                ret = false;
            }
           

            return ret;
        }

        /// <summary>
        /// Codes must match the dictionary's lowercase short form. A missing characteristic raises
        /// OnNotification(false, …); success is reported later by EnableNotifications.
        /// </summary>
        public void SetNotify(string s_uuid,string c_uuid,int mode)
        {
            //mode = 1 notify ; mode = 0 disenable

            var code = string.Format("{0}-{1}", s_uuid, c_uuid);
            if(DictGattCharacteristics.ContainsKey(code))
            {
                var c = DictGattCharacteristics[code];
                c.ProtectionLevel = GattProtectionLevel.Plain;
                // Removing the handler before adding it keeps repeated calls from attaching it
                // twice.
                c.ValueChanged -= Characteristic_ValueChanged;
                c.ValueChanged += Characteristic_ValueChanged;
                EnableNotifications(c, mode);
                DictGattCharacteristics[code] = c;
               
                
            }
            else
            {
                OnNotification?.Invoke(false, "Characteristic："+ code + " not found");
                Console.WriteLine("未发现的特征值：" + code);
            }
        }

        /// <summary>
        /// Starts the read chain and returns at once; results arrive only through
        /// OnDeviceInfoReceive.
        /// </summary>
        public async Task GetDeviceInformation()
        {
            // A fresh dictionary for each request keeps the Add calls in GetInfo from hitting keys
            // left by an earlier run.
            DicDeviceInfo = new Dictionary<string, string>();

            GetManufacture();
        }

        private void GetManufacture()
        {
            //manufacturer_name
            command = Command.Manufacture;
            GetInfo("180a", "2a29");
        }

        private void GetSoftware()
        {
            //software_revision_string
            command = Command.Software;
            GetInfo("180a", "2a28");
        }

        private void GetModelNumber()
        {
            //model_number_string
            command = Command.ModelNumber;
            GetInfo("180a", "2a24");
        }

        private void GetFirmwareRevision()
        {
            //firmware_revision_string
            command = Command.Firmware;
            GetInfo("180a", "2a26");
        }

        private void GetBattery()
        {
            command = Command.Battery;
            GetInfo("180f", "2a19");
        }


        /// <summary>
        /// Reads manufacturer, model, firmware, software and battery in that order, each step
        /// starting the next from its success branch. A missing characteristic or a failed read
        /// ends the chain silently, so OnDeviceInfoReceive fires only when all five reads succeed,
        /// with five entries. Being async void, it cannot be awaited and its exceptions do not
        /// reach the caller.
        /// </summary>
        private async void GetInfo(string s_uuid, string c_uuid)
        {
            // Returns null when the key was not discovered; the chain then stops as after a failed
            // read.
            var characteristic = FilterCharacteristic(s_uuid, c_uuid);
            if (characteristic == null)
            {
                return;
            }
            GattReadResult result = await characteristic.ReadValueAsync(BluetoothCacheMode.Uncached);
            if (result.Status == GattCommunicationStatus.Success)
            {

                byte[] value;
                CryptographicBuffer.CopyToByteArray(result.Value, out value);
                // Branches on command, so a write started during the chain changes which branch
                // runs next.
                if (command == Command.Manufacture)
                {
                    dev_manufacture = Encoding.ASCII.GetString(value);
                    DicDeviceInfo.Add(command.ToString(), dev_manufacture);
                    GetModelNumber();


                }
                else if (command == Command.ModelNumber)
                {
                    dev_model = Encoding.ASCII.GetString(value);
                    DicDeviceInfo.Add(command.ToString(), dev_model);
                    GetFirmwareRevision();
                }
                else if (command == Command.Firmware)
                {
                    dev_firmware = Encoding.ASCII.GetString(value);
                    DicDeviceInfo.Add(command.ToString(), dev_firmware);
                    GetSoftware();
                }
                else if (command == Command.Software)
                {
                    dev_software = Encoding.ASCII.GetString(value);
                    DicDeviceInfo.Add(command.ToString(), dev_software);
                    GetBattery();
                }
                else if (command == Command.Battery)
                {
                    // Only the first byte is used, giving a level from 0 to 255.
                    battery = value[0];
                    DicDeviceInfo.Add(command.ToString(), battery.ToString());
                    OnDeviceInfoReceive(DicDeviceInfo);
                }

            }
        }

        /// <summary>
        /// Notifications carry no operation code of their own; listeners get whatever command was
        /// set last, and the characteristic UUID argument is always empty.
        /// </summary>
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {

            Console.WriteLine(args.CharacteristicValue);
            byte[] value;
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out value);
            Console.WriteLine("接收数据：" +BitConverter.ToString(value));
            OnDataReceive?.Invoke(command, "", value);
        }

        /// <summary>
        /// Sets command before writing so notified replies are tagged with this operation. A
        /// missing characteristic returns without writing or raising any event, and the write
        /// status is not checked.
        /// </summary>
        public async Task WriteDatasAsync(Command comm,string s_uuid, string c_uuid, byte[] datas)
        {
            command = comm;
            var characteristic = FilterCharacteristic(s_uuid, c_uuid);
            if (characteristic != null)
            {           
                    var option = GattWriteOption.WriteWithResponse;
                    // Masking keeps only the WriteWithoutResponse bit: for properties
                    // Write|WriteWithoutResponse (0x08|0x04) the result is 0x04, so the faster
                    // unacknowledged write is chosen whenever the characteristic allows it.
                    var properties = characteristic.CharacteristicProperties & GattCharacteristicProperties.WriteWithoutResponse;
                    if (properties == GattCharacteristicProperties.WriteWithoutResponse)
                    {
                        option = GattWriteOption.WriteWithoutResponse;
                    }

                await characteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(datas), option);
                Console.WriteLine("发送数据：" + BitConverter.ToString(datas));

            }            
            return;
        }
   

        

        /// <summary>
        /// Can fire during or after Connect, so listeners may receive OnConnected more than once
        /// for one attempt.
        /// </summary>
        private void CurrentDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                Console.WriteLine("ConnectionStatusChanged - Connect Faild");
                OnConnected?.Invoke(false, command);
                // Clearing Device after a disconnect drops the current BluetoothLEDevice
                // reference.
                Device = null;
            }
            else
            {
                Console.WriteLine("ConnectionStatusChanged - Connect True");
                OnConnected?.Invoke(true, command);
            }
        }



        /// <summary>
        /// mode is cast to the descriptor enum, where 0 is None and 1 is Notify. The write is not
        /// awaited; OnNotification(true, "") fires only when it completes with Success, and failure
        /// raises no event.
        /// </summary>
        private void EnableNotifications(GattCharacteristic characteristic,int mode)
        {
            Console.WriteLine("收通知对象=" + characteristic.Uuid.ToString());
            var value = (GattClientCharacteristicConfigurationDescriptorValue)mode;

            characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(value).Completed = (asyncInfo, asyncStatus) =>
            {
                if (asyncStatus == Windows.Foundation.AsyncStatus.Completed)
                {
                    var result = asyncInfo.GetResults();

                    if (result == GattCommunicationStatus.Success)
                    {                                                      
                        OnNotification?.Invoke(true, "");
                    }
                }               
            };         
        }

        /// <summary>
        /// TryGetValue leaves the result null when the key is missing, so this never throws for an
        /// unknown code; callers must check for null.
        /// </summary>
        private GattCharacteristic FilterCharacteristic(string s_uuid,string c_uuid)
        {
            var code = string.Format("{0}-{1}", s_uuid, c_uuid);
            GattCharacteristic characteristic;
            DictGattCharacteristics.TryGetValue(code, out characteristic);
            return characteristic;
        }

    }
}
