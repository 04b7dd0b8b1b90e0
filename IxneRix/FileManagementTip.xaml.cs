/*
 * Small draggable dialog that shows the phone's SSID next to the PC's network. The constructor
 * stores both strings and OnLoad copies them into the two text blocks. Both the close button and
 * the acknowledge button just close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxneRix;
using System.Windows.Forms;
using System.Security.Principal;
using H.NotifyIcon;
using WMControl;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using System.Windows.Interop;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for FileManagementTip.xaml
    /// </summary>
    public partial class FileManagementTip : Window
    {
        private String mLocalnetwork = String.Empty;
        private String mPhoneSsid    = String.Empty;

        public FileManagementTip(String localnetwork, String phoneSsid)
        {
            mLocalnetwork = localnetwork;
            mPhoneSsid = phoneSsid;
            InitializeComponent();
            
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Gotit_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            //set text from parameters
            TextPhoneSSID.Text = mPhoneSsid;
            TextPCNetwork.Text = mLocalnetwork;   
        }

        /// <summary>
        /// DragMove works only while the left mouse button is held down, so this handler has to
        /// stay bound to a left-button press.
        /// </summary>
        private void OnLBtnDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
