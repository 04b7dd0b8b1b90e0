/*
 * Shows one message record in detail: the constructor fills the sender, time, body and icon from a
 * tagMessageData, and the clear button removes that record through TopBarFunctions and App.twb
 * before closing. ChangeSMSTitle can be called afterward to retitle the window and replace the
 * icon with the app-wide SMS icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WMControl;
using IxneRix.Properties;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for NotificationDetailWindow.xaml
    /// </summary>
    public partial class NotificationDetailWindow : Window
    {
        /// <summary>
        /// Set only by the message constructor; the parameterless constructor leaves it unset, and
        /// OnClearBtnClick passes it on regardless.
        /// </summary>
        tagMessageData _msgData;
        public NotificationDetailWindow()
        {
            InitializeComponent();
        }

        public NotificationDetailWindow(tagMessageData msgData)
        {
            InitializeComponent();
            _msgData = msgData;

            // The contact name wins when present; a null or empty phonename falls back to the raw
            // phonenumber.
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
            Head_Icon.Source = TopBarFunctions.CacheImage(_msgData.iconUrl);
        }

        public void ChangeSMSTitle()
        {
            Title_Text.Text = IxneRix.Properties.Resources.GARVENIX_MSG_TITLE;

            // When App.smsIconUrl is null or empty, the icon taken from the message stays.
            if (App.smsIconUrl != null && App.smsIconUrl != "")
            {
                Head_Icon.Source = TopBarFunctions.CacheImage(App.smsIconUrl);
            }
        }

        private void OnCloseBtnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnClearBtnClick(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.DeleteNotification(_msgData);
            // With App.twb null, only the TopBarFunctions deletion runs before the window closes.
            if (App.twb != null)
            {
                App.twb.DeleteMessageData(_msgData);
            }
            this.Close();
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
