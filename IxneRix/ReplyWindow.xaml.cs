/*
 * Shows one incoming SMS in a small popup and lets the user answer it. The constructor fills in
 * the sender, time, text and icon from the message, typing reveals the reply button, and sending
 * builds a transport Message that goes out through the application's COM library. Sending and
 * clearing both drop the message from App.twb before the window closes, while the close button
 * leaves it in place. Dragging the top strip moves the window through a Win32 system command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Interop;


namespace IxneRix
{
    /// <summary>
    /// Interaction logic for ReplyWindow.xaml
    /// </summary>
    public partial class ReplyWindow : Window
    {
        /// <summary>
        /// Win32 message and command values; WM_SYSCOMMAND with SC_MOVE plus HTCAPTION is sent to
        /// start a system move of the window.
        /// </summary>
        public const int WM_SYSCOMMAND = 274;
        public const int HTCAPTION = 2;
        public const int SC_MOVE = 61456;
        public const int SC_SIZE = 61440;
        public const int WMSZ_LEFT = 1;
        public const int WMSZ_RIGHT = 2;
        public const int WMSZ_TOP = 3;
        public const int WMSZ_TOPLEFT = 4;
        public const int WMSZ_TOPRIGHT = 5;
        public const int WMSZ_BOTTOM = 6;
        public const int WMSZ_BOTTOMLEFT = 7;
        public const int WMSZ_BOTTOMRIGHT = 8;

        private tagMessageData _msgData;
        public double LEFT { get; set; }

        public ReplyWindow()
        {
            InitializeComponent();
            double screenWidth = SystemParameters.FullPrimaryScreenWidth;
            double screenHeight = SystemParameters.FullPrimaryScreenHeight;
            // Centers a window 550 units wide horizontally on the primary screen.
            this.Left = (screenWidth - 550) / 2;
        }

        public ReplyWindow(tagMessageData msgData)
        {
            InitializeComponent();
            // Only this constructor hooks TextChanged, so the reply button follows the input only
            // in windows built with a message.
            this.Messaeg_Input.TextChanged += new TextChangedEventHandler(this.OnMessageInputChanged);
            _msgData = msgData;

            // Shows the contact name when there is one, otherwise the raw number.
            if (_msgData.phonename != null && _msgData.phonename != "")
            {
                Mobile_Number.Text = _msgData.phonename;
            }
            else
            {
                Mobile_Number.Text = _msgData.phonenumber;
            }

            Message_Time.Text = _msgData.messageTime;
            Message_Block.Text = _msgData.messageContent;

            double screenWidth = SystemParameters.FullPrimaryScreenWidth;
            double screenHeight = SystemParameters.FullPrimaryScreenHeight;
            this.Left = (screenWidth - 550) / 2;

            // CacheImage can return null, which leaves the icon empty.
            if (App.smsIconUrl != null && App.smsIconUrl != "")
            {
                Head_Icon.Source = TopBarFunctions.CacheImage(App.smsIconUrl);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, EventArgs e)
        {
            this.DragMove();
        }

        private void OnWindowMouseMove(object sender, MouseEventArgs e)
        {
            Point relativePoint = e.GetPosition(this);
            IntPtr mWindowHandle = new WindowInteropHelper(this).Handle;
            // When the left button is held within the top 36 units, SC_MOVE + HTCAPTION asks
            // Windows to move the window as if its title bar were being dragged.
            if (relativePoint.Y <= 36 && e.LeftButton == MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                NativeMethodsCall.SendMessage(mWindowHandle, ReplyWindow.WM_SYSCOMMAND, ReplyWindow.SC_MOVE + ReplyWindow.HTCAPTION, 0);
            }
        }

        private void OnReplyBtnClick(object sender, EventArgs e)
        {
            XPhoneTransportComLib.Message msg = new XPhoneTransportComLib.Message();
            msg.id = _msgData.messageID;
            msg.number = _msgData.phonenumber;
            msg.bs = Messaeg_Input.Text;
            msg.time = _msgData.messageTime;
            msg.status = "1";
            msg.token = _msgData.token;

            // The message is removed from App.twb only after SendMessage returns; if that call
            // throws, the window stays open and the message is kept.
            App.XPhoneComLib.SendMessage(null, ref msg);
            App.twb.DeleteMessageData(_msgData);
            Close();
        }

        private void OnCloseBtnClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnClearBtnClick(object sender, EventArgs e)
        {
            if (App.twb != null)
            {
                App.twb.DeleteMessageData(_msgData);
            }
            Close();
        }

        private void OnMessageInputChanged(object sender, EventArgs e)
        {
            // The button is Hidden rather than Collapsed, so it keeps its layout space while the
            // input is empty.
            if (((TextBox)sender).Text != "")
            {
                Reply_Btn.Visibility = Visibility.Visible;
            }
            else
            {
                Reply_Btn.Visibility = Visibility.Hidden;
            }
        }
    }
}
