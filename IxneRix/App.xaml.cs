using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO;
using IxneRix.Log;
using Microsoft.Win32;
using System.Windows.Interop;
using System.IO.Pipes;
using H.NotifyIcon;

namespace IxneRix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application,ISingleInstanceApp
    {
        /// <summary>
        /// Identity key for the single-instance check. Two builds with different keys can run at
        /// the same time.
        /// </summary>
        private const string Unique = "Evritra LORMETO IxneRix Application";

        public static TaskbarIcon notifyIcon = null;
        public static ITopBarManager twb = null;
        public static IxneRix.Log.Log UILog = null;
        public static LoginSuccessWindow LoginSuccessfullWin = null;
        public static bool bSurpressFlashConnection = false;
        public static string token = "";
        public static string smsIconUrl = "";
        public static About SingleAbout = null;
        public static string deviceID = "";
        /// <summary>
        /// Prepended to the relative icon paths the phone sends.
        /// </summary>
        public static string prefixOfServer = "http://sync-portal.example";
        public static XPhoneTransportComLib.IXPhoneTransportCom XPhoneComLib = null;
        public static XPhoneTransportComLib.IXPhoneTransportListenerCom XPhoneComCallBack = null;
        public static TopBarOpenMode topBarOpenMode = TopBarOpenMode.Click;

        private Task versionUpdatetask;
        private ScheduleTask scheduleManager = new ScheduleTask();

        public App()
        {
            //kill excute file of share-it in case still working
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("shareitsdeamon");
            // Runs only when a process with that name already exists. OnExit launches the same
            // command unconditionally.
            if (procs.Length > 0)
            {
                string execPath = System.AppDomain.CurrentDomain.BaseDirectory;
                string filePath = execPath + "shareitsdeamon.exe";
                App.WriteLog("launch " + filePath + " arg: /q", Log.MsgType.Information);
                ProcessStart(filePath, "/q");
            }

        }

        public static System.Diagnostics.Process ProcessStart(string fileName, string command)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    System.Diagnostics.ProcessStartInfo psi =
                        new System.Diagnostics.ProcessStartInfo(fileName, command);
                    psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                    try
                    {
                        System.Diagnostics.Process result = System.Diagnostics.Process.Start(psi);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            catch (System.Exception exception)
            {
                throw exception;
            }

            return null;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // twb is created before the transport starts, so callbacks find it set.
            App.twb = TopBarManagerInstance.CreateInstance();

            String logPath = System.Environment.GetEnvironmentVariable("temp") + "\\evritra\\XPhone\\";
            UILog = new Log.Log(logPath, LogType.Daily);
            UILog.CleanLogFiles();

            XPhoneComLib = new XPhoneTransportComLib.XPhoneTransportCom();
            XPhoneComCallBack = new XPhoneComListener();
            // The listener is registered before Initialize, so it is in place when the transport
            // starts.
            XPhoneComLib.RegisterListener(XPhoneComCallBack);
            XPhoneComLib.Initialize();

            //regirster in regitry to make exe run on startup
            RegistryKey key = OpenXPhoneRegKey();
            if (key != null)
            { 
                // The "autorun" value marks that the Run entry has been written once. After that,
                // the Run path is never rewritten, even if the executable moves or the user
                // removes the entry.
                if (!IsRegeditKeyExit(key, "autorun"))
                {
                    key.SetValue("autorun", 1);
                    RegistryKey run = App.OpenRegKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                    if (run != null)
                    {
                        run.SetValue("xphone", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        run.Close();
                    }
                }
                key.Close();
            }

            //Version update check
            notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            notifyIcon.ForceCreate(false);
            CheckVersionUpdate(true);
        }

        /// <summary>
        /// positiveCheck marks a user-requested check: it skips the 2.1 s delay and reports "no
        /// update". bShowTip controls the popup dialog.
        /// </summary>
        public void CheckVersionUpdate(bool bShowTip, bool positiveCheck = false)
        {
            UpdateManager.CheckUpdate(updateInfo =>
                {
                    if (updateInfo.hasNewVer)
                    {
                        //Start to download the new version.
                        if (UpdateManager.DownloadNewVerion(updateInfo))
                        {
                            if (!positiveCheck)
                                System.Threading.Thread.Sleep(2100);
                            // Top bar and dialog updates are moved onto the app's UI thread.
                            this.Dispatcher.Invoke(new Action(() => 
                            {
                                if(twb != null)
                                    twb.NewVersionUpdate(updateInfo);
                            //show popup dialog
                                if (bShowTip)
                                    UpdateManager.ShowUpdateDialog(updateInfo);
                            }));
                        }
                    }
                    else
                    {
                        if (positiveCheck == true)
                        {
                            this.Dispatcher.Invoke(new Action(() => 
                            {
                                CommonMsgBox cmb = new CommonMsgBox(IxneRix.Properties.Resources.XPHONE_UPDATE_TITLE, IxneRix.Properties.Resources.XPHONE_UPDATE_NONEW_UPDATE, IxneRix.Properties.Resources.XPHONE_OK_TEXT, null, null, null, null);
                                cmb.ShowDialog();
                            }));
                        }
                    }

                    // The recurring check is scheduled only on the first callback of this App.
                    // Next's upper bound is exclusive, so the hour is 0–11 and the minute is 0–59.
                    if (versionUpdatetask == null)
                    {
                        // The 64-bit tick count is truncated to int to seed the generator.
                        Random r = new Random((int)System.DateTime.Now.Ticks);
                        versionUpdatetask = new Task(r.Next(0, 12), r.Next(0, 60), new Execute(CheckVersionUpdate));
                        scheduleManager.AddTask(versionUpdatetask);
                    }
                }, false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            string execPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string filePath = execPath + "shareitsdeamon.exe";
            App.WriteLog("launch " + filePath + " arg: /q", Log.MsgType.Information);
            ProcessStart(filePath, "/q");

            base.OnExit(e);
        }

        private void LaunchAppByService(string execPath, string args)
        {
            try
            {
                using (NamedPipeClientStream npcs = new NamedPipeClientStream(".", "DokanMounter", PipeDirection.Out))
                {
                    npcs.Connect(1000);
                    DokanControl dcontrol;
                    dcontrol.type = 6;
                    dcontrol.mountPoint = execPath;
                    dcontrol.deviceName = args;
                    dcontrol.option = 0;
                    dcontrol.status = 0;
                    int dcontrol_size = Marshal.SizeOf(dcontrol);
                    byte[] arr = new byte[dcontrol_size];
                    IntPtr ptr = Marshal.AllocHGlobal(dcontrol_size);
                    Marshal.StructureToPtr(dcontrol, ptr, true);
                    Marshal.Copy(ptr, arr, 0, dcontrol_size);
                    Marshal.FreeHGlobal(ptr);

                    npcs.Write(arr, 0, arr.Length);
                    npcs.Flush();
                    npcs.Close();
                }
            }
            catch (TimeoutException)
            {
                
            }
        }

        /// <summary>
        /// Sequential Unicode layout gives a fixed 660-byte record: 4 + 260×2 + 64×2 + 4 + 4.
        /// Changing field order or any SizeConst changes the bytes written to the pipe.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DokanControl
        {
            public uint type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string mountPoint;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string deviceName;
            public uint option;
            public uint status;
        }

        /// <summary>
        /// Creates the log lazily, so calls made before OnStartup, such as from the constructor,
        /// still write.
        /// </summary>
        public static void WriteLog(String logstr, Log.MsgType logtype)
        {
            if (UILog == null)
            {
                String logPath = System.Environment.GetEnvironmentVariable("temp") + "\\evritra\\XPhone\\";
                UILog = new Log.Log(logPath, LogType.Daily);
            }

            if (UILog != null)
                UILog.Write(logstr, logtype);

        }

        /// <summary>
        /// Keeps a single About window. It is reactivated while loaded, and a new one is created
        /// once it has closed.
        /// </summary>
        public static void ShowAboutWindow()
        {
            if (SingleAbout != null)
            {
                if (SingleAbout.IsLoaded == true)
                {
                    SingleAbout.Activate();
                    return;
                }
            }

            SingleAbout = new About();
            SingleAbout.Show();

        }
        /// <summary>
        /// Goes through the Dispatcher so it can be called from any thread.
        /// </summary>
        public void terminate()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Shutdown();
            }));
        }


        /// <summary>
        /// Opens the path under HKCU, creating it if missing, and returns it writable. Returns null
        /// on failure. The caller closes the returned key.
        /// </summary>
        public static RegistryKey OpenRegKey(string path)
        {
            App.WriteLog("App::OpenRegKey Enter", Log.MsgType.Information);
            RegistryKey hkey = Registry.CurrentUser;
            RegistryKey subkey = null;
            try
            {

                hkey.CreateSubKey(path).Close();
                subkey = hkey.OpenSubKey(path, true);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message, Log.MsgType.Error);
                hkey.Close();
                return null;
            }

            hkey.Close();
            return subkey;
        }

        public static RegistryKey OpenXPhoneRegKey()
        {
            App.WriteLog("App::OpenXPhoneRegKey Enter", Log.MsgType.Information);
            RegistryKey hkey = Registry.CurrentUser;
            RegistryKey subkey = null;
            try
            {
                hkey.CreateSubKey("software\\Evritra\\XPhone").Close();
                subkey = hkey.OpenSubKey("software\\Evritra\\XPhone", true);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message, Log.MsgType.Error);
                hkey.Close();
                return null;
            }

            hkey.Close();
            return subkey;
        }
        public static bool IsRegeditKeyExit(RegistryKey root, string subKey, string valueName)
        {
            RegistryKey hkey = root;
            RegistryKey subkey = hkey.OpenSubKey(subKey);
            if (subkey == null)
            {
                return false;
            }

            string[] names = subkey.GetValueNames();
            foreach (string s in names)
            {
                if (s == valueName)
                {
                    subkey.Close();
                    return true;
                }
            }

            subkey.Close();
            return false;
        }
        /// <summary>
        /// Exact, case-sensitive match on the value name.
        /// </summary>
        public static bool IsRegeditKeyExit(RegistryKey key, string valueName)
        {

            string[] names = key.GetValueNames();
            foreach (string s in names)
            {
                if (s == valueName)
                {
                    return true;
                }
            }
            return false;
        }
        [STAThread]
        public static void Main()
        {

            // Only the first instance runs the app. Everything after Run is shutdown work, and it
            // still runs if Run throws, because that exception is logged.
            if (SingleInstance<App>.InitializeAsFirstInstance
                (Unique))
            {
                try
                {
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                    App app = new App();
                    app.InitializeComponent();
                    app.Run();
                }
                catch (Exception mainEx)
                {
                    WriteLog(mainEx.ToString(), Log.MsgType.Error);
                }

                // The listener is unregistered before Finalize, so no callback arrives during
                // teardown.
                if (XPhoneComLib != null)
                {
                    XPhoneComLib.UnregisterListener(XPhoneComCallBack);
                    XPhoneComLib.Finalize();
                }

                DataAnalysis.JsonData();

                #region reset leftbar to tray icon
                Microsoft.Win32.RegistryKey currentUserKey = App.OpenXPhoneRegKey();
                if (currentUserKey != null)
                {
                    currentUserKey.SetValue("lastposition", TopBarManager.LeftOfHideBar);
                    currentUserKey.Close();
                }
                #endregion

                if (notifyIcon != null)
                    notifyIcon.Dispose();
                if (UILog != null)
                    UILog.Dispose();
                SingleInstance<App>.Cleanup();
                
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Console.WriteLine("MyHandler caught : " + ex.Message);
            WriteLog("MyHandler caught : " + ex.Message, Log.MsgType.Error);
            string execPath = System.AppDomain.CurrentDomain.BaseDirectory;
            if (!Directory.Exists(execPath + "dump"))
                Directory.CreateDirectory(execPath + "dump");
            // TickCount keeps successive dump names apart. It turns negative after 2^31 ms (about
            // 24.9 days) of uptime, which puts a "-" in the name.
            string filePath = execPath + "dump\\UI_dump_"+ System.Environment.TickCount +".dmp"; 
            MiniDump.TryDump(filePath, MiniDump.MiniDumpType.Normal);
        }

        /// <summary>
        /// Restores and raises the existing main window. HWND_TOP with NOMOVE and NOSIZE changes
        /// only the z-order. Always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (this.MainWindow != null)
            {
                if (this.MainWindow.WindowState == WindowState.Minimized)
                {
                    this.MainWindow.WindowState = WindowState.Normal;
                }
                this.MainWindow.Activate();
                this.MainWindow.Show();
                NativeMethodsCall.SetForegroundWindow(new WindowInteropHelper(this.MainWindow).Handle);
                NativeMethodsCall.SetWindowPos(new WindowInteropHelper(this.MainWindow).Handle,
                                               NativeMethodsCall.HWND_TOP,
                                               0, 0, 0, 0,
                                               NativeMethodsCall.SWP_NOMOVE | NativeMethodsCall.SWP_NOSIZE);
            }

            return true;
        }
 


    }
}
