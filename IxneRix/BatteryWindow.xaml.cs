/*
 * Shows a phone's battery level in a small draggable window. The caller sets BatteryElectricity
 * before the window loads. Window_Loaded then turns it into percentage text and a bar height.
 * Through Level, it switches to an orange or red image and text colour when the charge falls below
 * 30 or below 15.
 */
#region

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace IxneRix
{
    //手机电池显示窗口(右键顶部工具条中的电池图标)
    public partial class BatteryWindow
    {
        /// <summary>
        /// Read as a percentage, and only once in Window_Loaded, so setting it after the window has
        /// loaded changes nothing on screen.
        /// </summary>
        public double BatteryElectricity { get; set; }

        private enum BatteryLevel { Enough, Normal, Low }

        public BatteryWindow()
        {
            InitializeComponent();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each threshold includes its lower bound: 30 gives Enough, 29.9 and 15 give Normal, and
        /// 14.9 gives Low.
        /// </summary>
        private BatteryLevel Level()
        {
            if (BatteryElectricity >= 30)
                return BatteryLevel.Enough;
            if (BatteryElectricity >= 15)
                return BatteryLevel.Normal;
            return BatteryLevel.Low;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Close_Btn2.Focus();//设置焦点
            CurrentElectricity.Text = BatteryElectricity + "%"; //投射电量数据值
            // Scales the percentage onto a full bar of 79 units, so 50 gives 39.5.
            ElectricityImage.Height = BatteryElectricity / 100 * 79; //投射电量数据图形
            switch (Level()) //对应电量多少，投射各种画面
            {
                // Keeps the image and colour already set in the markup.
                case BatteryLevel.Enough: //绿色30%及以上
                    break;
                case BatteryLevel.Normal: //橙色30%以内，15%以上
                    ElectricityImage.Source = new BitmapImage(
                        new Uri("../images/detail_battery_orange.png", UriKind.Relative));
                    CurrentElectricity.Foreground =
                        new SolidColorBrush(Color.FromRgb(0xDA, 0x6C, 0x00));
                    break;
                case BatteryLevel.Low:  //红色15%之内
                    ElectricityImage.Source = new BitmapImage(
                        new Uri("../images/detail_battery_red.png", UriKind.Relative));
                    CurrentElectricity.Foreground =
                        new SolidColorBrush(Color.FromRgb(0xCE, 0x00, 0x00));
                    break;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            // Lets the user move the window by dragging with the left button held down.
            DragMove();
        }
    }
}
