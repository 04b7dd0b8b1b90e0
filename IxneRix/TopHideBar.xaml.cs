/*
 * Drives the small hide bar window, placed horizontally at TopBarManager.LeftOfHideBar. A left
 * click that is not a drag, or in Auto open mode a hover of 0.5 s, calls the manager's list-view
 * delegate and closes this window. Dragging with the left button moves the window only along X,
 * clamped to the primary screen, and writes each new position back to LeftOfHideBar. BeginBreath
 * and StopBreath switch a red breathing animation on and off, and while it runs the hover handlers
 * leave the backgrounds alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IxneRix
{
    /// <summary>
    /// TopHideBar.xaml 的交互逻辑
    /// </summary>
    public partial class TopHideBar : Window
    {
        /// <summary>
        /// One-shot hover delay. It starts on MouseEnter and is stopped on MouseLeave, on close and
        /// at the top of tm_Tick, so it fires once 0.5 s after an entry that lasts.
        /// </summary>
        private DispatcherTimer m_timer = new DispatcherTimer();
        private TopBarManager m_topBarManager;
        /// <summary>
        /// While true, the hover handlers do not touch the backgrounds, so the red breathing image
        /// stays visible.
        /// </summary>
        private bool m_bBreathing;
        public ListViewDelegate_Show ShowListViewDelegate { get; set; }

        //控件移动，记录当前控件位置
        private Point pold = new Point(0, 0);
        private Point pnow = new Point(0, 0);
        /// <summary>
        /// Set once the pointer moves horizontally with the button held; it keeps the button-up
        /// handler and the hover timer from treating a drag as a click.
        /// </summary>
        private bool m_bMoving;

        /// <summary>
        /// Read at construction and again on each button press, so clamping follows a changed
        /// primary screen width.
        /// </summary>
        private double screenWidth = SystemParameters.PrimaryScreenWidth;//屏幕宽度

        public TopHideBar(TopBarManager topBarManager)
        {
            TopBarFunctions.LOG("TopHideBar::construct", Log.MsgType.Information);
            InitializeComponent();
            m_topBarManager = topBarManager;
            // Copied from the manager, so invoking it runs TopBarManager.ShowListView.
            ShowListViewDelegate = m_topBarManager.m_listViewDelegate_show;
            m_timer.Tick += new EventHandler(tm_Tick);
            m_timer.Interval = TimeSpan.FromSeconds(0.5);
            m_bBreathing = false;
            m_bMoving = false;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TopBarFunctions.LOG("TopHideBar::Window_MouseLeftButtonUp", Log.MsgType.Information);
            if (this.ShowListViewDelegate != null && !m_bMoving)
            {
                ShowListViewDelegate();
                // The bar closes itself after opening the list; TopBarManager.ShowTopHideBar
                // creates a new one when it is needed again.
                Close();
            }
            m_bMoving = false;
            // Releases the capture taken in Window_MouseLeftButtonDown.
            Mouse.Capture(null);
        }

        private void tm_Tick(object sender, EventArgs e)
        {

            // Stopped first so the timer fires only once per hover.
            m_timer.Stop();
            if (App.topBarOpenMode == TopBarOpenMode.Auto)
            {
                if (!m_bMoving && ShowListViewDelegate != null)
                {
                    ShowListViewDelegate();
                    Close();
                }
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            TopBarFunctions.LOG("TopHideBar::Window_MouseEnter", Log.MsgType.Information);

            if (!m_bBreathing)
            {
                LightCanvas.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/top_box_hover.png")));
                mainCanvas.Background = new SolidColorBrush(Color.FromRgb(0x26, 0x2b, 0x2e));
            }
            m_timer.Start();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            TopBarFunctions.LOG("TopHideBar::Window_MouseLeave", Log.MsgType.Information);
            m_timer.Stop();
            m_bMoving = false;
            if (!m_bBreathing)
            {
                LightCanvas.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/top_box_normal.png")));
                mainCanvas.Background = new SolidColorBrush(Color.FromRgb(0x36, 0x52, 0x63));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("TopHideBar::Window_Loaded", Log.MsgType.Information);
            // Restores the position saved by the last drag or read from the registry.
            this.Left = TopBarManager.LeftOfHideBar;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaching and stopping keeps the timer from calling tm_Tick on a closed window.
            m_timer.Tick -= new EventHandler(tm_Tick);
            m_timer.Stop();
        }

        public void BeginBreath()
        {
            if (!m_bBreathing)
            {
                m_bBreathing = true;
                LightCanvas.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/top_box_red.png")));
                Storyboard storyboard = this.FindResource("BreathLight") as Storyboard;
                storyboard.Begin();
            }
        }

        public void StopBreath()
        {
            if (m_bBreathing)
            {
                m_bBreathing = false;
                Storyboard storyboard = this.FindResource("BreathLight") as Storyboard;
                storyboard.Stop();

                LightCanvas.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,../images/top_box_normal.png")));

                mainCanvas.Background = new SolidColorBrush(Color.FromRgb(0x36, 0x52, 0x63));
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // pold is the grab point inside the window and pnow the pointer relative to the
                // window, so their X difference is how far the pointer has moved from the grab
                // point; moving the window by it keeps the grab point under the pointer.
                pnow = e.GetPosition(null);
                //左键拖拽时ance大于0，为了去除单击跳转页面，和拖拽按钮迅速先移动再释放引起的bug
                if (pnow.X - pold.X != 0)
                {
                    m_bMoving = true;
                }
                 
                // With a 1920 screen and Width 160: Left 500 and a difference of 15 gives 515;
                // Left 1755 and +10 gives 1765, above 1760, so Left becomes 1760. A Left already
                // outside 0 to 1760 is not moved.
                if (this.Left >= 0 && this.Left <= screenWidth - this.Width)
                {
                    if (this.Left + (pnow.X - pold.X) < 0)
                    {
                        this.Left = 0;
                    }
                    else if (this.Left + (pnow.X - pold.X) > screenWidth - this.Width)
                    {
                        this.Left = screenWidth - this.Width;
                    }
                    else
                    {
                        this.Left = this.Left + (pnow.X - pold.X);
                    }
                }
                TopBarManager.LeftOfHideBar = this.Left;
            }
            else
            {
                m_bMoving = false;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            screenWidth = SystemParameters.PrimaryScreenWidth;
            pold = e.GetPosition(this);
            // Capturing the mouse to mainCanvas keeps move events arriving when a fast drag
            // outruns the window.
            Mouse.Capture(mainCanvas);
        }
    }
}
