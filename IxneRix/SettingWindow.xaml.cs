using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace IxneRix
{
    /// <summary>
    /// Top-bar open mode ("topBarOpenMode": 1 Click, 0 Auto) and close button behaviour
    /// ("CloseBehavior": 0 exit, 1 minimise; "closesupressed" 1 so the close prompt is skipped).
    /// A choice is saved as soon as it is clicked.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            ReadSettings();
        }

        private void ReadSettings()
        {
            OpenModeClick_Radio.IsChecked = (App.topBarOpenMode == TopBarOpenMode.Click);
            OpenModeAuto_Radio.IsChecked = (App.topBarOpenMode == TopBarOpenMode.Auto);

            // A close choice shows only once saved ("closesupressed" 1); a missing CloseBehavior
            // counts as 0 (exit), as the close dialogs read them.
            int closeSupressed = 0;
            int closeBehavior = 0;
            RegistryKey key = App.OpenXPhoneRegKey();
            if (key != null)
            {
                if (App.IsRegeditKeyExit(key, "closesupressed"))
                {
                    int.TryParse(key.GetValue("closesupressed").ToString(), out closeSupressed);
                }
                if (App.IsRegeditKeyExit(key, "CloseBehavior"))
                {
                    int.TryParse(key.GetValue("CloseBehavior").ToString(), out closeBehavior);
                }
                key.Close();
            }
            CloseExit_Radio.IsChecked = (closeSupressed == 1 && closeBehavior != 1);
            CloseMinimize_Radio.IsChecked = (closeSupressed == 1 && closeBehavior == 1);
        }

        private void OpenMode_Click(object sender, RoutedEventArgs e)
        {
            bool click = OpenModeClick_Radio.IsChecked == true;
            App.topBarOpenMode = click ? TopBarOpenMode.Click : TopBarOpenMode.Auto;

            RegistryKey key = App.OpenXPhoneRegKey();
            if (key != null)
            {
                key.SetValue("topBarOpenMode", click ? 1 : 0);
                key.Close();
            }
        }

        private void CloseBehavior_Click(object sender, RoutedEventArgs e)
        {
            RegistryKey key = App.OpenXPhoneRegKey();
            if (key != null)
            {
                key.SetValue("CloseBehavior", CloseMinimize_Radio.IsChecked == true ? 1 : 0);
                key.SetValue("closesupressed", 1);
                key.Close();
            }
        }

        private void Win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
