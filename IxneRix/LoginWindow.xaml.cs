using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using H.NotifyIcon;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;

using WMControl;

namespace IxneRix
{
    public partial class LoginWindow : System.Windows.Window
    {
        private string uuidStr = "";
        private bool FirstShowFloatTip = true;
        private QrScanTipWindow qrst = new QrScanTipWindow();
        private Storyboard storyboard = new Storyboard();
        private DispatcherTimer tm = new DispatcherTimer();

        private TaskbarIcon notifyIcon;

        private DataManager _dm;

        #region EvritraID 登录信息
        public string curUsername
        {
            get;
            set;
        }
        public string curUserType
        {
            get;
            set;
        }
        private bool LoginDirect;

        #endregion

        public LoginWindow()
        {
            InitializeComponent();

            System.Windows.Application.Current.MainWindow = this;

            notifyIcon = App.notifyIcon;
           
            // The handler is attached to the shared App tray icon, so it lives as long as that
            // icon.
            notifyIcon.TrayBalloonTipClicked += onTrayBalloonTipClicked;

            newVersion.Visibility = System.Windows.Visibility.Hidden;
            About_Btn.Content = "v" + UpdateManager.GetCurrentVersion();
            uuidStr = "";
            this.Loaded += new RoutedEventHandler(OnLoaded);            

            Download_Full_Btn.Visibility = System.Windows.Visibility.Hidden;
            Return_Login_Panle.Visibility = System.Windows.Visibility.Hidden;

            RegistryKey hkcu = App.OpenXPhoneRegKey();
            if (hkcu != null)
            {
                // A stored uuid plus user means an earlier pairing. The window then opens on the
                // connected page and reuses that uuid instead of showing a QR code.
                if (App.IsRegeditKeyExit(hkcu, "curuuid") && App.IsRegeditKeyExit(hkcu, "curuser"))
                {
                    string curuuidstr = hkcu.GetValue("curuuid").ToString();
                    string curname = hkcu.GetValue("curuser").ToString();
                    string curtype = hkcu.GetValue("curusertype").ToString();

                    // This must be set before SetAccountInfo, which writes uuidStr back to the
                    // registry.
                    uuidStr = curuuidstr;

                    SetAccountInfo(curname, curtype);

                    //show connected page
                    Canvas_Connected.Visibility = System.Windows.Visibility.Visible;                    
                    Canvas_Login.Visibility = System.Windows.Visibility.Hidden;
                    Canvas_Try.Visibility = System.Windows.Visibility.Hidden;
                    LoginDirect = true;
                }
                else
                {
                    GenerateQRImg();
                }
            }
            else GenerateQRImg();
           
            _dm = App.twb.GetDataManager();
            if (_dm != null)
                _dm.UpdateVersionHandler += ShowRedNewVersionDot;

            // Called once here to show the state that existed before the handler was attached.
            ShowRedNewVersionDot();
        }

        public void SetAccountInfo(string username,string type)
        {
            curUsername = username;
            curUserType = type;

            Username.Text = curUsername;
            // A type other than these three leaves the icons as they are.
            if (type.Equals("facebook",StringComparison.CurrentCultureIgnoreCase))
            {
                Facebook_icon.Visibility = System.Windows.Visibility.Visible;
                Google_icon.Visibility = System.Windows.Visibility.Collapsed;
                Phone_icon.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (type.Equals("googleplus",StringComparison.CurrentCultureIgnoreCase))
            {
                Facebook_icon.Visibility = System.Windows.Visibility.Collapsed;
                Google_icon.Visibility = System.Windows.Visibility.Visible;
                Phone_icon.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (type.Equals("nouser", StringComparison.CurrentCultureIgnoreCase))
            {
                Facebook_icon.Visibility = System.Windows.Visibility.Collapsed;
                Google_icon.Visibility = System.Windows.Visibility.Collapsed;
                Phone_icon.Visibility = System.Windows.Visibility.Visible;
            }

            //Store Login:Use UUID
            Microsoft.Win32.RegistryKey hkcu = App.OpenXPhoneRegKey();
            if (hkcu != null)
            {
                hkcu.SetValue("curuuid", uuidStr);
                hkcu.SetValue("curuser", curUsername);
                hkcu.SetValue("curusertype", curUserType);
            }
        }

        public void ShowRedNewVersionDot()
        {
            if (_dm != null)
            {
                if (_dm.VersionUpdateInfo.hasNewVer){
                    newVersion.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    newVersion.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void GenerateQRImg()
        {
            try
            {
                // The fresh guid is used only when no uuid is stored; otherwise the stored one is
                // kept, so the QR code stays the same across restarts.
                Guid guid = Guid.NewGuid();

                RegistryKey hkcu = App.OpenXPhoneRegKey();
                if (hkcu != null)
                {
                    if (App.IsRegeditKeyExit(hkcu,"curuuid"))
                    {
                        string uuidstr = hkcu.GetValue("curuuid").ToString();
                        // Guid.Parse throws on a malformed stored value; the catch below logs it
                        // and no image is set.
                        guid = Guid.Parse(uuidstr);
                    }
                    else
                    {
                        hkcu.SetValue("curuuid", guid.ToString());
                    }
                }

                string ipAddr = App.XPhoneComLib.GetIPAddrInfo();
                if (ipAddr == null)
                {
                    App.WriteLog("Cannot get local ip address", Log.MsgType.Information);
                    throw new Exception("Cannot get local ip address");                       
                }

                QrEncoder encoder = new QrEncoder();

                // Fields are split by semicolons: guide text, "p1", the uuid, then the local IP.
                string message = Properties.Resources.XPHONE_GUIDE_IN_QRCODE + ";p1;" + guid.ToString() + ";" + ipAddr;

                // Set only after an IP was found, so on failure uuidStr keeps its previous value.
                uuidStr = guid.ToString();

                QrCode result = encoder.Encode(message);
                // Each module is 12 pixels with a 2-module quiet zone. For example, a 21-module
                // code gives (21 + 2*2) * 12 = 300 pixels square, in black on white.
                var renderer = new WriteableBitmapRenderer(new FixedModuleSize(12, QuietZoneModules.Two),
                                      System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255));
                MemoryStream ms = new MemoryStream();
                renderer.WriteToStream(result.Matrix, ImageFormatEnum.JPEG, ms);

                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = ms;
                bmp.EndInit();

                QrCode_Img.Source = bmp;
            }
            catch (Exception e)
            {
                App.WriteLog(string.Format("create qr code img error\n, {0}", e.ToString()), Log.MsgType.Error);
                System.Console.WriteLine(e.ToString());
            }

        }

        //查找本机IP
        private string GetIP()
        {
            string hostname = Dns.GetHostName();
            IPAddress[] addrs = Dns.GetHostByName(hostname).AddressList;
            foreach (IPAddress item in addrs)
            {
                if (item.AddressFamily.Equals(AddressFamily.InterNetwork))
                {
                    return item.ToString();
                }
                    
            }

            return null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DataAnalysis.AllBtnClickHook(this);

            // 这句话是为了解决Poor Man's Problem。未经证实，估计原因是panel或者qrcodeframe的背景没有填充满导致的，所以焦点设到帐号框来了。
            Text_Username.Focus();
            
            // Connects with the uuidStr set in the constructor, so the constructor must run first.
            ReadLoginModel();

            ReadGlobalConfig();

            // This local timer shadows the field tm; stopping the field in the disconnect path
            // does not stop it.
            DispatcherTimer tm = new DispatcherTimer();
            tm.Tick += new EventHandler((object o, EventArgs ev) =>
            {
                tm.Stop();
                // The scan tip pops up once, 1.5 s after load, and only if the QR page is still
                // showing then.
                if (Canvas_Try.Visibility == System.Windows.Visibility.Visible)
                {
                    QrScanTip_MouseEnter(o, null);
                }
            });

            tm.Interval = TimeSpan.FromSeconds(1.5);
            tm.Start();
        }

        private void ReadAccountLoginUIConfig()
        {
            string recentusers = "";
            string loginaccout = "";
            string loginaccoutpwd = "";

            RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");
            key = hkcu.OpenSubKey("software\\Evritra\\XPhone", true);

            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "recentusers"))
            {
                recentusers = key.GetValue("recentusers").ToString();
            }

            if (recentusers != "")
            {
                // The first name before the first comma is the most recent user. Login_Btn_Click
                // always stores the list comma-terminated; a value with no comma makes Substring
                // throw.
                loginaccout = recentusers.Substring(0, recentusers.IndexOf(','));
            }
            Text_Username.Text = loginaccout;

            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "pwd"))
            {
                loginaccoutpwd = key.GetValue("pwd").ToString();
                if (loginaccoutpwd != "" && loginaccoutpwd != null)
                {
                    Text_Password.Password = CommonFunctions.Decrypt(loginaccoutpwd, "");
                }
            }

            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "chksavepwd"))
            {
                int issavepwd = int.Parse(key.GetValue("chksavepwd").ToString());
                if (1 == issavepwd)
                    ChkBox_SavePwd.IsChecked = true;
                else ChkBox_SavePwd.IsChecked = false;
            }

            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "autologin"))
            {
                int isautologin = int.Parse(key.GetValue("autologin").ToString());
                if (1 == isautologin)
                {
                    ChkBox_AutoLogin.IsChecked = true;
                    // alowAutoLogin is static, so auto login fires at most once per process, even
                    // if this window is recreated.
                    if (alowAutoLogin)
                    {
                        Login_Btn_Click(Login_Btn, null);
                        alowAutoLogin = false;
                    }
                }
            }
        }

        private void ReadLoginModel()
        {
            RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");

            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "startpage"))
            {
                int lastLoginMode = int.Parse(key.GetValue("startpage").ToString());
                lastLoginMode = 0;

                if (lastLoginMode == 1)
                {
                    Canvas_Login.Visibility = System.Windows.Visibility.Visible;
                    Canvas_Try.Visibility = System.Windows.Visibility.Hidden;
                    Canvas_Connected.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    if (LoginDirect == false)
                    {
                        Canvas_Login.Visibility = System.Windows.Visibility.Hidden;
                        Canvas_Try.Visibility = System.Windows.Visibility.Visible;
                        Canvas_Connected.Visibility = System.Windows.Visibility.Hidden;
                    }
                    

                    if (App.XPhoneComLib != null)
                        App.XPhoneComLib.Connect(uuidStr);                    
                }
            }
            else if (App.XPhoneComLib != null)
                App.XPhoneComLib.Connect(uuidStr); 

        }

        private void ReadGlobalConfig()
        {
            RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");
            if(App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "topBarOpenMode"))
            {
                int mode = int.Parse(key.GetValue("topBarOpenMode").ToString());
                // Any positive value selects click mode and zero or less selects auto; a missing
                // value leaves App.topBarOpenMode unchanged.
                if (mode > 0)
                    App.topBarOpenMode = TopBarOpenMode.Click;
                else
                    App.topBarOpenMode = TopBarOpenMode.Auto;
            }
            
        }

        /// <summary>
        /// Starts the file with a hidden window. Returns null when fileName is empty or
        /// Process.Start throws.
        /// </summary>
        public static Process ProcessStart(string fileName, string command)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    ProcessStartInfo info = new ProcessStartInfo(fileName, command);
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    try
                    {
                        return Process.Start(info);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return null;
        }

        #region UI或操作
        //用户拖动窗口改变位置 
        private void Win_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void Win_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Skin_Btn_Click(object sender, System.EventArgs e)
        {
            //modify ui
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;

            // A new menu is built on every click so it carries the current version info.
            MainMenu mm = new MainMenu();
            if (_dm != null)
            {
                mm.NewVersion = _dm.VersionUpdateInfo;
            }

            btn.ContextMenu = mm;
            btn.ContextMenu.IsOpen = true;
        }
        private void Min_Btn_Click(object sender, System.EventArgs e)
        {
            // Only hides the window; the app keeps running in the tray.
            Hide();
        }

        private void RecordSupressPrompt(bool b)
        {
            RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");
            key = hkcu.OpenSubKey("software\\Evritra\\XPhone", true);
            key.SetValue("closesupressed", b ? 1 : 0);
        }

        private void Close_Btn_Click(object sender, System.EventArgs e)
        {
            //如果处于已链接状态
            if (Canvas_Connected.Visibility == System.Windows.Visibility.Visible)
            {
                //直接最小化到托盘
                Hide();
            }
            //如果没有链接
            else
            {
                RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");
                key = hkcu.OpenSubKey("software\\Evritra\\XPhone", true);

                int closesupressed = 0;
                if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "closesupressed"))
                {
                    closesupressed = int.Parse(key.GetValue("closesupressed").ToString());
                }
                // A remembered choice skips the dialog: 0 exits and 1 hides. Any other stored
                // value falls through to the dialog.
                if (closesupressed >= 1)
                {
                    //直接默认动作退出(0) OR 最小化(1)
                    int defClsBehavior = 0;

                    if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "CloseBehavior"))
                    {
                        defClsBehavior = int.Parse(key.GetValue("CloseBehavior").ToString());
                    }
                    if (defClsBehavior == 0)
                    {
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                    else if (defClsBehavior == 1)
                    {
                        Hide();
                        return;
                    }
                }
                //弹出提示对话框                                                
                SimpleMessageBox messageBox = new SimpleMessageBox(this,
                                                               Properties.Resources.XPHONE_TITLE,
                                                               Properties.Resources.XPHONE_TIP_ON_CLOSEDIALOG,
                                                               new System.Action<bool>((b) =>
                                                                                            {
                                                                                                // The callback gets the "no more reminder" state and
                                                                                                // stores it as closesupressed 1 or 0.
                                                                                                RecordSupressPrompt(b);
                                                                                            }));

                messageBox.SetButton(1, Properties.Resources.XPHONE_SETTING_CLOSETOCLOSE);
                messageBox.SetButton(2, Properties.Resources.XPHONE_MINIMIZE_TXT);
                messageBox.SetButton(3, Properties.Resources.XPHONE_NOMORE_REMINDER);

                messageBox.ShowDialog();

                //直接关闭
                if (messageBox.Result == MessageBox_Result.OK)
                {                    
                    System.Windows.Application.Current.Shutdown();
                    // The choice is stored so that a suppressed prompt can repeat it next time.
                    key.SetValue("CloseBehavior", 0); 
                }
                //最小化
                else if (messageBox.Result == MessageBox_Result.Cancel)
                {
                    HidQRScanTipWindow();
                    Hide();
                    key.SetValue("CloseBehavior", 1);
                }                
            }            

        }

        private void Login_Btn_Click(object sender, RoutedEventArgs e)
        {
            // This runs first so the button is disabled before the request goes out; Enter is
            // ignored while it is disabled. The outcome comes back later through callbacks such as
            // ResetLoginButton.
            BeginLoginingAnimation();
            
            //存用户名
            string tmpusernameinput = Text_Username.Text;
            //存密码
            string tmppwdinput = Text_Password.Password;
            string recentusers = "";
            RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = hkcu.CreateSubKey("software\\Evritra\\XPhone");
            key = hkcu.OpenSubKey("software\\Evritra\\XPhone", true);


            if (App.IsRegeditKeyExit(hkcu, "software\\Evritra\\XPhone", "recentusers"))
            {

                recentusers = key.GetValue("recentusers").ToString();

            }
            else
            {
                //备份入全局系统设置中
                key.SetValue("recentusers", tmpusernameinput + "," + recentusers);

            }

            if (recentusers != "")
            {
                // Both strings get a leading comma so that only whole names match. For example,
                // with "bob,amy," and input "amy", ",bob,amy," has ",amy," at 4, which is where
                // "amy" starts in the list. Removing 4 chars gives "bob,", and the result is
                // "amy,bob,".
                int index = ("," + recentusers).IndexOf("," + tmpusernameinput + ",");
                if (-1 == index)
                {
                    key.SetValue("recentusers", tmpusernameinput + "," + recentusers);
                    //存全局配置

                }
                else
                {
                    string left = recentusers.Remove(index, tmpusernameinput.Length + 1);
                    recentusers = tmpusernameinput + "," + left;
                    //存全局配置
                    key.SetValue("recentusers", recentusers);
                }
            }


            //记住密码+自动登录

            //存配置
            if (ChkBox_SavePwd.IsChecked.Value)
            {
                key.SetValue("chksavepwd", 1);
                key.SetValue("pwd", CommonFunctions.Encrypt(Text_Password.Password, CommonFunctions.ENCRYPT_KEY));
            }
            else
            {
                key.SetValue("chksavepwd", 0);
                // Unchecking also clears any password that was stored before.
                key.SetValue("pwd", "");
            }

            App.WriteLog(string.Format("login with evritra id: {0}", Text_Username.Text), Log.MsgType.Information);
            App.XPhoneComLib.LoginWithEvritraID(tmpusernameinput, tmppwdinput);
        }

        /// <summary>
        /// 用户点击登录执行的动作
        /// </summary>
        public void BeginLoginingAnimation()
        {
            
            //登录中动画..UI刷新
            Logining_Img.Visibility = System.Windows.Visibility.Visible;
            Login_Btn.IsEnabled = false;
            Login_Btn.Content = Properties.Resources.XPHONE_LOGINING;
            //失败提示
            Login_Status.Text = "";
            //置换首页背景

            BitmapImage image = new BitmapImage(new Uri("../images/login_display.png", UriKind.Relative));
            LoginBtn_placeholder.Source = image;
            LoginBtn_placeholder.Visibility = System.Windows.Visibility.Hidden;

            Login_Btn.Background = new ImageBrush(image);
            // 显示“正在登录” 动画
            DoubleAnimation animation = new DoubleAnimation();
            // Slides the image between Canvas.Left 3 and 200, 5 s each way, so one full cycle
            // takes 10 s and it repeats until the image is hidden.
            animation.From = 3;
            animation.To = 200;
            animation.AutoReverse = true;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.Duration = TimeSpan.FromSeconds(5);
            Logining_Img.BeginAnimation(Canvas.LeftProperty, animation);
        }

        /// <summary>
        /// 收到XphoneComLib中的登陆错误提示，显示错误提示信息
        /// </summary>
        public void ResetLoginButton()
        {
            //提热背景至(login_normal.png)

            BitmapImage image = new BitmapImage(new Uri("../images/login_normal.png", UriKind.Relative));
            LoginBtn_placeholder.Source = image;
            LoginBtn_placeholder.Visibility = System.Windows.Visibility.Hidden;
            Login_Btn.Background = new ImageBrush(image);
            
            // Leaves the login page usable again: the button is re-enabled, the failure text is
            // shown and the sliding image is hidden.
            Login_Status.Text = Properties.Resources.XPHONE_LOGIN_FAIL;
            Login_Btn.IsEnabled = true;
            Login_Btn.Content = Properties.Resources.XPHONE_LOGIN;
            Logining_Img.Visibility = System.Windows.Visibility.Hidden;
            
        }

        /// <summary>
        /// 当用户点击了断开链接时调用，执行一系列操作之后，将UI切换到Try_Account_Canvas状态
        /// </summary>
        public void ClearAndShowNewQr()
        {

            // 10上置
            Topmost = false;

            // Cleared so the next pairing shows the top bar again (see QrCodePairedAction).
            App.bSurpressFlashConnection = false;
           
            //清除留在UI上的所有消息
            if (App.twb != null)
            {
                DataManager dm = App.twb.GetDataManager();
                if (dm != null)
                    dm.RemoveAllMessage();
            }
            
            //清理Try_Account界面的所有状态
            RegistryKey hkcu = App.OpenXPhoneRegKey();
            if (hkcu != null)
            {
                if (App.IsRegeditKeyExit(hkcu, "curuuid"))
                {
                    hkcu.DeleteValue("curuuid");
                }
                if (App.IsRegeditKeyExit(hkcu, "curuser"))
                {
                    hkcu.DeleteValue("curuser");
                }
                if(App.IsRegeditKeyExit(hkcu, "curusertype"))
                {
                    hkcu.DeleteValue("curusertype");
                }
            }            

            GenerateQRImg();

            Canvas_Try.Visibility = System.Windows.Visibility.Visible;
            Canvas_Connected.Visibility = System.Windows.Visibility.Hidden;
            Canvas_Login.Visibility = System.Windows.Visibility.Hidden; ;

            LoginDirect = false;
            //开启新一轮的通信链接
            if (App.XPhoneComLib != null)
            {
                // The old link and its top bar go first; then a new link is opened with the uuid
                // of the new QR code.
                App.XPhoneComLib.Disconnect();
                if (App.twb != null)
                    App.twb.DestoryTopbar();
                App.XPhoneComLib.Connect(uuidStr);          
            }         


            //关闭ShareIt进程
            Process[] processes = Process.GetProcessesByName("shareitsdeamon");
            // The daemon is only asked to quit (/q) when a process with that name is running.
            if (processes.Length > 0)
            {
                string strPath = AppDomain.CurrentDomain.BaseDirectory;
                string path = strPath + "shareitsdeamon.exe";
                App.WriteLog("launch shareitsdeamon.exe ----" + path + " args:  /q", Log.MsgType.Information);
                LoginWindow.ProcessStart(path, "/q");
            }            
        }

        /// <summary>
        /// Sequential Unicode layout with fixed inline buffers of 260 and 64 chars. That gives 4 +
        /// 520 + 128 + 4 + 4 = 660 bytes, all sent as one message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DokanControl
        {
            public uint type;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string mountPoint;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
            public string deviceName;
            public uint option;
            public uint status;
        }

        void LaunchAppByService(string execPath, string args)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "DokanMounter", PipeDirection.Out))
                {
                    //等待1秒链接不上则
                    pipe.Connect(1000);
                    //发送控制命令(第一个桢)
                    DokanControl ctrl;
                    ctrl.type = 6;
                    ctrl.mountPoint = execPath;
                    ctrl.deviceName = args;
                    ctrl.option = 0;
                    ctrl.status = 0;

                    int size = Marshal.SizeOf(ctrl);
                    byte[] bf = new byte[size];
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(ctrl, ptr, true);
                    Marshal.Copy(ptr, bf, 0, size);
                    Marshal.FreeHGlobal(ptr);
                    pipe.Write(bf, 0, bf.Length);

                    pipe.Flush();
                    pipe.Close();
                }
            }
            catch (TimeoutException)
            {
                return;
            }
        }        

        private void onTrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
        }

        private void Download_Btn_Move(object sender, EventArgs e)
        {
            Download_Full_Btn.Opacity = 0.8;
        }

        private void Download_Btn_Leave(object sender, EventArgs e)
        {
            Download_Full_Btn.Opacity = 0.6;
        }

        private void Download_Btn_Click(object sender, EventArgs e)
        {
            Download_Full_Btn.Opacity = 1;
            // One handler serves several buttons; only Download_Full_Btn opens the download page.
            if (sender.Equals(Download_Full_Btn))
            {
                Process.Start(App.prefixOfServer + "/download.html");
            }
        }

        private void SignUp_Btn_Move(object sender, EventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            btn.Opacity = 0.8;
        }

        private void SignUp_Btn_Leave(object sender, EventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            btn.Opacity = 0.6;
        }

        /// <summary>
        /// Shared by the sign-up, About and disconnect buttons; the sender decides what runs.
        /// </summary>
        private void SignUp_Btn_Click(object sender, EventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            btn.Opacity = 1;
            if (sender.Equals(SignUp_Btn))
            {
                Process.Start("https://account.example/wauthen/register.jsp");
            }
            if(sender.Equals(About_Btn))
            {
                App.ShowAboutWindow();
            }
            if (sender.Equals(Disconn_Btn))
            {
                // Stops the pending auto-hide from pairing, so the window stays up with the new QR
                // code.
                if (tm.IsEnabled)
                {
                    tm.Stop();
                }
                ClearAndShowNewQr();
            }
        }

        #endregion

        #region Xphone通信库回调

        private void QrCodePairedAction()
        {
            // The top bar is shown only for the first Paired status, until ClearAndShowNewQr
            // resets the flag.
            if (App.twb != null && !App.bSurpressFlashConnection)
            {
                App.twb.ShowTopbar();
                App.bSurpressFlashConnection = true;
            }

            Canvas_Try.Visibility = System.Windows.Visibility.Hidden;
            Canvas_Login.Visibility = System.Windows.Visibility.Hidden;
            Canvas_Connected.Visibility = System.Windows.Visibility.Visible;
            tm.Tick += new EventHandler(tm_Tick);
            // One second after pairing, the scan tip closes and the window hides to the tray.
            tm.Interval = TimeSpan.FromSeconds(1);
            tm.Start();
        }

        void tm_Tick(object sender, EventArgs e)
        {
            tm.Stop();
            HidQRScanTipWindow();
            Hide();
        }

        private void HidQRScanTipWindow()
        {
            showingScanTip = false;
            if(qrst != null)
            {
                qrst.Close();
                // A closed Window cannot be shown again, so the reference is dropped and
                // QrScanTip_MouseEnter builds a new one.
                qrst = null; 
            }
        }

        public void ChangeStatus(XPhone_Status s)
        {
            // Statuses not listed here leave the text unchanged; only Paired triggers further
            // action.
            switch (s)
            {
                case XPhone_Status.Offline:
                    {
                        Status_Text.Text = Properties.Resources.XPHONE_STATUS_OFFLINE;
                        break;
                    }
                case XPhone_Status.Connecting:
                    {
                        Status_Text.Text = Properties.Resources.XPHONE_STATUS_CONNECTING;
                        break;
                    }
                case XPhone_Status.Pairing:
                    {
                        Status_Text.Text = Properties.Resources.XPHONE_STATUS_PAIRING;
                        break;
                    }
                case XPhone_Status.Paired:
                    {
                        Status_Text.Text = Properties.Resources.XPHONE_STATUS_PAIRED;
                        QrCodePairedAction();
                        break;
                    }
            }
        }
        #endregion

        private void ForgetPwd_Btn_Move(object sender, EventArgs e)
        {
            Btn_Forget_Password.Opacity = 0.8;
        }

        private void ForgetPwdBtn_Leave(object sender, EventArgs e)
        {
            Btn_Forget_Password.Opacity = 0.6;
        }

        private void ForgetPwd_Btn_Click(object sender, EventArgs e)
        {
            Btn_Forget_Password.Opacity = 1;
            Process.Start("https://account.example/wauthen/resetpassword.jsp");
        }

        private void LoginWin_KeyUp_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter acts only where the login button itself could be clicked.
            if (e.Key == Key.Enter && Login_Btn.IsEnabled && Login_Btn.IsVisible)
            {
                Login_Btn_Click(Login_Btn, e);
            }
        }

        private void UserNameChanged(object sender, TextChangedEventArgs e)
        {
            TextBox inputTxt = sender as TextBox;

            if (inputTxt.Text != null && inputTxt.Text != "")
            {
                inputTxt.Background = new VisualBrush();
            }
            else
            {
                // An empty box shows the HelpBrush hint as its background.
                inputTxt.Background = inputTxt.Resources.FindName("HelpBrush") as VisualBrush;
            }

        }

        private static Boolean alowAutoLogin = true;

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (sender.Equals(UseEvritraAccount) || sender.Equals(DownMobileClient) || sender.Equals(UseQRCode))
            {
                TextBlock tb = sender as TextBlock;
                tb.Opacity = 0.9;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender.Equals(UseEvritraAccount) || sender.Equals(DownMobileClient) || sender.Equals(UseQRCode))
            {
                TextBlock tb = sender as TextBlock;
                tb.Opacity = 0.8;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Switching to account login drops the QR link and remembers the account page as the
            // start page (1).
            if (sender.Equals(UseEvritraAccount))
                {
                Canvas_Login.Visibility = System.Windows.Visibility.Visible;
                Canvas_Try.Visibility = System.Windows.Visibility.Hidden;

                if (App.XPhoneComLib != null)
                    App.XPhoneComLib.Disconnect();

                RegistryKey hkcu = App.OpenXPhoneRegKey();
                if (hkcu != null)
                {
                    hkcu.SetValue("startpage", 1);
                }
            }

            if (sender.Equals(UseQRCode))
                {
                Canvas_Login.Visibility = System.Windows.Visibility.Hidden;
                Canvas_Try.Visibility = System.Windows.Visibility.Visible;
                // Reconnects only when a uuid exists; the QR page is remembered as the start page
                // (0).
                if (uuidStr != "")
                {
                    App.WriteLog("LoginWindow::SignUp_Btn_Click (Try btn clicked, present XPhoneComLib conncet)", Log.MsgType.Information);

                    App.XPhoneComLib.Connect(uuidStr);
                }
              
                RegistryKey hkcu = App.OpenXPhoneRegKey();
                if (hkcu != null)
                {
                    hkcu.SetValue("startpage", 0);
                }
            }

            if (sender.Equals(DownMobileClient))
            {
                Process.Start(App.prefixOfServer + "/download.html");
            }
        }

        private void ChkBox_AutoLogin_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox chkbox = sender as System.Windows.Controls.CheckBox;
            bool? ischecked = chkbox.IsChecked;
            RegistryKey hkcu = App.OpenXPhoneRegKey();
            if (hkcu == null)
                return;
            // Stored as 1 or 0; ReadAccountLoginUIConfig reads it back on the next start.
            if (ischecked.Value == true)
            {
                hkcu.SetValue("autologin", 1);
            }
            else
            {
                hkcu.SetValue("autologin", 0);
            }

            //关闭注册表键
            hkcu.Close();
        }

        //显示二维码帮助信息
        bool showingScanTip = false;
        private void QrScanTip_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!showingScanTip)
            {
                showingScanTip = true;

                if(qrst == null)
                    qrst = new QrScanTipWindow();                

                // The tip starts on the right of the QR image's centre.
                qrst.Left = Left + this.Width / 2 + QrCode_Img.Width / 2;
                qrst.Top = Top + 35;
                qrst.Visibility = System.Windows.Visibility.Visible;

                //dummy动画
                DoubleAnimation dummyant = new DoubleAnimation();
                // Fades the tip in over 700 ms, while the slide moves it.
                dummyant.From = 0;
                dummyant.To = 1;
                dummyant.Duration = TimeSpan.FromMilliseconds(700);

                DoubleAnimation animation = new DoubleAnimation();
                animation.From = qrst.Left;
                // Accelerates out to Left + 360 in 600 ms. At 700 ms it then eases back 15 px to
                // Left + 345 over 200 ms, which gives a small bounce.
                animation.To = Left + 360;
                animation.Duration = TimeSpan.FromMilliseconds(600);
                animation.AccelerationRatio = 1;

                DoubleAnimation backant = new DoubleAnimation();
                backant.From = Left + 360;
                backant.To = Left + 345;
                backant.BeginTime = TimeSpan.FromMilliseconds(700);
                backant.Duration = TimeSpan.FromMilliseconds(200);

                Storyboard.SetTarget(dummyant, qrst);
                Storyboard.SetTargetProperty(dummyant, new PropertyPath(Window.OpacityProperty));

                Storyboard.SetTarget(animation, qrst);
                Storyboard.SetTargetProperty(animation, new PropertyPath(Window.LeftProperty));

                Storyboard.SetTarget(backant, qrst);
                Storyboard.SetTargetProperty(backant, new PropertyPath(Window.LeftProperty));

                
                // The storyboard is a shared field; its children are cleared on mouse leave, so
                // entering again does not stack animations.
                storyboard.Children.Add(dummyant);
                storyboard.Children.Add(animation);
                storyboard.Children.Add(backant);
                
                //播放完动画设置标记
                storyboard.Completed += new EventHandler((o, ev) =>
                    {
                        // Until the first run finishes, mouse leave is ignored, so the tip shown
                        // on load plays out in full.
                        if (FirstShowFloatTip)
                        {
                            FirstShowFloatTip = false;
                        }
                    });
                
                //动画启动
                storyboard.Begin();
            }
        }

        private void QrScanTip_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!FirstShowFloatTip)
            {
                storyboard.Stop();
                storyboard.Children.Clear();
                HidQRScanTipWindow();
            }
        }

        private void LoginWin_Closed_1(object sender, EventArgs e)
        {
            // Detaches from the DataManager event so it no longer calls into this closed window.
            if(_dm != null)
                _dm.UpdateVersionHandler -= ShowRedNewVersionDot;
        }

        private void LoginWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window never closes on its own; the close-button logic decides whether to exit
            // or hide.
            e.Cancel = true;
            Close_Btn_Click(sender, e);
        }
    }

}
