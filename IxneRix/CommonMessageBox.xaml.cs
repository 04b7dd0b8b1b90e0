/*
 * A dialog window whose title, message, two buttons, icon and checkbox are filled in from
 * constructor arguments, and any element given null is hidden. The b1 and b2 buttons return true
 * or false through DialogResult, the checkbox forwards its clicks to a caller-supplied callback,
 * and pressing the left mouse button on the window drags it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace IxneRix
{
    public partial class CommonMsgBox : Window
    {
        public CommonMsgBox()
        {
            InitializeComponent();
        }

        public delegate void ChkCallBack(object sender, RoutedEventArgs e);
        private ChkCallBack _chkcb;

        /// <summary>
        /// Each null argument hides its element, except a null message, which becomes an empty
        /// string.
        /// </summary>
        public CommonMsgBox(string t, string content, string b1, string b2, string icon, string chk, ChkCallBack chkcb)
        {
            InitializeComponent();
            // If any step throws, for example on an icon string that is not a valid URI, the error
            // goes to the console and the later steps are skipped.
            try
            {
                if (t != null)
                {
                    title.Text = t.Trim();
                }

                if (b1 != null)
                {
                    this.b1.Content = b1;
                }
                else
                {
                    this.b1.Visibility = Visibility.Hidden;
                }

                if (content != null)
                {
                    this.Content.Text = content;
                }
                else
                {
                    this.Content.Text = "";
                }

                if (b2 != null)
                {
                    this.b2.Content = b2;
                }
                else
                {
                    this.b2.Visibility = Visibility.Hidden;
                }

                if (icon != null)
                {
                    this.Icon.Source = new BitmapImage(new Uri(icon, UriKind.Relative));
                }
                else
                {
                    this.IconContainer.Visibility = Visibility.Hidden;
                    // Without an icon, the message width is set to 350.
                    this.Content.Width = 350;
                }

                // The checkbox is shown only when both its label and its callback are given.
                if (chk != null && chkcb != null)
                {
                    this.chk.Content = chk;
                    this._chkcb = chkcb;
                }
                else
                {
                    this.ChkContainer.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // DragMove needs the left button held down, which this mouse-down handler ensures.
            this.DragMove();
        }

        /// <summary>
        /// Because this uses new, it runs only when called through a CommonMsgBox reference.
        /// </summary>
        public new void Show()
        {
            base.Show();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void On_b1Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and WPF allows this only for windows opened
            // with ShowDialog.
            this.DialogResult = true;
        }

        private void On_b2Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void chk_Click_1(object sender, RoutedEventArgs e)
        {
            // The callback stays null whenever the checkbox was hidden.
            if(_chkcb != null)
            {
                _chkcb(sender, e);
            }
        }
    }
}
