/*
 * Shows a borderless, topmost window that covers the primary screen with a busy indicator, and
 * records in the registry that the user has acknowledged it. The user dismisses it either by
 * cancelling the indicator or by pressing Enter, and either way the value guideShow is set to 1
 * under the key returned by App.OpenXPhoneRegKey. IsGuided reads that value back, so callers can
 * tell whether the window has already been acknowledged. The file also holds a converter that
 * negates booleans in both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using WMControl;
using Microsoft.Win32;


namespace IxneRix
{
    /// <summary>
    /// Interaction logic for ScreenCover.xaml
    /// </summary>
    public partial class ScreenCover : Window
    {
        public ScreenCover()
        {
            InitializeComponent();
            // Sizing and style are applied in Window_Loaded, after InitializeComponent has applied
            // the markup, so these values replace any set in XAML.
            Loaded += new RoutedEventHandler(Window_Loaded);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Normal;
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            Topmost = true;
            this.Left = 0;
            this.Top = 0;
            // Both sizes are the primary screen in device-independent units, so with the origin at
            // 0,0 only the primary monitor is covered.
            this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
            this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
            
            // The Cancel raised by busyr is handled by busyr_Cancel, which records the
            // acknowledgement and then closes.
            this.busyr.IsBusy = true;
        }

        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// When the key cannot be opened (null), nothing is recorded and no error is raised.
        /// </summary>
        private void SetIGotItKey()
        {
            Microsoft.Win32.RegistryKey key = App.OpenXPhoneRegKey();
            if (key != null)
            {
                key.SetValue("guideShow", 1);
                key.Close();
            }
        }

        /// <summary>
        /// True only when guideShow exists and parses to exactly 1; a missing key, a missing value
        /// or any other number gives false, while a non-numeric value makes int.Parse throw.
        /// </summary>
        public bool IsGuided()
        {
            Microsoft.Win32.RegistryKey key = App.OpenXPhoneRegKey();
            if (key != null)
            {
                if (App.IsRegeditKeyExit(key, "guideShow"))
                {
                    string guide = key.GetValue("guideShow").ToString();
                    if (int.Parse(guide) == 1)
                    {
                        key.Close();
                        return true;
                    }                    
                }
                key.Close();
            }

            return false;
        }

       

        private void busyr_Cancel(object sender, EventArgs e)
        {
            // The flag is written before Close, so IsGuided already sees 1 once the window is
            // gone.
            SetIGotItKey();
            Close();            
        }

        /// <summary>
        /// Width and height are truncated to int before the bitmap is allocated, and the capture
        /// starts at the screen origin.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource CopyScreen()
        {
            
            using (Bitmap screenBmp = new Bitmap((int)System.Windows.SystemParameters.PrimaryScreenWidth, (int)System.Windows.SystemParameters.PrimaryScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics bmpGraphics = System.Drawing.Graphics.FromImage(screenBmp))
                {
                    //复制屏幕图像到分配的内存空间
                    bmpGraphics.CopyFromScreen(0, 0, 0, 0, screenBmp.Size);
                    // The GDI bitmap is only the copy's source, so it is deleted once copied.
                    IntPtr hBitmap = screenBmp.GetHbitmap();
                    try
                    {
                        return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        NativeMethodsCall.DeleteObject(hBitmap);
                    }

                }                
            }
            
        } 

        private void LoginWin_KeyUp_1(object sender, KeyEventArgs e)
        {
           
            

            // Enter has the same effect as cancelling the busy indicator: the flag is written,
            // then the window closes.
            if (e.Key == Key.Return)
            {
                 SetIGotItKey();
                Close();
            }
            
        }

    }


    /// <summary> 
    /// 单选的radiobutton 取反。
    /// </summary> 
    public class RadioButtonConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Maps true to false and false to true; any non-bool value, including null, passes through
        /// unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
    System.Globalization.CultureInfo culture)
        {

            if (value is bool)
            {
                return !(bool)value;
            }
            return value;

           
        }

        /// <summary>
        /// Uses the same negation as Convert, so a two-way binding round-trips without changing the
        /// value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
    System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return value;
        }
    }



}
