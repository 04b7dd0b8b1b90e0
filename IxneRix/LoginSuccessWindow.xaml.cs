/*
 * Drives the window shown after login, which displays the user name, the connection status and the
 * version, and dispatches button actions. The constructor makes it the application's main window,
 * attaches a handler to the shared tray icon and subscribes to the data manager's version-update
 * event so a red dot tracks whether a newer version exists; the Closed handler detaches both.
 * ChangeStatus switches the spin storyboard, icon and status text. For Paired it starts a
 * two-second timer that plays the Hide storyboard only the first time, then shows the top bar. The
 * close button reads two per-user registry values to choose between shutting down and hiding, and
 * otherwise asks through a dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using IxneRix.Log;
using H.NotifyIcon;
using Microsoft.Win32;
using WMControl;
using System.Windows.Threading;

namespace IxneRix
{
    /// <summary>
    /// LoginSuccessWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginSuccessWindow:Window
    {
        /// <summary>
        /// Shared with App rather than created here, so this window only adds a handler in the
        /// constructor and removes it in the Closed handler.
        /// </summary>
        TaskbarIcon notifyIcon;
        /// <summary>
        /// DataContext is set to the window itself, so TOP, LEFT and AnimationLeft are available to
        /// bindings.
        /// </summary>
        public double TOP { get; set; }
        public double LEFT { get; set; }
        public double AnimationLeft { get; set; }
        /// <summary>
        /// Used by tm_Tick, which stops it and replaces it with a fresh timer; ChangeStatus uses
        /// its own local timer of the same name.
        /// </summary>
        DispatcherTimer tm = new DispatcherTimer();
        DataManager _dm;
        /// <summary>
        /// Stays true until the first Paired timer tick, so the Hide storyboard and top-bar display
        /// happen only once per window.
        /// </summary>
        bool IsFirstRun = true;
        public LoginSuccessWindow()
        {
            this.InitializeComponent();

            //将此界面设置为主窗口
            Application.Current.MainWindow = this;
            //通知区域化
            notifyIcon = App.notifyIcon;
            notifyIcon.TrayBalloonTipClicked += new System.Windows.RoutedEventHandler(this.onTrayBalloonTipClicked);                    

            TOP = 0;
            newVersion.Visibility = System.Windows.Visibility.Hidden;
            double screenWidth = SystemParameters.FullPrimaryScreenWidth;
            // Centres a 540-wide area on the primary screen, for example (1920 - 540) / 2 = 690,
            // giving AnimationLeft 670.
            LEFT = (screenWidth - 540) / 2;
            AnimationLeft = LEFT - 20;
            this.DataContext = this;

            About_Btn.Content ="v" + UpdateManager.GetCurrentVersion();

            // When no data manager is returned, nothing is subscribed and the new-version dot
            // stays hidden.
            _dm = App.twb.GetDataManager();
            if (_dm != null)
            {
                _dm.UpdateVersionHandler += this.ShowRedNewVersionDot;
            }
            // Called once directly so the dot reflects the current state without waiting for the
            // first update event.
            ShowRedNewVersionDot();
        }
        /// <summary>
        /// Shows the dot when hasNewVer is set and hides it otherwise; with no data manager it
        /// leaves the dot unchanged.
        /// </summary>
        public void ShowRedNewVersionDot()
        {
            if (_dm != null)
            {
                if (_dm.VersionUpdateInfo.hasNewVer)
                {
                    newVersion.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    newVersion.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        void onTrayBalloonTipClicked(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Restoring to Normal before hiding means that when the window is later shown it is not
        /// still minimized.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
                Hide();
            }
        }
        private void Win_MouseLeftButtonDown(object sender, EventArgs e)
        {
            DragMove();
        }
        private void Skin_Btn_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            // A new menu is built on each click, carrying the current version info when a data
            // manager exists.
            MainMenu mainmenu = new MainMenu();
            if (_dm != null)
            {
                mainmenu.NewVersion = _dm.VersionUpdateInfo;
            }
            b.ContextMenu = mainmenu;
            b.ContextMenu.IsOpen = true;

        }
        private void Min_Btn_Click(object sender, EventArgs e)
        {
            Hide();
        }
        
        /// <summary>
        /// CreateSubKey guarantees the key exists, so the writable OpenSubKey that follows finds
        /// it; closesupressed is stored as 1 or 0.
        /// </summary>
        void RecordSupressPrompt(bool b)
        {
            Microsoft.Win32.RegistryKey cu = Microsoft.Win32.Registry.CurrentUser;
            cu.CreateSubKey("software\\Evritra\\XPhone").Close();
            Microsoft.Win32.RegistryKey software = cu.OpenSubKey("software\\Evritra\\XPhone", true);
            software.SetValue("closesupressed", b ? 1 : 0);
            software.Close();
            return;
        }
        /// <summary>
        /// With closesupressed at 1 or more, a CloseBehavior of 0 or a missing one shuts down, 1
        /// hides, and any other value falls through to the dialog; with suppression off the dialog
        /// is always shown.
        /// </summary>
        private void Close_Btn_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.RegistryKey cu = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey software = cu.CreateSubKey("software\\Evritra\\XPhone");
            int befvalue = 0;
            // Reopened with write access because CloseBehavior is written after the dialog.
            software = cu.OpenSubKey("software\\Evritra\\XPhone", true);
            if (App.IsRegeditKeyExit(cu, @"software\Evritra\XPhone", "closesupressed"))
            {
                         // The stored value is parsed from its string form, so a non-numeric value
                         // throws here.
                         befvalue = int.Parse(software.GetValue("closesupressed").ToString());
            }
            if (befvalue >= 1)
            {
                int v = 0;
                if (App.IsRegeditKeyExit(cu, @"software\Evritra\XPhone", "CloseBehavior"))
                {
                     v = int.Parse(software.GetValue("CloseBehavior").ToString());
                }
                if (v == 0)
                {
                    Application.Current.Shutdown();
                    return;
                }
                else if (v == 1)
                {
                    Hide();
                    return;
                }
            } 
            // The dialog's callback boolean is passed to RecordSupressPrompt, which turns prompt
            // suppression on or off for later closes.
            SimpleMessageBox mb = new SimpleMessageBox(this, Properties.Resources.XPHONE_TITLE, Properties.Resources.XPHONE_TIP_ON_CLOSEDIALOG, new Action<bool>((a) =>
            {
                this.RecordSupressPrompt(a);
                return;

            }));
            mb.SetButton(1, Properties.Resources.XPHONE_SETTING_CLOSETOCLOSE);
            mb.SetButton(2, Properties.Resources.XPHONE_MINIMIZE_TXT);
            // A true result is taken as close and stored as CloseBehavior 0; anything else hides
            // and stores 1, which later closes reuse when suppressed.
            bool b = (bool)mb.ShowDialog();
            if (b) //关闭
            {
                Application.Current.Shutdown();
                software.SetValue("CloseBehavior", 0);
            }
            else
            {
                Hide();
                software.SetValue("CloseBehavior", 1);
            }
        }
        private void Login_Btn_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Hover sets opacity 0.8, leaving restores 0.6 and a click sets 1.
        /// </summary>
        private void Download_Btn_Move(object sender, EventArgs e)
        {
            ((WMButton)sender).Opacity = 0.8;
        }
        private void Download_Btn_Leave(object sender, EventArgs e)
        {
            ((WMButton)sender).Opacity = 0.6;
        }

        private void Download_Btn_Click(object sender, EventArgs e)
        {
            ((WMButton)sender).Opacity = 1;
            // Both download buttons open the download page on the server prefix held by App; the
            // About button shows the about window.
            if (sender.Equals(Download_Full_Btn) || sender.Equals(Download_Client_Btn))
            {
                Process.Start(App.prefixOfServer + "/download.html");
            }
            if (sender.Equals(About_Btn))
            {
                App.ShowAboutWindow();
            }
            
        }

        private void Signout_Btn_Click(object sender, EventArgs e)
        {
            // The top bar is destroyed and App's reference to this window cleared before
            // disconnecting and returning to the login window.
            App.twb.DestoryTopbar();
            App.LoginSuccessfullWin = null;
            LoginWindow login = new LoginWindow();
            App.XPhoneComLib.Disconnect();
            login.Show();
            Close();

        }
        //按钮时间
        private void tm_Tick(object sender, EventArgs e)
        {
            // Re-enables the button and swaps its label between the connect and disconnect texts;
            // other content is left unchanged before the timer is stopped and replaced.
            SignOut_Btn.IsEnabled = true;

            if (SignOut_Btn.Content.Equals(Properties.Resources.XPHONE_DISCONN_BTN_TEXT))
            {

                SignOut_Btn.Content = Properties.Resources.XPHONE_CONN_BTN_TEXT;
            }
            else if (SignOut_Btn.Content.Equals(Properties.Resources.XPHONE_CONN_BTN_TEXT))
            {

                SignOut_Btn.Content = Properties.Resources.XPHONE_DISCONN_BTN_TEXT;
            }
            tm.Stop();
            tm = new DispatcherTimer();
        }

        /// <summary>
        /// 调用状态改变
        /// </summary>
        public void ChangeStatus(XPhone_Status status)
        {
            // Statuses without a case are ignored.
            switch (status)
            {
                case XPhone_Status.Offline:
                    App.WriteLog("LoginSuccessWindow::ChangeStatus : evritra id offline", MsgType.Information);
                    // The same Spin storyboard resource is paused for Offline and Paired and begun
                    // for Connecting.
                    Storyboard _UnSpin = (Storyboard)this.FindResource("Spin");
                    _UnSpin.Pause();
                    Status_Icon.Source = new BitmapImage(new Uri("../images/logo_connect_1.png", UriKind.Relative));
                    Conn_Status.Text = Properties.Resources.XPHONE_STATUS_OFFLINE;
                    break;
                case XPhone_Status.Connecting:
                    App.WriteLog(" LoginSuccessWindow::ChangeStatus evritra id connecting", MsgType.Information);
                    Storyboard _Spin = (Storyboard)this.FindResource("Spin");
                    _Spin.Begin();
                    Conn_Status.Text = Properties.Resources.XPHONE_STATUS_CONNECTING;
                    break;
                case XPhone_Status.Pairing:
                    App.WriteLog(" LoginSuccessWindow::ChangeStatus evritra id pairing", MsgType.Information);
                    // A failure to load the pairing image is only written to the console; the
                    // status text is still updated.
                    try
                    {
                        Status_Icon.Source = new BitmapImage(new Uri("../images/logo_connect_2.png", UriKind.Relative));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                    Conn_Status.Text = Properties.Resources.XPHONE_STATUS_PAIRING;
                    break;
                case XPhone_Status.Paired:
                    App.WriteLog("LoginSuccessWindow::ChangeStatus evritra id paired", MsgType.Information);
                    Storyboard _UnSpin2 = (Storyboard)this.FindResource("Spin");
                    _UnSpin2.Pause();

                    Conn_Status.Text = Properties.Resources.XPHONE_STATUS_PAIRED;
                    // Each Paired status creates its own timer, which stops itself after its first
                    // tick.
                    DispatcherTimer tm = new DispatcherTimer();
                    tm.Tick += (s, e) =>
                        {
                            // The first tick plays the Hide storyboard, whose completion shows the
                            // top bar and hides the window; later ticks just hide.
                            if (IsFirstRun)
                            {
                                IsFirstRun = false;
                                Storyboard hideAnimation = (Storyboard)this.FindResource("Hide");
                                hideAnimation.Completed += new EventHandler(OnHideAnimationComplete);                            
                                hideAnimation.Begin();
                            }
                            else
                            {
                                Hide();
                            }
                            tm.Stop();
                        };
                    tm.Interval = TimeSpan.FromSeconds(2);
                    tm.Start();
                    break;
            }
        }
        public void ShowCentered()
        {
            if (WindowState == System.Windows.WindowState.Minimized)
                WindowState = System.Windows.WindowState.Normal;
            Activate();
            //获取主屏分辨率宽
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            //获取主屏分辨率高
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            //loginWin的宽
            double width = 360;
            //设置窗口出现的位置
            Left = screenWidth / 2 - width / 2;
            // Places the window 270 above the vertical centre; on a 1080-high screen top is 270
            // and, on 1920 width, Left is 960 - 180 = 780.
            double top = screenHeight / 2 - 270;
            Show();
            Topmost = true;
            Storyboard showAnimation = (Storyboard)this.FindResource("Show");
            // A zero-duration animation from 0 to the computed top is added to the Show storyboard
            // so Top is set as part of that storyboard.
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = top;
            animation.Duration = TimeSpan.FromMilliseconds(0);

            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Window.TopProperty));
            showAnimation.Children.Add(animation);
            showAnimation.Begin();
            
        }
        /// <summary>
        /// Creates the top bar manager if App does not have one yet, shows the top bar, then hides
        /// this window.
        /// </summary>
        private void OnHideAnimationComplete(object sender, EventArgs e)
        {
            if (App.twb != null)
            {
                App.twb.ShowTopbar();
            }
            else
            {
                App.twb = TopBarManagerInstance.CreateInstance();
                App.twb.ShowTopbar();                
            }
            Hide(); 
        }
        public void SetUserName(string username)
        {
            this.Text_UserName.Text = username;
        }

        private void LoginSuccessWin_Closed_1(object sender, EventArgs e)
        {
            if (_dm != null)
            {
                _dm.UpdateVersionHandler -= this.ShowRedNewVersionDot;
            }
            // Removing a new delegate for the same method and target detaches the handler added in
            // the constructor, since delegates compare by method and target.
            notifyIcon.TrayBalloonTipClicked -= new System.Windows.RoutedEventHandler(this.onTrayBalloonTipClicked);
        }
    }
}
