/*
 * Shows an animated splash window. On construction it merges a language-specific style dictionary
 * into the application resources, then calls Launch_LoginWindow. That call shows the LoginWindow
 * held in lw and starts a 0.2-second DispatcherTimer whose tick closes this window. On Loaded,
 * SpinLogo gets scale and rotation transforms: the rotation runs five turns over two seconds,
 * while scale and opacity rise over 300 milliseconds. Every call to Launch_LoginWindow reuses the
 * same login window and timer fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace IxneRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept as fields so the transform group built in Loaded and the BeginAnimation calls act
        /// on the same instances.
        /// </summary>
        private RotateTransform rotationTrans = new RotateTransform();
        private ScaleTransform scaleTrans = new ScaleTransform();

        public void LoadStyleDynamically(string styleUrl)
        {
            System.Collections.ObjectModel.Collection<ResourceDictionary> dictionaries = Application.Current.Resources.MergedDictionaries;
            ResourceDictionary dictionary = new ResourceDictionary();
            Uri source = new Uri(styleUrl, UriKind.RelativeOrAbsolute);
            dictionary.Source = source;
            // Appended last, so for a duplicate key this dictionary wins over earlier merged ones;
            // each call adds another dictionary.
            dictionaries.Add(dictionary);
        }

        /// <summary>
        /// Created together with the main window; every Launch_LoginWindow call shows this same
        /// instance.
        /// </summary>
        private LoginWindow lw = new LoginWindow();
        System.Windows.Threading.DispatcherTimer tm = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            if (CommonFunctions.ISEnEdition())  //英文软件启动时加载英文样式表
            {
                LoadStyleDynamically("Style_en-US.xaml");
            }
            else
            {
                LoadStyleDynamically("Style_zh-CN.xaml");
            }

            // Called directly, not from an event, so it gets null sender and arguments; the timer
            // starts here, before Loaded.
            Launch_LoginWindow(null, null);   //显示登录窗口
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Scale comes before rotation in the group, so the logo is scaled first and then
            // rotated.
            this.SpinLogo.RenderTransform = new TransformGroup { Children = { this.scaleTrans, this.rotationTrans } };
            //1.旋转变化
            var animation = new EaseMoveAnimation
            {
                From = 0,
                To = 360 * 5,
                Duration = TimeSpan.FromSeconds(2)

            };
            // Finishing the spin shows the login window again and restarts the same timer with its
            // single Tick handler.
            animation.Completed += new EventHandler(Launch_LoginWindow);

            // 0 to 360 × 5 = 1800 degrees, which is five full turns.
            this.rotationTrans.BeginAnimation(RotateTransform.AngleProperty, animation);

            //2.缩放变化
            var animation2 = new DoubleAnimation
            {
                From = .4,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            // One animation drives both axes, so the logo grows uniformly from 0.4 to full size.
            this.scaleTrans.BeginAnimation(ScaleTransform.ScaleXProperty, animation2);
            this.scaleTrans.BeginAnimation(ScaleTransform.ScaleYProperty, animation2);

            //3.淡入淡出
            var fade = new DoubleAnimation
            {
                From = .2,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            this.SpinLogo.BeginAnimation(Canvas.OpacityProperty, fade);

        }

        /// <summary>
        /// Ignores its arguments, so it works both as a direct call and as the rotation's Completed
        /// handler.
        /// </summary>
        private void Launch_LoginWindow(object sender, EventArgs e)
        {
            lw.Show();  //显示登录窗口、

            // Removing before adding leaves exactly one tm_Tick subscription, however many times
            // this runs.
            tm.Tick -= new EventHandler(tm_Tick);
            tm.Tick += new EventHandler(tm_Tick);
            tm.Interval = TimeSpan.FromSeconds(0.2);
            tm.Start();
            
        }

        void tm_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer cannot tick again once the window is closing.
            tm.Stop();
            this.Close();
        }


        private void Grid_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {

        }

    }
}
