/*
 * Shows a window describing one network connection: a type label, an optional description, and an
 * icon picked by type and signal level. The parameterized constructor turns a 0–100 strength into
 * a bar count, picks an image-name prefix by type, then loads the matching image. The
 * parameterless constructor only builds the controls.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IxneRix
{
    public partial class NetworkDetails : Window
    {
        private NetworkType _type;
        private string _desc = "";
        private int _strength;
        public NetworkDetails()
        {
            this.InitializeComponent();
        }
        public NetworkDetails(NetworkType type,int strength,string desc)
        {
            this.InitializeComponent();
            _type = type;
            _desc = desc;
            // Strength is treated as a percentage; for example 45 gives rate 0.45, which falls in
            // the 0.3–0.6 band and yields 3 bars.
            double rate = strength / 100.0;
            if (rate > 0 && rate <= 0.1)
                _strength = 1;
            if (rate > 0.1 && rate <= 0.3)
                _strength = 2;
            if (rate > 0.3 && rate <= 0.6)
                _strength = 3;
            if (rate > 0.6 && rate <= 1.0)
                _strength = 4;
            // Zero, negative or above-100 input ends as 0 bars.
            if (rate <= 0 || rate > 1)
                _strength = 0;
            // A null description collapses the text block, while an empty string still shows it.
            if (desc != null)
                Network_desc.Text = _desc;
            else
                Network_desc.Visibility = Visibility.Collapsed;
            

            // Cellular and unknown types keep this prefix; only WIFI switches to its own image
            // set.
            string prefix = "network_g_";
            switch (_type)
            {
                case NetworkType.NT_WIFI:
                    this.Network_type.Text = "WIFI";
                    prefix = "network_wifi_";
                    break;
                case NetworkType.NT_2G:
                    this.Network_type.Text = "2G";
                    // 2G, 3G and 4G ignore the computed strength and always show 4 bars.
                    _strength = 4;
                    break;
                case NetworkType.NT_3G:
                    this.Network_type.Text = "3G";
                    _strength = 4;
                    break;
                case NetworkType.NT_4G:
                    this.Network_type.Text = "4G";
                    _strength = 4;
                    break;
                default:
                    this.Network_type.Text = "Unknown";
                    break;
            }

            // Produces a relative path such as ../images/network_wifi_3.png.
            string iconimg = "../images/" + prefix + _strength + ".png";
            NetworkType_Img.Source = new BitmapImage(new Uri(iconimg, UriKind.Relative));
        }

        private void Win_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Close_Btn2.Focus();
        }
    }
}
