/*
 * Context menu for a status button, offering a do-not-disturb toggle and a disconnect action. The
 * constructor reads the current NoDisturb flag from the app's DataManager to choose the toggle's
 * icon and text. The toggle handler flips that flag and shows or hides the source button's
 * NoDisturbIcon. The disconnect handler returns to the login window with a new QR code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxneRix;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for StatusMenu.xaml
    /// </summary>
    public partial class StatusMenu : System.Windows.Controls.ContextMenu
    {
        #region InitAndClear

        /// <summary>
        /// The button this menu belongs to. The toggle handler looks up its NoDisturbIcon, and a
        /// null button just skips that step.
        /// </summary>
        private System.Windows.Controls.Button Source;
        public StatusMenu(System.Windows.Controls.Button s)
        {
            InitializeComponent();
            Source = s;

            DataManager dataManager = null;
            if (App.twb != null)
            {
                dataManager = App.twb.GetDataManager();
            }
            if (dataManager != null)
            {
                Image img = new Image();
                // The item shows what a click would do: while notifications are blocked it offers
                // to allow them with the connect icon, and otherwise it offers to block them.
                img.Source = dataManager.NoDisturb ? new System.Windows.Media.Imaging.BitmapImage(new Uri("../images/icon_logo_connect.png", UriKind.Relative)) :
                                                       new System.Windows.Media.Imaging.BitmapImage(new Uri("../images/icon_logo_no_notice.png", UriKind.Relative));
                NoDisturb.Header = (dataManager.NoDisturb ? IxneRix.Properties.Resources.XPHONE_ALLOW_NOTIFICATION : IxneRix.Properties.Resources.XPHONE_BLOCK_NOTIFICATION);
                NoDisturb.Icon = img;
            }
        }

        private void MenuItem_Click_Block(object sender, RoutedEventArgs e)
        {
            DataManager dataManager = null;
            MenuItem o = sender as MenuItem;
            if (App.twb != null)
            {
                dataManager = App.twb.GetDataManager();
            }
            if (dataManager != null && o != null)
            {
                // Only the flag and the button icon change here, and this menu's header and icon
                // keep the values set in the constructor.
                dataManager.NoDisturb = !dataManager.NoDisturb;
                if (Source != null)
                {
                    Image noDisturbIcon = Source.FindName("NoDisturbIcon") as Image;
                    if (noDisturbIcon != null)
                    {
                        noDisturbIcon.Visibility =  dataManager.NoDisturb ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }
        }

        private void MenuItem_Click_Disonn(object sender, RoutedEventArgs e)
        {
            // If the main window is not a LoginWindow, the click does nothing.
            LoginWindow loginWindow = Application.Current.MainWindow as LoginWindow;
            if (loginWindow != null)
            {
                loginWindow.ClearAndShowNewQr();
                loginWindow.Show();
            }
        }

        #endregion

    }
}
