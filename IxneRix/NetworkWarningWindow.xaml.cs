/*
 * Shows a warning window that places itself against the hide bar's left edge when it loads and
 * pulls itself back to the front whenever it loses activation or focus, until its close button
 * closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for NetworkWarningWindow.xaml
    /// </summary>
    public partial class NetworkWarningWindow : Window
    {
        public NetworkWarningWindow()
        {
            InitializeComponent();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Reactivating and setting Topmost on every deactivation keeps this window above the
            // others.
            this.Activate();
            this.Topmost = true;
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        private new void Show()
        {
            TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);
            base.Show();
        }
    }
}
