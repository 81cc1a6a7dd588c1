/*
 * Runs a Bluetooth firmware update for a keyboard as a chain of request and reply steps over one
 * BLEDevice. The steps are a version and battery check (09 01), a parameter query (09 02), an
 * enable request (09 09), then the image in 09 04 packets. Each write passes the current Command,
 * and each reply arrives tagged with a Command that selects the handler; that handler checks the
 * bytes and issues the next request. A 35 ms timer pushes packets in batches: a 09 03 reply starts
 * the next batch and a 09 06 reply ends the update. A 10 ms watchdog is armed before each awaited
 * reply, and progress, errors and success all leave through MessageChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CD34_Update_Tool
{
    class Pixart : DaltenixOta
    {
        /// <summary>
        /// Listeners get a type and a text, which is a percentage for Progress and empty for
        /// Success and forwarded device status; every call in this class passes null as the data.
        /// </summary>
        public delegate void MsgChangedEvent(MsgType type, string message, byte[] data = null);
        public event MsgChangedEvent MessageChanged;

        BLEDevice pixartDevice;

        Command command;

        /// <summary>
        /// The image to send: a bundled resource chosen in GetUpdateInformation, or the contents of
        /// ReadBinFile, which leaves it empty on failure.
        /// </summary>
        byte[] bin_datas;
        /// <summary>
        /// Count of packets taken from the image so far, across all batches; packet n starts at
        /// byte (n - 1) * packageLen.
        /// </summary>
        int bin_index;

        /// <summary>
        /// Position within the current batch, written as the third byte of each packet; reset to 0
        /// when the device acknowledges a batch with 09 03.
        /// </summary>
        int package_index;
        /// <summary>
        /// Packets per batch, derived from the length in the 09 03 enable reply; reaching it pauses
        /// sending until the next acknowledgement.
        /// </summary>
        int package_apply;
        /// <summary>
        /// Image size in packets, used only for the progress percentage.
        /// </summary>
        int totalPackage;

        int offset_get;
        int fileLen_get;

        /// <summary>
        /// Payload bytes per packet; the three-byte header makes a full packet 238 bytes.
        /// </summary>
        const int packageLen = 235;

        System.Timers.Timer timer_send;
        /// <summary>
        /// Battery level from the caller, compared with the minimum in the last byte of the 09 01
        /// reply.
        /// </summary>
        int kbBattery;

        int waitTimeout;
        int restartTimeout;

        bool response;

        System.Timers.Timer timer_timeout;
        /// <summary>
        /// Every reply handler sets this; the watchdog's next tick sees it, clears it and stops
        /// itself.
        /// </summary>
        bool isResponse;
        int timeoutCount;
        public Pixart(BLEDevice device)
        {
            this.pixartDevice = device;
            this.pixartDevice.OnConnected += Device_OnConnected;
            this.pixartDevice.OnDataReceive += Device_OnDataReceive;
            this.pixartDevice.MessageChanged += Access_MessageChanged;

            // Watchdog: each arm clears isResponse and the count, and 500 unanswered 10 ms ticks,
            // nominally five seconds, raise the failure message.
            timer_timeout = new System.Timers.Timer();
            timer_timeout.Elapsed += Timer_timeout_Elapsed;
            timer_timeout.AutoReset = true;//一直循环
            timer_timeout.Interval = 10;
            timer_timeout.Enabled = false;
            isResponse = false;
            timeoutCount = 0;
        }

        private void Timer_timeout_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!isResponse)
            {
                timeoutCount++;
                // On the 501st tick without a reply the watchdog stops and reports failure;
                // nothing retries the step.
                if (timeoutCount > 500)
                {
                    timeoutCount = 0;
                    isResponse = false;
                    timer_timeout.Enabled = false;
                    MessageChanged(MsgType.Error, "Upgrade failed. Please check the device and try again later.", null);
                }
            }
            else
            {
                timeoutCount = 0;
                isResponse = false;
                timer_timeout.Enabled = false;
            }
        }

        /// <summary>
        /// First step of the chain; the reply goes to CheckUpdateInfo, which calls UpdateParameter
        /// on success.
        /// </summary>
        public void GetUpdateInformation(int battery = 0, string version = "")
        {
            isResponse = false;
            timeoutCount = 0;
            timer_timeout.Enabled = true;

            kbBattery = battery;
            command = Command.UpdateInfo;

            byte[] header = new byte[] { 0x09, 0x01 };

            // Only an exact match with Config.InternalVersion1 selects the first bundled image;
            // any other string, including the empty default, selects the second.
            if (version == Config.InternalVersion1)
            {
                bin_datas = Properties.Resources.CD34_1_0_0_160;
            }
            else
            {
                bin_datas = Properties.Resources.CD34_2_0_0_160;
            }


            var ver = System.Text.Encoding.ASCII.GetBytes(version);

            var data = new byte[ver.Length + 2];
            data[0] = 0x01;
            data[1] = (byte)ver.Length;

            ver.CopyTo(data, 2);

            byte[] fixedField2 = new byte[] { 0x02, 0x02, 0x00, 0x00 };
            byte[] fixedField3 = new byte[] { 0x03, 0x01, 0x00 };

            // For version "AB" the request is 09 01 01 02 41 42 02 02 00 00 03 01 00: a type,
            // length and value version field followed by the two fixed fields.
            byte[] request = new byte[header.Length + data.Length + fixedField2.Length + fixedField3.Length];
            header.CopyTo(request, 0);
            data.CopyTo(request, header.Length);
            fixedField2.CopyTo(request, header.Length + data.Length);
            fixedField3.CopyTo(request, header.Length + data.Length + fixedField2.Length);
            pixartDevice.WriteDatasAsync(command, Config.serviceUuid, Config.characUuid_receive, request);
        }

        /// <summary>
        /// Second step, called from CheckUpdateInfo once the code and battery pass; the reply goes
        /// to CheckUpdateParameter.
        /// </summary>
        public void UpdateParameter()
        {
            isResponse = false;
            timeoutCount = 0;
            timer_timeout.Enabled = true;

            command = Command.UpdateParameter;
            byte[] request = new byte[] { 0x09, 0x02 };

            pixartDevice.WriteDatasAsync(command, Config.serviceUuid, Config.characUuid_receive, request);
        }

        /// <summary>
        /// Third step, called from CheckUpdateParameter with status 1 after a well-formed 09 02
        /// reply and 0 otherwise; status becomes the last request byte.
        /// </summary>
        public void EnableUpdateStatus(int status)
        {
            isResponse = false;
            timeoutCount = 0;
            timer_timeout.Enabled = true;

            command = Command.EnableUpdateStatus;

            byte[] request = new byte[] { 0x09, 0x09, 0x01, 0x01, 0x00 };

            request[request.Length - 1] = (byte)status;

            pixartDevice.WriteDatasAsync(command, Config.serviceUuid, Config.characUuid_receive, request);

            // With status 0 the request is still written, and the caller is then told through an
            // Error message that no update is needed.
            if (status == 0)
            {
                MessageChanged(MsgType.Error, "Your keyboard is up to date.", null);
            }
        }

        /// <summary>
        /// Final step, called from CheckEnableUpdateStatus after the batch size is known; with
        /// isLocal the file at sFwPath replaces the bundled image.
        /// </summary>
        public void PixartUpdate(bool isLocal = false, string sFwPath = "")
        {
            if (isLocal)
            {
                Config.UpdateFilePath = sFwPath;
                ReadBinFile(Config.UpdateFilePath);
            }

            // The bundled image is set in GetUpdateInformation, so that call must come first; a
            // local file replaces it above.
            if (bin_datas.Length != 0)
            {
                Console.WriteLine(bin_datas.Length);
                command = Command.OTA;

                // One more than the number of whole packets: a 1000-byte image gives 1000 / 235 +
                // 1 = 5, which is four full packets and a 60-byte tail.
                totalPackage = (bin_datas.Length / packageLen) + 1;

                bin_index = 0;
                package_index = 0;

                // Each call builds a new send timer; each 35 ms tick sends one packet until
                // SendPackage pauses it at the batch size.
                timer_send = new System.Timers.Timer();
                timer_send.Elapsed += Timer_send_Elapsed;
                timer_send.AutoReset = true;
                timer_send.Interval = 35;
                timer_send.Enabled = true;

            }
            else
            {
                MessageChanged(MsgType.Error, "Upgrade error, firmware does not exist.", null);
            }
        }

        private void Timer_send_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SendPackage();
        }

        /**
         * 09 01 7F 05 06 01 49 4C 6F 6F 52 94 32 13 00 02 22
         * 09 01 7F 05 06 02 49 4C 6F 6F 52 94 32 13 00 02 62
         */
        private void CheckUpdateInfo(byte[] datas)
        {
            // The 09 01 reply must be 11 bytes, start 09 01 7F, carry status code 100000 and name
            // a minimum battery no higher than kbBattery. Any failure reports an Error and ends
            // the chain there.
            isResponse = true;
            if (datas.Length != 11)
            {
                MessageChanged(MsgType.Error, "Wrong length of returned data.", null);
                return;
            }

            if (datas[0] != 0x09 || datas[1] != 0x01 || datas[2] != 0x7f)
            { 
                MessageChanged(MsgType.Error, "Wrong format of returned data.", null);
                return;
            }
            
            // datas[3] is the code length and the code bytes start at index 4, read big-endian: 01
            // 86 A0 becomes "0186A0", which is 100000.
            byte[] bytesCode = new byte[datas[3]];

            for (int i = 0; i < bytesCode.Length; i++)
            {
                bytesCode[i] = datas[i + 4];
            }
            string sCode = ToHexString(bytesCode);
            int code = Convert.ToInt32(sCode, 16);

            if (code != 100000)
            {
                MessageChanged(MsgType.Error, "Error code：" + code.ToString(), null);
                return;
            }

            // The update proceeds only when kbBattery is at least the value in the reply's last
            // byte.
            if (kbBattery < datas[datas.Length - 1]) // 后续和kb电压值对比 
            {
                MessageChanged(MsgType.Error, "Battery is low.", null);
                return;
            }
            UpdateParameter();
        }

        // 09 02 7F 28 02 db05 02 3A980
        // 09 02 7F 28 18 0700c09411c7210240bdf40cc75c929ae71f739a7303 49c0be5008436d384206087601db28283f c510710f94 18 0146 01 3A980     // V4
        // 09 02 7F 28 18 9005c09411c7210240bdf40cc75c929ae71f739a7303 49c0be50084310584206087601db28283f 44ad110d8f 18 0000 00 00000000     // V5 
        // 09 02 7F 35 02 db05 02 3A980  
        private void CheckUpdateParameter(byte[] datas)
        {
            // The 09 02 reply holds length-prefixed fields. With L = datas[3], the wait timeout
            // fills bytes 4 to 3 + L, datas[5 + L] is the restart timeout length and its bytes
            // start at 6 + L; both are read as big-endian hex.
            isResponse = true;
            int status = 0;
            if (datas[0] == 0x09 && datas[1] == 0x02) //校验返回类型
            {
                byte[] bytesWaitTimeout = new byte[datas[3]];
                for (int i = 0; i < bytesWaitTimeout.Length; i++)
                {
                    bytesWaitTimeout[i] = datas[i + 4];
                }
                string sTimeout = ToHexString(bytesWaitTimeout);
                waitTimeout = Convert.ToInt32(sTimeout, 16);

                byte[] bytesRestartTimeout = new byte[datas[5 + datas[3]]];
                for (int i = 0; i < bytesRestartTimeout.Length; i++)
                {
                    bytesRestartTimeout[i] = datas[i + 6 + datas[3]];
                }
                sTimeout = ToHexString(bytesRestartTimeout);
                restartTimeout = Convert.ToInt32(sTimeout, 16);


                response = false;

                // response is set only when the third byte from the end is 05 and the last byte is
                // 01.
                if (datas[datas.Length - 3] == 0x05)
                {
                    if (datas[datas.Length - 1] == 0x01)
                    {
                        response = true;
                    }
                }
                status = 1;
            }

            EnableUpdateStatus(status);
        }

        private void CheckEnableUpdateStatus(byte[] datas)
        {
            // Device_OnDataReceive has already checked the 09 03 header. The offset's length is
            // datas[3] with its bytes from index 4, while the file length field sits at a fixed
            // place: its length at datas[9], its bytes from index 10.
            isResponse = true;
            if (response)
            {
                //发给客户端用，此版本只做了兼容，此情况可能在其它款上遇到
            }

            byte[] bytesOffset = new byte[datas[3]];
            for (int i = 0; i < bytesOffset.Length; i++)
            {

                bytesOffset[i] = datas[i + 4];
            }
            string sOffset = ToHexString(bytesOffset);
            offset_get = Convert.ToInt32(sOffset, 16);

            byte[] bytesFileLen = new byte[datas[9]];
            for (int i = 0; i < bytesFileLen.Length; i++)
            {
                bytesFileLen[i] = datas[i + 10];
            }
            sOffset = ToHexString(bytesFileLen);
            fileLen_get = Convert.ToInt32(sOffset, 16);

            // The returned length sets the batch size: 4800 bytes gives ceil(4800 / 235.0) = 21
            // packets before the device must reply.
            package_apply = (int)Math.Ceiling(fileLen_get / (double)packageLen);

            // A non-null Config.UpdateFilePath reloads that file, and a null path keeps the
            // bundled image.
            PixartUpdate(Config.UpdateFilePath != null, Config.UpdateFilePath);
        }

        /**
         * 09 03 7F
         * 09 06 8A 
         */
        private void CheckSendPackage(byte[] datas)
        {
            // 09 03 acknowledges a batch, so packet numbering restarts at 0 and the send timer
            // resumes; this assumes PixartUpdate has already created timer_send.
            if (datas[0] == 0x09 && datas[1] == 0x03)
            {
                isResponse = true;
                package_index = 0;
                timer_send.Enabled = true;
            }
            else if (datas[0] == 0x09 && datas[1] == 0x06)
            {
                // The final reply also answers a full batch, and no packet is left to send.
                isResponse = true;
                timer_send.Enabled = false;
                // The final reply is echoed back to the device before success is reported.
                byte[] result = new byte[2]{0x09, 0x06};
                pixartDevice.WriteDatasAsync(command, Config.serviceUuid, Config.characUuid_receive, result);
                UpdateComplete();
            }
        }


        private void Device_OnConnected(bool connected, Command command)
        {
            if (connected)
            {
                switch (command)
                {
                    case Command.OTA:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Routes each reply by its Command tag; replies tagged with any other command are ignored.
        /// </summary>
        private void Device_OnDataReceive(Command comm, string cuuid, byte[] datas)
        {
            switch (comm)
            {
                case Command.UpdateInfo:
                    {
                        Console.WriteLine("UpdateInfo：" + BitConverter.ToString(datas));
                        CheckUpdateInfo(datas);
                        break;
                    }
                case Command.UpdateParameter:
                    {
                        Console.WriteLine("UpdateParameter：" + BitConverter.ToString(datas));
                        CheckUpdateParameter(datas);
                        break;
                    }
                case Command.EnableUpdateStatus:
                    {
                        Console.WriteLine("EnableUpdateStatus：" + BitConverter.ToString(datas));
                        // An enable reply that does not start 09 03 is dropped without setting
                        // isResponse, so the armed watchdog ends up reporting failure.
                        if (datas[0] == 0x09 && datas[1] == 0x03) //校验返回类型
                        {
                            CheckEnableUpdateStatus(datas);
                        }
                        break;
                    }
                case Command.OTA:
                    {
                        Console.WriteLine("OTA：" + BitConverter.ToString(datas));
                        CheckSendPackage(datas);
                        break;
                    }
            }
        }
        /// <summary>
        /// Forwards the device's status changes with empty text and no data.
        /// </summary>
        private void Access_MessageChanged(MsgType type)
        {
            MessageChanged(type, string.Empty, null);
        }

        /// <summary>
        /// The image is cleared before reading, so after any exception, such as a missing file or
        /// denied access, it stays empty and PixartUpdate reports that the firmware does not exist.
        /// </summary>
        private (bool, string) ReadBinFile(string binPath)
        {
            bool isOk = false;
            string message = string.Empty;
            bin_datas = new byte[0];

            try
            {
                //文件读入流，用于读取文件数据流到当前引起的方法；
                FileStream fileStream = new FileStream(binPath, FileMode.Open, FileAccess.Read);

                //二进制读取器，用于读取二进制文件；
                BinaryReader binaryReader = new BinaryReader(fileStream);

                //获取文件的数据，转为二进制；然后将转换后的数据放到字节数组中；
                bin_datas = binaryReader.ReadBytes((int)fileStream.Length);

                binaryReader.Close();
                isOk = true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return (isOk, message);
        }

        /// <summary>
        /// Once the image is used up a tick sends nothing; if the last batch is short, the timer
        /// keeps ticking until the 09 06 reply stops it.
        /// </summary>
        private void SendPackage()
        {
            if (bin_datas.Length != 0)
            {
                bin_index++;
                int offset = (bin_index - 1) * packageLen;

                int remaining = bin_datas.Length - offset;
                if (remaining > 0)
                {
                    int packageLength;
                    if (remaining >= packageLen)
                    {
                        packageLength = packageLen;
                    }
                    else
                    {
                        packageLength = remaining;
                    }

                    byte[] data = new byte[packageLength + 3];
                    data[0] = 0x09;
                    data[1] = 0x04;

                    // One byte, so values above 255 wrap; it restarts at 0 on each acknowledged
                    // batch.
                    data[2] = (byte)package_index;

                    for (int i = 0; i < packageLength; i++)
                    {
                        data[3 + i] = bin_datas[offset + i];

                    }

                    WriteCommand(data);
                    package_index++;

                    RefreshProgress();

                    // After a full batch, sending stops and the watchdog waits for the device's 09
                    // 03 or 09 06 reply.
                    if (package_index == package_apply)
                    {
                        timer_send.Enabled = false;
                        isResponse = false;
                        timeoutCount = 0;
                        timer_timeout.Enabled = true;
                    }
                }
            }
            else
            {
                // With no image there is nothing to send, so both timers stop.
                timer_send.Enabled = false;
                timer_timeout.Enabled = false;
            }
        }

        private void WriteCommand(byte[] datas)
        {
            //用于调试 指令数据包发送 byte[]
            Console.WriteLine(string.Format("send - {0}", BitConverter.ToString(datas)));

            pixartDevice.WriteDatasAsync(command, Config.serviceUuid, Config.characUuid_receive, datas);
        }

        private void RefreshProgress()
        {
            // Packets sent over totalPackage: 3 of 5 gives floor(0.6 * 100) = 60.
            float pro = Convert.ToSingle(bin_index) / totalPackage;
            Console.WriteLine(pro);
            int progress = Convert.ToInt32(Math.Floor(pro * 100));

            if (progress == 100)
            {
                // A full count is shown as 99, so 100 is never reported and completion comes only
                // through the Success message.
                progress = 99;
            }

            MessageChanged(MsgType.Progress, progress.ToString(), null);
        }

        private void UpdateComplete()
        {
            // Blocks the thread that delivered the final reply for one second before reporting
            // success.
            Thread.Sleep(1000);
            MessageChanged(MsgType.Success, string.Empty, null);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, and null gives an empty string. Callers
        /// parse the result in base 16, so Convert.ToInt32 throws on fields longer than four bytes.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }
    }
}
