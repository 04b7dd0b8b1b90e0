/*
 * Runs a draggable yes/no prompt meant for ShowDialog: OK sets DialogResult true, the close and
 * cancel buttons set it false, and that value goes back to the caller. Setting IsSMS to true swaps
 * Notice1's text for an SMS-specific resource string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxneRix.Properties;

namespace IxneRix
{
    public partial class NoNoticePromptWindow : Window
    {
        private bool isSMS = false;
        public bool IsSMS
        {
            set
            {
                isSMS = value;
                // Setting false leaves Notice1's current text as it is rather than restoring any
                // earlier text.
                if (isSMS){
                    Notice1.Text = IxneRix.Properties.Resources.GARVENIX_NODISTURB_SMS;
                }
            }
            get
            {
                return isSMS;
            }
        }

        public NoNoticePromptWindow()
        {
            InitializeComponent();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes a window opened with ShowDialog; on a window opened
            // with Show, WPF throws InvalidOperationException.
            DialogResult = false;
        }

        private void Ok_Btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
    }
}
