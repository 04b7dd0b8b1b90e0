using System.Windows;
using System.Windows.Input;

namespace IxneRix
{
    /// <summary>
    /// Shows the product name and the running version.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            Title_Text.Text = IxneRix.Properties.Resources.XPHONE_TITLE;
            // The version gets a leading "v", the same form the login window puts on its About
            // button.
            Version_Text.Text = "v" + UpdateManager.GetCurrentVersion();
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
