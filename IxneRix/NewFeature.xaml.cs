/*
 * Displays a window that the user drags by holding the left mouse button anywhere on it, with
 * focus placed on Close_Btn2 when it loads and a close button that shuts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxneRix.Properties;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for NewFeature.xaml
    /// </summary>
    public partial class NewFeature : Window
    {
        public NewFeature()
        {
            InitializeComponent();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove needs the left button held down, which this handler guarantees.
            this.DragMove();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            Close_Btn2.Focus();
        }
    }
}
