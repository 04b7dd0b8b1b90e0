/*
 * Header control for a phone message list. DataManager events drive its display: the network icon,
 * battery bar, time, connection logo and new-version badge. Its buttons open modal dialogs,
 * context menus and a find-phone request. File management asks the phone's HTTP config endpoint
 * for a device id, then launches shareitsdeamon.exe to mount the phone on a free drive letter, and
 * a background thread polls until that drive appears so Explorer can open it. The constructor
 * subscribes to DataManager, Loaded captures layout and refreshes everything, and Clear must be
 * called to detach the handlers again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using IxneRix.Properties;
using System.Collections.ObjectModel;
using NativeWifi;
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace IxneRix
{
    /// <summary>
    /// MessageListHeader.xaml 的交互逻辑
    /// </summary>
    public partial class MessageListHeader : UserControl
    {
        /// <summary>
        /// Source of phone state; may be null, in which case every handler below skips its update
        /// instead of throwing.
        /// </summary>
        public DataManager m_dataManager;

        public ListViewDelegate_Hide HideListViewDelegate { get; set; }
        /// <summary>
        /// Invoked by ClearAll_Click with no arguments; left unset, the clear button does nothing.
        /// </summary>
        public ListViewDelegate_DeleteAllItem DeleteAllItemDelegate { get; set; }

        /// <summary>
        /// Passed to MessageListAnimation.ShowAnimation, which receives it together with this
        /// control.
        /// </summary>
        public ListViteDelegate_ItemLoaded ItemLoadedDelegate { get; set; }

        public MessageListAnimation Animation
        {
            get { return m_animation; }
            set { m_animation = value; }
        }

        /// <summary>
        /// Sequential Unicode layout written byte-for-byte to the DokanMounter pipe by
        /// LaunchAppByService; the fixed string sizes (260 and 64 characters) and field order
        /// define the message's byte size, so changing them changes what the pipe reader receives.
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
        /// Handler for DataManager.UpdatePhoneInfoHandler; the flag is forwarded unchanged, so true
        /// refreshes only the clock.
        /// </summary>
        public void DataChange_UpdatePhoneInfo(bool bOnlyTime)
        {
            TopBarFunctions.LOG("MessageListHeader::DataChange_UpdatePhoneInfo",Log.MsgType.Information);
            ChangeStatus(bOnlyTime);
        }
        /// <summary>
        /// Swaps the logo button's three brushes between the normal set when Status is Paired and a
        /// gray set otherwise; the gray set uses the hover image for both the resting and hover
        /// state. Any exception while loading images is swallowed, leaving the previous brushes.
        /// </summary>
        public void DataChange_UpdateConnectStatus()
        {
            try
            {
                TopBarFunctions.LOG("MessageListHeader::DataChange_UpdateConnectStatus", Log.MsgType.Information);
                if (m_dataManager != null)
                {
                    if (m_dataManager.Status == XPhone_Status.Paired)
                    {
                        this.LogoBtn.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_normal.png")));
                        this.LogoBtn.MyMoverBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_hover.png")));
                        this.LogoBtn.MyEnterBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_pressed.png")));

                    }
                    else
                    {
                        this.LogoBtn.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_gray_hover.png")));
                        this.LogoBtn.MyMoverBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_gray_hover.png")));
                        this.LogoBtn.MyEnterBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/logo_notice_gray_pressed.png")));

                    }
                }
            }
            catch (Exception )
            {
                
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps the badge's layout space, so surrounding elements do
        /// not shift when it toggles.
        /// </summary>
        public void DataChange_VersionUpdateInfo()
        {
            TopBarFunctions.LOG("MessageListHeader::DataChange_VersionUpdateInfo",Log.MsgType.Information);
            if (m_dataManager != null)
            {
                newVersion.Visibility = (m_dataManager.VersionUpdateInfo.hasNewVer) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Battery bar margin as authored in XAML; stays an all-zero Thickness until
        /// UserControl_Loaded copies it, so ChangeStatus(false) before Loaded positions the bar
        /// with zero left, right and bottom margins.
        /// </summary>
        MessageListAnimation m_animation = new MessageListAnimation();
        Thickness m_batteryMargin = new Thickness();
        public MessageListHeader(DataManager dataManager)
        {
            TopBarFunctions.LOG("MessageListHeader::construct", Log.MsgType.Information);
            InitializeComponent();
            DataAnalysis.AllBtnClickHook(this);
            // Starts the control at Top -110; ShowAnimation animates Canvas.TopProperty, so this
            // is the value the animation begins from.
            this.SetValue(Canvas.TopProperty,(double)(-110));
            
            m_dataManager = dataManager;
            if (m_dataManager != null)
            {
                this.NoDisturbIcon.Visibility = m_dataManager.NoDisturb ? Visibility.Visible : Visibility.Hidden;

                // These three subscriptions let DataManager hold a reference to this control until
                // Clear removes them.
                m_dataManager.UpdatePhoneInfoHandler += DataChange_UpdatePhoneInfo;
                m_dataManager.UpdateConnectStatusHandler += DataChange_UpdateConnectStatus;
                m_dataManager.UpdateVersionHandler += DataChange_VersionUpdateInfo;
            }
        }

        /// <summary>
        /// Counterpart of the constructor's subscriptions; call it when discarding the header,
        /// otherwise DataManager keeps raising events into it.
        /// </summary>
        public void Clear()
        {
            TopBarFunctions.LOG("MessageListHeader::Clear",Log.MsgType.Information);
            if (m_dataManager != null)
            {
                m_dataManager.UpdatePhoneInfoHandler -= DataChange_UpdatePhoneInfo;
                m_dataManager.UpdateConnectStatusHandler -= DataChange_UpdateConnectStatus;
                m_dataManager.UpdateVersionHandler -= DataChange_VersionUpdateInfo;
            }
        }

        public void ShowAnimation()
        {
            TopBarFunctions.LOG("MessageListHeader::ShowAnimation",Log.MsgType.Information);
            m_animation.ShowAnimation(this, Canvas.TopProperty, ItemLoadedDelegate);


        }
        /// <summary>
        /// With bOnlyTime false it redraws the network button, battery bar and tooltips before the
        /// clock; with true only the clock is touched. Exceptions from missing fields or bad image
        /// URIs are swallowed, leaving whatever was drawn before.
        /// </summary>
        public void ChangeStatus(bool bOnlyTime)
        {
            try
            {
                TopBarFunctions.LOG("MessageListHeader::ChangeStatus",Log.MsgType.Information);
                if (m_dataManager != null)
                {
                    tagPhoneInfo phoneInfo = m_dataManager.PhoneInfo;

                    if (!bOnlyTime)
                    {

                        String[] imagePath = TopBarFunctions.GetNetTypeImagePath(phoneInfo);
                        // The three paths are used as resting, hover and pressed images; any other
                        // count leaves the network button's brushes untouched.
                        if (imagePath.Length == 3)
                        {
                            this.PhoneNetBtn.Background = new ImageBrush(new
                                   BitmapImage(new Uri(imagePath[0])));
                            this.PhoneNetBtn.MyMoverBrush = new ImageBrush(new
                                   BitmapImage(new Uri(imagePath[1])));
                            this.PhoneNetBtn.MyEnterBrush = new ImageBrush(new
                                   BitmapImage(new Uri(imagePath[2])));
                        }
                        if (phoneInfo.netType == NetworkType.NT_WIFI)
                            this.PhoneNetBtn.ToolTip = phoneInfo.wifiSSID;
                        else
                            this.PhoneNetBtn.ToolTip = null;


                        BatteryPercentRect.Height = TopBarFunctions.BatteryPercentToHeight(phoneInfo);
                        // The bar is anchored to a bottom edge at 22 units: a height of 16 gives a
                        // top margin of 6, so the bar grows upward as the percentage rises, while
                        // the other three sides keep the captured XAML margins.
                        BatteryPercentRect.Margin = new Thickness(m_batteryMargin.Left, 22 - BatteryPercentRect.Height, m_batteryMargin.Right, m_batteryMargin.Bottom);


                        BatteryBtn.ToolTip = phoneInfo.batteryPercent.ToString() + "%";
                        BatteryPercentRect.ToolTip = phoneInfo.batteryPercent.ToString() + "%";
                    }

                    // An empty or null time report keeps the previously shown time instead of
                    // blanking the label.
                    if (phoneInfo.time != null && phoneInfo.time.Length > 0)
                        Time.Content = phoneInfo.time;


                }

            }
            catch (Exception )
            {
                
            }
        }

        /// <summary>
        /// The margin must be captured before ChangeStatus(false), because that call computes the
        /// battery bar's margin from it. The date label is built once here from the local clock, as
        /// two-digit month-day followed by the current culture's day name, and is not refreshed
        /// afterwards.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("MessageListHeader::UserControl_Loaded", Log.MsgType.Information);
            m_batteryMargin = BatteryPercentRect.Margin;
            ChangeStatus(false);
            DataChange_UpdateConnectStatus();
            ShowAnimation();

            DateTime now = DateTime.Now;
            Date.Content = now.ToString("MM-dd") + " " + DateTimeFormatInfo.CurrentInfo.GetDayName(now.DayOfWeek);

            if (m_dataManager != null)
            {
                // The file manager button is enabled only when a data manager exists, since
                // FileManager_Click relies on phone data.
                this.FileManagerBtn.IsEnabled = true;
                this.FileManagerBtn.Opacity = 1;

                newVersion.Visibility = (m_dataManager.VersionUpdateInfo.hasNewVer) ? Visibility.Visible : Visibility.Hidden;

                // Evaluated only on load, so the clear button's visibility does not follow later
                // changes in message count from this code.
                ClearAllBtn.Visibility = (m_dataManager.MessageCount() > 0) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("MessageListHeader::ClearAll_Click", Log.MsgType.Information);
            if (DeleteAllItemDelegate != null)
                DeleteAllItemDelegate();
        }

        private void UserControl_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void LogoBtn_Click(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("MessageListHeader::LogoBtn_Click", Log.MsgType.Information);
            // A new StatusMenu is created on every click and given the same
            // DataAnalysis.AllBtnClickHook the constructor applies to this control.
            this.LogoBtn.ContextMenu = new StatusMenu(LogoBtn);
            DataAnalysis.AllBtnClickHook(this.LogoBtn.ContextMenu);
            this.LogoBtn.ContextMenu.IsOpen = true;
        }

        private void CallPhoneBtn_Click_1(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("MessageListHeader::CallPhoneBtn_Click_1", Log.MsgType.Information);
            // May be null; the checkbox callback and the preference check both skip the registry
            // when it is.
            RegistryKey xphone = App.OpenXPhoneRegKey();
            bool popup = true;
            CommonMsgBox msgBox = new CommonMsgBox(IxneRix.Properties.Resources.XPHONE_TOOLTIP_FINDPHONE,
           IxneRix.Properties.Resources.XPHONE_FINDMYPHONE_GUIDE, IxneRix.Properties.Resources.XPHONE_OK_TEXT,
            null, null, IxneRix.Properties.Resources.XPHONE_NOMORE_REMINDER,
            (o, ee) =>
            {//checkbox回调
                // Runs when the dialog's checkbox changes: checked stores 1 under dontpopfindmf,
                // anything else (unchecked or indeterminate) stores 0.
                CheckBox chkbox = o as CheckBox;
                if (chkbox != null && xphone!=null)
                {
                    bool? dontPopup = chkbox.IsChecked;
                    if (dontPopup!=null && dontPopup == true)
                    {
                        xphone.SetValue("dontpopfindmf", 1);
                    }
                    else
                    {
                        xphone.SetValue("dontpopfindmf", 0);
                    }
                }
            });
            // A stored value of 1 suppresses the guide dialog; any other integer, or no value at
            // all, shows it.
            if (xphone!=null && App.IsRegeditKeyExit(xphone,"dontpopfindmf"))
            {
                 popup = (int.Parse(xphone.GetValue("dontpopfindmf").ToString()) == 1) ? false : true;
            }
            if (popup)
            {
                // Only an explicit false from ShowDialog cancels; true or null falls through to
                // FindPhone.
                if (msgBox.ShowDialog() == false)
                {
                    return;
                }
            }

            App.XPhoneComLib.FindPhone();
        }

        private void NewVersionImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_dataManager != null)
            {
                UpdateManager.ShowUpdateDialog(m_dataManager.VersionUpdateInfo);
            }
        }

        private void BatteryBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover tint; MouseLeave restores the idle gray and MouseDown sets the darker pressed
            // tint.
            BatteryPercentRect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(97,201,255));
        }

        private void BatteryBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            BatteryPercentRect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(227, 229, 229));
        }

        private void BatteryBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BatteryPercentRect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(71,151,187)); ;
        }

        /// <summary>
        /// Hit-tests the release point against the button's bounds in this control's coordinates:
        /// released outside, the bar returns to the idle gray used by MouseLeave; released inside,
        /// it turns pale yellow.
        /// </summary>
        private void BatteryBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var btnPoint = BatteryBtn.TranslatePoint(new System.Windows.Point(0, 0), this);//按钮离canvas顶部的距离
            var points = e.GetPosition(this);
            if (points.X < btnPoint.X || points.X > btnPoint.X + BatteryBtn.Width || points.Y < btnPoint.Y || points.Y > btnPoint.Y + BatteryBtn.Height)
            {
                BatteryPercentRect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(227, 229, 229));
            }
            else
            {
                BatteryPercentRect.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255,249,185));
            }
        }

        /// <summary>
        /// Builds a fresh MainMenu on every click so it carries the current version info when a
        /// data manager exists.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MainMenu menu = new MainMenu();
            if (m_dataManager != null)
            {
                menu.NewVersion = m_dataManager.VersionUpdateInfo;
            }
            this.menuBtn.ContextMenu = menu;
            this.menuBtn.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Returns the Name of the first interface that is both Up and of Ethernet type, in
        /// enumeration order; null when none matches or enumeration throws.
        /// </summary>
        public string getUpEthernet()
        {
            string devname = null;
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] nici = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in nici)
                {
                    if (adapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)    //是否Up
                    {
                        if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet) //如果是有线纪录网卡名称
                        {
                            devname = adapter.Name;
                            break;
                        }
                    }
                }
            }
            catch { }
            return devname;
        }
        /// <summary>
        /// Collects SSIDs of every connected WLAN interface and returns the first one; null when
        /// none is connected or the NativeWifi client throws. Only SSIDLength bytes are decoded, as
        /// ASCII, so non-ASCII bytes appear as '?'.
        /// </summary>
        public string getWifiSsid()
        {
            string ssid = null;

            try
            {
                using (var Client = new WlanClient())
                {
                    Collection<string> connected = new Collection<string>();
                    foreach (var wlanIface in Client.Interfaces)
                    {
                        if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                        {
                            Wlan.Dot11Ssid ssidInfo = wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                            connected.Add(new String(Encoding.ASCII.GetChars(ssidInfo.SSID, 0, (int)ssidInfo.SSIDLength)));
                        }
                    }
       
                    if (connected.Count > 0)
                    {
                        ssid = connected[0];
                    }
                    else
                    {
                        ssid = null;
                    }
                   
                }
            }
            catch
            {
                ssid = null;
            }
            return ssid;
        }
        /// <summary>
        /// Prefers the Wi-Fi SSID and falls back to the first up Ethernet adapter name, so the
        /// result can be null when neither exists; it is the local side shown in the file
        /// management tip.
        /// </summary>
        string getCurNetwork()
        {
            string devname = string.Empty;

            devname = getWifiSsid();

            if (devname == null)
            {
                devname = getUpEthernet();
            }
            return devname;
        }

        /// <summary>
        /// Sends a GET to get_config on port 8094 at the phone IP held by App.twb's DataManager
        /// (not m_dataManager) and stores the JSON deviceid field in devid. The loop is left
        /// through break after the first parsed response; any exception, including a timeout, HTTP
        /// error, bad JSON or a missing deviceid key, makes it return false with devid still null.
        /// </summary>
        bool testPhoneNet(ref string devid)
        {
            bool bret = true;
            devid = null;
            int nTimes = 0;
            try
            {
                while (nTimes < 5)
                {
                    tagPhoneInfo phoneInfo = App.twb.GetDataManager().PhoneInfo;
                    String urlstring = "Http://" + phoneInfo.phoneIP + ":" + 8094 + "/get_config/";

                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(urlstring);
                    // A null proxy sends the request directly to the phone instead of through the
                    // system proxy, with 10-second limits on both connecting and reading.
                    request.Proxy = null;
                    request.Timeout = 10000;
                    request.ReadWriteTimeout = 10000;

                    using (WebResponse response = request.GetResponse())
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            String retString = sr.ReadToEnd();
                            JObject o = JObject.Parse(retString);
                            devid = o["deviceid"].ToString();
                            break;
                        }
                        
                    }
                }
            }
            catch
            {
                bret = false;
            }
            return bret;
        }


        static NewFeature newFeature = null;
        static FileManagementTip fileMangementTip = null;

        /// <summary>
        /// If a shareitsdeamon process is already running, it only reopens the previously mounted
        /// drive and never probes or launches again; otherwise it tests the phone connection,
        /// showing the network mismatch tip on failure, and on success mounts the phone.
        /// </summary>
        private void FileManager_Click(object sender, RoutedEventArgs e)
        {
           Process[] processes = Process.GetProcessesByName("shareitsdeamon");
           if (processes.Length > 0)
           {
               
               if (!string.IsNullOrEmpty(mobile_drv) && Directory.Exists(mobile_drv))
               {
                   ProcessStart("explorer.exe", mobile_drv, false);
               }
               return;
           }
            string ssid = getWifiSsid();
            string devid = null;


            tagPhoneInfo phoneInfo = App.twb.GetDataManager().PhoneInfo;
            
            bool bRet = true;
            if (!testPhoneNet(ref devid))
            {
               bRet = false;
            }
            if (!bRet)
            {
                // Shows the local network (Wi-Fi SSID or Ethernet name) next to the phone's
                // reported SSID.
                ShowFileManagementTip(getCurNetwork(), phoneInfo.wifiSSID);
            }
            else
            {
                if (devid != null)
                {
                    string letter = "";

                    // No free letter from D to Z means nothing is launched and no feedback is
                    // shown.
                    if (GetFreeDriveLetter(out letter))
                    {
                        String execPath = AppDomain.CurrentDomain.BaseDirectory;
                        String ExecFile = execPath + "shareitsdeamon.exe";
                        // Both values come from the phone, so they pass through SanitizeArgument;
                        // with letter F the command line carries "/l F" followed by the other
                        // fixed switches.
                        String args = "/i " + SanitizeArgument(phoneInfo.phoneIP) + " /l " + letter + " /t 5 /n /p " + SanitizeArgument(devid);
                        App.WriteLog("launch shareitsdeamon.exe ----" + ExecFile + " args:  " + args, Log.MsgType.Information);
                        ProcessStart(ExecFile, args, true);
                        // Set before the polling thread starts, because the thread reads them.
                        mobile_drv = letter + ":\\";
                        count = 0;

                        // Polls every 500 ms for the mounted drive and opens it in Explorer,
                        // giving up after 10 misses (about 5 seconds).
                        Thread th = new Thread(new ThreadStart(() =>
                        {
                            while (true)
                            {
                                if (count >= 10)
                                {
                                    return;
                                }

                                if (Directory.Exists(mobile_drv))
                                {
                                    ProcessStart("explorer.exe", mobile_drv, false);
                                    count = 0;
                                    return;
                                }
                                else
                                {
                                    count++;
                                    Thread.Sleep(500);
                                }
                            }
                        }));
                        th.Start();
                    }

                }
            }
        }

        /// <summary>
        /// Drops every whitespace character and double quote so the value cannot break into extra
        /// command-line arguments or close a quoted one; for example, a b"c becomes abc. Null and
        /// empty input are returned unchanged.
        /// </summary>
        private static string SanitizeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsWhiteSpace(c) && c != '"')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Static, so every header instance shares the last mounted drive path and the poll
        /// counter; the polling thread and FileManager_Click both read them.
        /// </summary>
        private static String mobile_drv = "";
        private static int count = 0;
        /// <summary>
        /// Scans letters D through Z (23 letters) in order and returns the first one whose letter
        /// is not the first character of any existing drive's Name. For example, with drives C, D
        /// and E present, the result is F.
        /// </summary>
        bool GetFreeDriveLetter(out string strDrvLetter)
        {
            strDrvLetter = "";
            string[] drive = new String[23];
            int i;
            for (i = 0; i < 23; i++)
                drive[i] = ((char)('D' + i)).ToString();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            if (allDrives.Length <= 0) return false;
            string[] usedDrive = new String[allDrives.Length];
            if (usedDrive == null)
                return false;
            i = 0;
            foreach (DriveInfo d in allDrives)
            {
                if (d.Name.Length > 0)
                    usedDrive[i++] = d.Name[0].ToString();
            }

            string str = null;
            foreach (string letter in drive)
            {
                // Drive names start with the letter, such as C:\, so the first character is
                // upper-cased before comparing with the candidate letter.
                str = Array.Find(usedDrive, name => name.ToUpper().Equals(letter));
                if (string.IsNullOrEmpty(str))
                {
                    //if not found,this letter is free
                    strDrvLetter = letter;
                    return true;
                }
            }
            return false;

        }
            
        /// <summary>
        /// Start errors are logged, not thrown, and the returned Process is null when the start
        /// failed.
        /// </summary>
        public static Process ProcessStart(string fileName, string command, bool hideWindow)
        {
            Process process = null;
            if (!String.IsNullOrEmpty(fileName))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, command);
                if (hideWindow)
                {
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                try
                {
                    process = Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    App.WriteLog("MessageListHeader::ProcessStart " + fileName + " error:" + ex.Message, Log.MsgType.Error);
                }
            }
            return process;
        }

        /// <summary>
        /// Sends one DokanControl message of type 6 to the local DokanMounter named pipe, carrying
        /// the executable path in mountPoint and the arguments in deviceName. A connection that
        /// does not succeed within 1000 ms is ignored; other exceptions propagate to the caller.
        /// </summary>
        private void LaunchAppByService(String execPath, String args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", "DokanMounter", PipeDirection.Out))
                {
                    pipe.Connect(1000);

                    DokanControl ctl;
                    ctl.type = 6;
                    ctl.mountPoint = execPath;
                    ctl.deviceName = args;
                    ctl.option = 0;
                    ctl.status = 0;
                    // The struct is marshalled into unmanaged memory and copied out so the pipe
                    // receives its native byte layout rather than a managed representation.
                    int length = Marshal.SizeOf(ctl);
                    byte[] arr = new byte[length];
                    IntPtr ptr = Marshal.AllocHGlobal(length);
                    Marshal.StructureToPtr(ctl, ptr, true);
                    Marshal.Copy(ptr, arr, 0, length);
                    Marshal.FreeHGlobal(ptr);
                    pipe.Write(arr, 0, arr.Length);
                    pipe.Flush();
                    pipe.Close();
                }
            }
            catch (TimeoutException ex)
            {

            }
        }

        /// <summary>
        /// Uses App.twb's DataManager rather than m_dataManager and does nothing when App.twb is
        /// null; the network dialog is modal.
        /// </summary>
        private void PhoneNet_Click(object sender, RoutedEventArgs e)
        {
            if (App.twb != null)
            {
                tagPhoneInfo phoneInfo = App.twb.GetDataManager().PhoneInfo;
                NetworkDetails network = new NetworkDetails(phoneInfo.netType, phoneInfo.wifiSignalStrength, phoneInfo.wifiSSID);
                network.ShowDialog();
            }
        }

        /// <summary>
        /// Without a data manager the battery window opens with its own default BatteryElectricity
        /// value.
        /// </summary>
        private void BatteryBtn_Click(object sender, RoutedEventArgs e)
        {
            BatteryWindow batteryWindow = new BatteryWindow();
            if (m_dataManager != null)
            {
                tagPhoneInfo phoneInfo = m_dataManager.PhoneInfo;
                batteryWindow.BatteryElectricity = phoneInfo.batteryPercent;
            }
            batteryWindow.ShowDialog();
        }
        /// <summary>
        /// Creates a new tip window each time and keeps only the latest in the static field; Show
        /// is modeless, so earlier tips stay open.
        /// </summary>
        private void ShowFileManagementTip(String localNetwork,String phoneSsid)
        {
            fileMangementTip = new FileManagementTip(localNetwork,phoneSsid);
            fileMangementTip.Show();
        }
        //新功能介绍
        private void ShowNewFeatureWindow()
        {
            // Reuses the existing window while it is still loaded, bringing it to the front; a
            // closed or never-created window is replaced with a new one.
            if (newFeature != null && newFeature.IsLoaded)
            {
                newFeature.Activate();
            }
            else
            {
                newFeature = new NewFeature();
                newFeature.Show();
            }
        }
    }
}
