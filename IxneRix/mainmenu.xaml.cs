/*
 * Context menu whose items open the settings, favourites and app filter windows, the about box, a
 * modal feedback dialog and the account window, check for updates, or shut the application down.
 * Each of the three tool windows is kept in a static field shared by all menus, so a second
 * request activates the loaded window instead of opening another. NewVersion stores the update
 * result and switches the update item's label and icon to match, and the check-version item uses
 * it to choose between showing the update and running a new check.
 */
using System.Windows;
using System.Windows.Controls;
namespace IxneRix
{
    /// <summary>
    /// Interaction logic for mainmenu.xaml
    /// </summary>
    public partial class MainMenu : ContextMenu
    {
        public static SettingWindow SingleSetting;
        public static FavouriteWindow favouriteWindow;
        public static AppFilterWindow appFilterWindow;
        private tagUpdateInfo newVersion = new tagUpdateInfo();

        public tagUpdateInfo NewVersion
        {
            set
            {
                newVersion = value;
                if (newVersion.hasNewVer == true)
                {
                    this.newVersionLabel.Content = IxneRix.Properties.Resources.XPHONE_NEWVER_AVAILABLE_TIP;
                }
                else
                {
                    this.newVersionLabel.Content = IxneRix.Properties.Resources.XPHONE_CHK_UPDATE;
                }
                // The icon is hidden, not collapsed, so the label keeps its position whether or
                // not an update is waiting.
                this.newVersionIcon.Visibility = newVersion.hasNewVer ? Visibility.Visible : Visibility.Hidden;
                
            }

            get
            {
                return newVersion;
            }
        }

        public MainMenu()
        {
            InitializeComponent();
            DataAnalysis.AllBtnClickHook(this);
        }

        private void MenuItem_Click_Setting(object sender, RoutedEventArgs e)
        {
            // A new window is made when the stored one is null or not loaded.
            if ((SingleSetting != null) && SingleSetting.IsLoaded)
            {
                SingleSetting.Activate();
            }
            else
            {
                SingleSetting = new SettingWindow();
                SingleSetting.Show();
            }
        }

        private void MenuItem_Click_About(object sender, RoutedEventArgs e)
        {
            App.ShowAboutWindow();
        }

        private void MenuItem_Click_Favorite(object sender, RoutedEventArgs e)
        {
            if ((favouriteWindow != null) && favouriteWindow.IsLoaded)
            {
                favouriteWindow.Activate();
            }
            else
            {
                favouriteWindow = new FavouriteWindow();
                favouriteWindow.Show();
            }
        }

        private void MenuItem_Click_NoNotice(object sender, RoutedEventArgs e)
        {

            if ((appFilterWindow != null) && appFilterWindow.IsLoaded)
            {
                appFilterWindow.Activate();
            }
            else
            {
                appFilterWindow = new AppFilterWindow();
                appFilterWindow.Show();
            }
        }

        private void MenuItem_Click_CheckVersion(object sender, RoutedEventArgs e)
        {

            // With an update already known the dialog is shown for it directly; otherwise a fresh
            // check is started through the App.
            if (newVersion.hasNewVer)
            {
                UpdateManager.ShowUpdateDialog(this.newVersion);
            }
            else
            {
                ((App)App.Current).CheckVersionUpdate(true, true);
            }
        }

        private void MenuItem_Click_Exit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MenuItem_Click_Account(object sender, RoutedEventArgs e)
        {
            // The list view on App.twb is hidden first, when that object exists, before the main
            // window is shown.
            if (App.twb != null)
            {
                App.twb.HideListView();
            }
            Application.Current.MainWindow.Show();
        }

        private void MenuItem_Click_Feedback(object sender, RoutedEventArgs e)
        {
            FeedbackWindow dialog = new FeedbackWindow();
            // ShowDialog blocks this handler until the feedback window closes.
            dialog.ShowDialog();
        }
    }
}
