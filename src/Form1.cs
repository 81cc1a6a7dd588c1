/*
 * Drives a device firmware-update window through a fixed sequence. Form load starts a device
 * search and a one-second animation timer. After six ticks the most recent scan result decides
 * whether to connect, and connecting leads to a device-info query and then an update check. That
 * check picks the update panel or the error panel. The update button starts the upgrade, whose
 * progress and result come back through MessageChanged. UI changes from the DaltenixOta events go
 * through BeginInvoke, so they run on the UI thread whichever thread raises the event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace CD34_Update_Tool
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created and wired in Form1_Load; every later step goes through this instance.
        /// </summary>
        DaltenixOta daltenixOta;
        /// <summary>
        /// Counts detection timer ticks. It is reset to 0 when the main or update panel is shown,
        /// and the connect attempt fires when it reaches 6.
        /// </summary>
        int searchCount;
        /// <summary>
        /// Holds the last list handed to Device_OnScan. Each scan replaces it whole, and it stays
        /// null if no scan has reported yet.
        /// </summary>
        List<string> listDevice;


        // 窗口加载完成后查找可升级的设备
        private void Form1_Load(object sender, EventArgs e)
        {
            Text = "CD34_Keyboard_FW_Update_Tool v0.35";
            // Only queued by BeginInvoke, so the timer starts after Load returns, while the search
            // below is already running.
            ShowMainPanel();

            daltenixOta = new DaltenixOta();
            daltenixOta.OnDeviceScan += Device_OnScan;
            daltenixOta.OnConnected += Device_OnConnected;
            daltenixOta.OnDeviceInfoReceive += Device_OnDeviceInfoReceive;
            daltenixOta.MessageChanged += Device_MessageChanged;

            FindDevice();
        }

        private void button_Exit_Click(object sender, EventArgs e)
        {
            // Ends the process at once, without closing the form normally.
            Environment.Exit(0);
        }

        private async void Button_Update_Click(object sender, EventArgs e)
        {
            // The button reads "Complete" only after a Success message, so a second click after a
            // finished upgrade exits instead of upgrading again.
            if (button_Update.Text == "Complete")
            {
                Environment.Exit(0);
            }
            else
            {
                label_Prompt.Text = "The upgrade is about to start, please do not exit.";
                // Stays disabled until a Success message enables it again. The update panel
                // re-enables it only when that panel is shown again.
                button_Update.Enabled = false;
                label_Percent.Text = "0%";
                progressBar1.Value = 0;
                daltenixOta.Upgrade(false, "");
            }
        }

        /* 查找Service服务名称含有指定名称的设备 */
        private void FindDevice()
        {
            daltenixOta.FindDevice("GALVORIO Ultrathin Keyboard");
        }

        /* 连接设备，连接成功后查询设备是否需要进行OTA升级 */
        private void ConnectDevice()
        {
            
            // Runs once, about six seconds after detection starts, using whatever the scan has
            // stored by then. Exactly one device is required: zero or two or more go to the error
            // panel.
            if (listDevice == null || listDevice.Count == 0)
            {
                ShowErrorPanel("No device found.");
            }
            else if (listDevice.Count >= 2)
            {
                ShowErrorPanel("Multiple devices found.\r\nPlease disconnect devices that do not need to be upgraded.");
            }
            else
                daltenixOta.ConnectDevice(listDevice[0]);
        }
      
        // 成功搜索到设备 回调
        private async void Device_OnScan(List<string> deviceList)
        {
            Console.WriteLine("Device_OnScan : " + deviceList.Count.ToString());
            listDevice = deviceList;
        }

        // 连接设备后回调
        private void Device_OnConnected(bool connected)
        {
            Console.WriteLine(connected);
            if (connected)
            {
                // The answer arrives through OnDeviceInfoReceive, which then runs the update
                // check.
                daltenixOta.GetDeviceInfomation();
            }
            else
            {
                ShowErrorPanel("Connect Failed, please reconnect the device.");
            }
        }

        // 获取设备信息回调
        private void Device_OnDeviceInfoReceive(Dictionary<string, string> dictInfo)
        {
            // 获取设备信息后进行设备的检查升级
            var (needUpdate, deviceVersion, updateVersion, reason) = daltenixOta.CheckUpdate();
            if (needUpdate)
            {
                showUpdatePanel(deviceVersion, updateVersion);
            }
            else
            { 
                // An empty reason with no update needed means the device is current. A non-empty
                // reason is shown as the error text as it is.
                if (reason.Length == 0)
                {
                    ShowErrorPanel("Your keyboard is up to date.");
                }
                else
                { 
                    ShowErrorPanel(reason);
                }
            }
        }

        // 升级状态回调
        private void Device_MessageChanged(MsgType type, string message, byte[] data)
        {
            if (type == MsgType.Other)  //普通消息
            {
                label_Prompt.BeginInvoke(new MethodInvoker(() =>
                {
                    label_Prompt.Text = message;
                }));
            }
            else if (type == MsgType.AccessDenied)  // 权限错误
            {
                ShowErrorPanel("The service is occupied.\r\nPlease close the computer manager.");
            }
            else if (type == MsgType.Error)  //错误
            {
                ShowErrorPanel(message);
            }
            else if (type == MsgType.Progress)   //进度条
            {
                progressBar1.BeginInvoke(new MethodInvoker(() =>
                {
                    // The message must be integer text. Convert.ToInt32 throws FormatException
                    // otherwise, and a value outside the bar's 0–100 range makes the Value setter
                    // throw.
                    progressBar1.Value = Convert.ToInt32(message);
                    label_Percent.Text = progressBar1.Value.ToString() + "%";
                }));
            }
            else if (type == MsgType.Success)   //成功
            {
                button_Update.BeginInvoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = 100;
                    label_Percent.Text = "100%";
                    button_Update.Text = "Complete";
                    button_Update.Enabled = true;
                }));
            }
        }

        #region 界面显示函数

        private void ShowMainPanel()
        {
            panel_Main.BeginInvoke(new MethodInvoker(() =>
            {
                panel_Main.Visible = true;
                panel_Progress.Visible = false;
                panel_Error.Visible = false;

                searchCount = 0;
                timer_Detect.Enabled = true;
                label_Detect.Text = "Detecting";
                label_Percent.Text = "0%";
                progressBar1.Value = 0;
                label_CurVer.Text = "Firmware ver: -";
                label_LatestVer.Text = "Update ver: -";

            }));

        }

        /// <summary>
        /// Stops the detection animation so the tick count cannot trigger another connect while the
        /// update panel is showing.
        /// </summary>
        private void showUpdatePanel(string curVer, string latestVer)
        {
            panel_Main.BeginInvoke(new MethodInvoker(() =>
            {
                timer_Detect.Enabled = false;
                searchCount = 0;
                panel_Progress.Visible = true;
                panel_Main.Visible = false;
                panel_Error.Visible = false;
                button_Update.Enabled = true;
                label_CurVer.Text = "Firmware ver: " + curVer;
                label_LatestVer.Text = "Update ver: " + latestVer;
                label_Prompt.Text = "New version found";
            }));
        }
        /// <summary>
        /// Hides only the main panel and leaves the progress panel's visibility as it is.
        /// </summary>
        private void ShowErrorPanel(string sContent)
        {
            panel_Main.BeginInvoke(new MethodInvoker(() =>
            {
                panel_Error.Visible = true;
                panel_Main.Visible = false;
                label_Error.Text = sContent;
            }));
        }

        private void timer_Detect_Tick(object sender, EventArgs e)
        {
            // Cycles "Detecting" → "." → ".." → "..." and back once per tick. With the 1000 ms
            // interval, 6 ticks is about six seconds.
            if (label_Detect.Text.Equals("Detecting..."))
            {
                label_Detect.Text = "Detecting";
            }
            else if (label_Detect.Text.Equals("Detecting"))
            {
                label_Detect.Text = "Detecting.";
            }
            else if (label_Detect.Text.Equals("Detecting."))
            {
                label_Detect.Text = "Detecting..";
            }
            else
            {
                label_Detect.Text = "Detecting...";
            }
            searchCount++;
            if (searchCount == 6)
            {
                ConnectDevice();
                timer_Detect.Enabled = false;
            }
        }

        #endregion

        #region 方法
        public static void WriteToFile(string path, string sTxt)
        {
            // FileMode.Append creates the file if it is missing and writes at its end. The text is
            // written in the system default encoding.
            FileStream fs = new FileStream(path, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default);
            sw.Write(sTxt);
            sw.Flush();
            sw.Close();
            fs.Close();
        }



        #endregion
    }
}
