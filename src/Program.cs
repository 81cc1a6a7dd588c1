/*
 * Starts the Windows Forms app as a single instance. Before creating Form1 it looks for another
 * process with the same name started from the same executable path. If it finds one, it brings
 * that process's main window forward instead of opening a second window, and any startup exception
 * ends in a fixed error message box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CD34_Update_Tool
{
    static class Program
    {
        // show window.
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 show-window codes; only SW_SHOWNOACTIVATE is passed.
        /// </summary>
        const int SW_HIDE = 0;            //隐藏窗口，而后激活另外一个窗口
        const int SW_NORMAL = 1;          //普通模式，通常让窗口在最近的大小和位置显示窗口，激活窗口
        const int SW_MAXIMIZE = 3;        //把窗口最大化显示，并激活窗口
        const int SW_SHOWNOACTIVATE = 4;  //使用窗口的最近大小和位置显示窗口，前窗口保持激活
        const int SW_SHOW = 5;            //使用窗口当前的大小和位置显示窗口，激活窗口
        const int SW_MINIMIZE = 6;        //最小化窗口，并激活系列窗口
        const int SW_RESTORE = 9;         //重新显示窗口，激活窗口
        const int SW_SHOWDEFAULT = 10;    //根据在STARTUPINFO结构中指定的SW_FLAG标志设定显示状态，激活窗口

        // 已经有实例在运行  
        // 当要运行的程序已经运行，且不允许程序运行的多个实例  
        // 将已经打开的“当前”窗体显示出来， 切换到当前窗体，并激活当前窗体  
        // 不可以直接使用mutex来判断程序是否已经有实例在运行（因为Mutex不能切换到当前窗体并激活当前窗体）  

        // 分析：getProcessesByName  
        // getProcesses函数仅仅是获取当前电脑上所有进程。  
        // 当前正在运行的进程名称，不是先前调出的进程名称，也就是说当进程改名后就无法监控  
        // 物理路径，是执行程序的路径  

        [STAThread]
        static void Main()
        {
            try
            {
                // The check runs before any form is created, so a second launch exits without
                // showing a window.
                Process instance = GetRunningInstance();

                Application.SetCompatibleTextRenderingDefault(false);
                if (instance == null)
                    Application.Run(new Form1());
                else
                {
                    // comment : ShowWindow: The window is brought to the top of the Z order. If the window is a top-level window, it is activated.  
                    // 来一个通知告诉程序该跳出来显示自己了
                    ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOACTIVATE);//显示，可以注释掉
                    // SW_SHOWNOACTIVATE shows the window without activating it, so this call is
                    // what raises and activates it.
                    SetForegroundWindow(instance.MainWindowHandle);//放到前端
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("系统启动出现异常，请重新启动");
            }

        }

        // 点击安装后快捷方式打开，这时这个只会是入口函数的起始程序，打开：平行进程。  
        // 又点击快捷方式打开，进程：函数：获取进程（Current获取当前进程名，然后按名称匹配运行中的进程，(排除自它，判断物理地址相同，就相同程序了))。  
        // 进程是否已运行  

        // 原理：独立电脑中，只要进程启动则进程名称、内存地址保持不变  
        // 如果进程名称相同，但物理地址不同，那么只要匹配进程的内存地址就可确保是否是当前进程。  

        // Process 得到当前程序在任务管理器进程中的名称。  
        // System.Reflection.Assembly.GetExecutingAssembly().Location 返回当前程序的物理地址  

        /// <summary>  
        /// 获取已运行的实例：null 没有运行的实例；否则为非null值  
        /// </summary>  
        /// <returns></returns>  
        public static Process GetRunningInstance()
        {
            // Candidates are processes with the same name other than this one, confirmed by
            // matching this assembly's path (forward slashes turned into backslashes) against the
            // candidate's main module file name, compared case-sensitively.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历与当前进程名称相同的进程列表
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程
                if (process.Id != current.Id)
                {
                    // Reading MainModule can throw, such as when access is denied or the process
                    // has exited; such processes are skipped.
                    try
                    {
                        //保证要打开的进程同已经存在的进程来自同一文件路径
                        if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                        {
                            //返回已经存在的进程
                            return process;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // No matching process was found, so this launch runs the form.
            return null;
        }
    }

}
