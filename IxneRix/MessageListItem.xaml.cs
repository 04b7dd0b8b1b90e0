/*
 * Shows one message (an SMS, a URL notification or another notification) as a row in a list, fills
 * its labels when loaded and reacts to hover and clicks. The pointer's position decides what
 * hovering does: over the operator buttons it slides the content panel left by 90, and over the
 * text it starts a 1.5 second timer that scrolls long text as a marquee. A click is routed by
 * message kind: open an http or https link, reply to an SMS, or show a detail dialog. The favorite
 * and no-notice buttons work through DataManager and slide their labels in with storyboards.
 * Removal goes through Destory, the hide animation and ItemUnLoad, which calls the owner's
 * DeleteItemDelegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using WMControl;
using IxneRix.Properties;
using System.Diagnostics;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for MessageListItem.xaml
    /// </summary>
    public partial class MessageListItem : UserControl
    {
        #region Animation
        
        /// <summary>
        /// Delays the marquee. It starts when the pointer enters over the text, and stops when the
        /// pointer reaches the operator area or leaves. Its tick runs Select once and then stops
        /// the timer.
        /// </summary>
        private DispatcherTimer m_timer;
        /// <summary>
        /// Holds the current slide state, so MoveContentPanel starts an animation only when the
        /// state changes. It starts as false, which matches the panel's untranslated position.
        /// </summary>
        private bool m_bMoveContentPanelToLeft = false;
        public MessageListAnimation Animation
        {
            get { return m_animation; }
            set { m_animation = value; }
        }

        /// <summary>
        /// Created with the control, so the null checks in Clear and Destory only matter if the
        /// Animation setter is given null.
        /// </summary>
        private MessageListAnimation m_animation = new MessageListAnimation();

        #endregion // Animation

        #region Events
        /// <summary>
        /// May be null. Every use below checks for null first, and a missing manager counts as "not
        /// favorited".
        /// </summary>
        public DataManager m_dataManager;
        public ListViewDelegate_SelectedChange SelectedChangeDelegate
        {
            get;
            set;
        }

        public ListViewDelegate_DeleteItem DeleteItemDelegate
        {
            get;
            set;
        }

        public ListViewDelegate_Hide HideListViewDelegate
        {
            get;
            set;
        }

        public ListViteDelegate_ItemLoaded ItemLoadedDelegate
        {
            get;
            set;
        }
        #endregion // Events

        #region Properties

        /// <summary>
        /// Reported through SelectedChangeDelegate on mouse enter. On mouse leave -1 is reported
        /// instead, meaning no item is selected.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        public bool IsMoveItemUp
        {
            get;
            set;
        }

        public bool IsMoveItemDown
        {
            get;
            set;
        }

        public bool DoAnimation
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the item is a placeholder: Window_Loaded shows the no-message label, and
        /// clicks on the content panel are ignored.
        /// </summary>
        public bool NoData
        {
            get;
            set;
        }

        /// <summary>
        /// Must be set before the control loads when NoData is false, because the handlers read it
        /// without a null check.
        /// </summary>
        public tagMessageData Message
        {
            get;
            set;
        }
        #endregion // Properties    


        /// <summary>
        /// Places the item at Canvas top -110 before ShowAnimation runs on load, and sets up the
        /// one-shot 1.5 second marquee delay.
        /// </summary>
        public MessageListItem(DataManager dataManager)
        {
            InitializeComponent();
            this.SetValue(Canvas.TopProperty, -110.0);
            NoData = false;
            m_dataManager = dataManager;
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromSeconds(1.5);
            m_timer.Tick += delegate
            {
                Select();
                m_timer.Stop();
            };
        }

        #region UI_Events

        /// <summary>
        /// Scrolls only when the measured text is wider than the label. For example, 300 wide text
        /// in a 200 wide label scrolls, while shorter text stays still.
        /// </summary>
        public void Select()
        {
            if (MessageLable.MeasureTextWidth() > MessageLable.Width)
            {
                MessageLable.MarqueeFinishedDelegate = new MarqueeControl.MarqueeFinished(MarqueeAnimitaionFinished);
                MessageLable.ShowMarquee(0, false, FillBehavior.Stop);
            }
        }

        public void UnSelect()
        {
            MessageLable.StopMarquee();
            MoveContentPanel(false);
        }

        public void Clear()
        {
            if (m_animation != null)
            {
                m_animation.StopShowAnimation();
            }
        }

        public double NoMessageControlHeight()
        {
            return this.Height * 2.0 / 3.0;
        }

        /// <summary>
        /// Passes this control, Canvas.TopProperty and ItemLoadedDelegate to the shared animation
        /// object.
        /// </summary>
        public void ShowAnimation()
        {
            m_animation.ShowAnimation(this, Canvas.TopProperty, ItemLoadedDelegate);
        }
        #endregion

        #region Mouse_Environment
        /// <summary>
        /// Runs on load. Any exception is logged and not rethrown, so a bad message can leave the
        /// row partly filled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowAnimation();
                if (!NoData)
                {
                    // Shows the contact name, or the number when the name is null or empty.
                    if (Message.phonename != null && Message.phonename != "")
                    {
                        PhoneNumberLable.Content = Message.phonename;
                    }
                    else
                    {
                        PhoneNumberLable.Content = Message.phonenumber;
                    }
                    MessageTimeLable.Content = Message.messageTime;
                    string str = Message.messageContent;
                    // Removes line breaks so the text stays on one line for the marquee, for
                    // example "a\r\nb" becomes "ab". The pair "\r\n" is removed before lone "\n"
                    // and "\r".
                    if (str != null)
                    {
                        str = str.Replace("\r\n", string.Empty);
                        str = str.Replace("\n", string.Empty);
                        str = str.Replace("\r", string.Empty);
                    }
                    MessageLable.TextContent = str;
                    // Positions each button so only its icon shows: Left equals button width minus
                    // image width. For example, a width of 120 and an image of 24 gives Left 96.
                    // ButtonAnimation later shifts the button further left to reveal the label.
                    NoNoticeBtn.SetValue(Canvas.LeftProperty, NoNoticeBtn.Width - NoNoticeImage.ActualWidth);
                    FavoriteBtn.SetValue(Canvas.LeftProperty, FavoriteBtn.Width - FavoriteImage.ActualWidth);
                    bool bFavorited = (m_dataManager != null) && m_dataManager.IsNtfFavorited(Message);
                    FavoriteButtonStatusChange(bFavorited, false);
                    // Loads the app icon only when an icon URL is present.
                    if (Message.iconUrl != null && Message.iconUrl.Length > 0)
                    {
                        AppIconImg.Source = TopBarFunctions.CacheImage(Message.iconUrl);
                    }
                    if (Message.IsURLNotification())
                    {
                        this.Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    // Placeholder layout: the row is dimmed, shrunk to two thirds of its height,
                    // and the operator grid and message canvas are hidden.
                    this.Opacity = 0.7;
                    this.Height = NoMessageControlHeight();
                    NoMessageLable.Visibility = Visibility.Visible;
                    MessageOpratorGrid.Visibility = Visibility.Hidden;
                    MessageCanvas.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                TopBarFunctions.LOG("MessageListItem::Window_Loaded exception:" + ex.Message, Log.MsgType.Error);
            }
        }

        private void MessageView_MouseEnter(object sender, MouseEventArgs e)
        {
            // Highlights the row; MouseLeave resets the background to white.
            ContentPanel.Background = new SolidColorBrush(Color.FromRgb(255, 255, 187));
            if (SelectedChangeDelegate != null)
            {
                SelectedChangeDelegate(Index);
            }

            // A pointer right of the operator grid's left margin is over the buttons, so any
            // pending or running marquee is cancelled and the panel slides left. Otherwise the
            // panel slides back and the marquee delay starts.
            if (e.GetPosition(this).X > MessageOpratorGrid.Margin.Left)
            {
                m_timer.Stop();
                MessageLable.StopMarquee();
                MoveContentPanel(true);
            }
            else
            {
                MoveContentPanel(false);
                m_timer.Start();
            }
        }

        private void MessageView_MouseMove(object sender, MouseEventArgs e)
        {
            // Repeats the position test from MouseEnter but does not restart the timer. Moving
            // back over the text therefore does not start the marquee until the pointer enters the
            // row again.
            if (e.GetPosition(this).X > MessageOpratorGrid.Margin.Left)
            {
                m_timer.Stop();
                MessageLable.StopMarquee();
                MoveContentPanel(true);
            }
            else
            {
                MoveContentPanel(false);
            }
        }

        private void MessageView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the highlight, cancels a pending marquee and reports -1 as the selection.
            ContentPanel.Background = new SolidColorBrush(Colors.White);
            m_timer.Stop();
            if (SelectedChangeDelegate != null)
            {
                SelectedChangeDelegate(-1);
            }
        }
        private void MessageView_DoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void MessageView_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ContentPanel_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Placeholders have no Message, so they return before it is read. The checks run in
            // order: URL notification first, then SMS, then other notifications.
            if (NoData)
            {
                return;
            }
            if (Message.IsURLNotification())
            {
                if (Message.contentUrl != null && Message.contentUrl.Length > 0)
                {
                    Uri contentUri;
                    // Only absolute http or https links are opened. Any other value is skipped,
                    // but the list is still hidden.
                    if (Uri.TryCreate(Message.contentUrl, UriKind.Absolute, out contentUri)
                        && (contentUri.Scheme == Uri.UriSchemeHttp || contentUri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(contentUri.AbsoluteUri);
                    }
                }                
                // Holding either Ctrl key keeps the list open, so several links can be opened in
                // turn.
                if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    HideListView(); //Close notificationlistview
                }
            }
            else if (Message.IsSMS())
            {
                ReplySMS();
            }
            else if (Message.IsNotification())
            {
                // Modal; this handler blocks until the dialog closes.
                NotificationDetailWindow window = new NotificationDetailWindow(Message);
                window.ShowDialog();
            }            
        }
        #endregion

        #region Animations
        /// <summary>
        /// Animates the panel's X translation to -90 when moving left and to 0 when moving back,
        /// over 300 ms. The early return keeps MouseMove from restarting the animation on every
        /// move.
        /// </summary>
        private void MoveContentPanel(bool bMoveLeft)
        {
            if (bMoveLeft == m_bMoveContentPanelToLeft)
            {
                return;
            }
            m_bMoveContentPanelToLeft = bMoveLeft;

            DoubleAnimation animation = new DoubleAnimation();
            int n = m_bMoveContentPanelToLeft ? (-1) : (0);
            animation.To = 90 * n;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            ContentPanelAnimtaion.BeginAnimation(TranslateTransform.XProperty, animation);
        }
        #endregion

        private void MessageOpratorGrid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void MessageOpratorGrid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        #region Notification Opeartion

        /// <summary>
        /// Deletes through TopBarFunctions, then starts the hide animation with no delay.
        /// </summary>
        private void DeleteNtfBtn_Click(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.DeleteNotification(Message);
            Destory(0);
        }

        #endregion

        private void MarqueeAnimitaionFinished()
        {
        }

        #region Thread
        /// <summary>
        /// beginTime is handed to HideAnimation, together with ItemUnLoad as the callback that
        /// removes the item from its owner.
        /// </summary>
        public void Destory(double beginTime)
        {
            if (m_animation != null)
            {
                m_animation.HideAnimation(this, beginTime, new ListViteDelegate_ItemUnLoad(ItemUnLoad));
            }
        }

        private void ItemUnLoad()
        {
            if (DeleteItemDelegate != null)
            {
                // false marks an ordinary removal; NoNoticeBtn_Click passes true when an app is
                // filtered.
                DeleteItemDelegate(this, false);
            }
        }
        #endregion

        #region interact
        private void ReplySMS()
        {
            // Hides the list first, then opens a non-modal reply window.
            if (Message.IsSMS())
            {
                HideListView(); //Close notificationlistview

                ReplyWindow window = new ReplyWindow(Message);
                window.Show();
            }
        }
        #endregion

        #region Button_Operations

        private void FavoriteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the favorite. When adding succeeds, a prompt window appears next to the row;
            // when removing succeeds, only the icon changes. A failed call leaves the icon
            // unchanged.
            if (m_dataManager != null)
            {
                if (!m_dataManager.IsNtfFavorited(Message))
                {
                    if (m_dataManager.AddFavoriteNtf(Message))
                    {
                        FavoriteButtonStatusChange(true, true);
                        FavoritePromptWindow window = new FavoritePromptWindow();
                        Point point = this.PointToScreen(new Point(0, 0));
                        // Divides the screen point by the DPI factors to turn device pixels into
                        // WPF units. For example, at M11 = 1.5, 300 px becomes 200. The prompt is
                        // then placed at the row's right edge.
                        System.Windows.Media.Matrix m = TopBarFunctions.CalculateDpiFactors();
                        point.X = point.X / m.M11;
                        point.Y = point.Y / m.M22;
                        window.Left = point.X + this.Width;
                        window.Top = point.Y;
                        window.Show();
                    }
                }
                else
                {
                    if (m_dataManager.DeleteFavoriteNtf(Message))
                    {
                        FavoriteButtonStatusChange(false, true);
                    }
                }
                // Refreshes the layout so the label's ActualWidth matches the new text before
                // ButtonAnimation uses it.
                FavoriteLable.UpdateLayout();
                ButtonAnimation(FavoriteBtn, FavoriteImage, FavoriteLable, true);
            }
        }
        private void FavoriteBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Reads the favorite state again on each hover, so the icon matches any change made by
            // a click.
            bool bFavorite = ((m_dataManager != null) && m_dataManager.IsNtfFavorited(Message));
            FavoriteButtonStatusChange(bFavorite, true);
            ButtonAnimation(FavoriteBtn, FavoriteImage, FavoriteLable, true);
        }

        private void FavoriteBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            bool bFavorite = ((m_dataManager != null) && m_dataManager.IsNtfFavorited(Message));
            FavoriteButtonStatusChange(bFavorite, false);
            ButtonAnimation(FavoriteBtn, FavoriteImage, FavoriteLable, false);
        }

        private void NoNoticeBtn_Click(object sender, RoutedEventArgs e)
        {
            NoNoticePromptWindow window = new NoNoticePromptWindow();
            window.IsSMS = Message.IsSMS();
            // ShowDialog returns bool?, which is cast here. The app is filtered and the item
            // removed only when the dialog is confirmed and a manager exists. Removal goes
            // straight to DeleteItemDelegate, without the hide animation.
            if ((bool)window.ShowDialog() && m_dataManager != null)
            {
                m_dataManager.AddFilterApp(Message);
                if (DeleteItemDelegate != null)
                {
                    DeleteItemDelegate(this, true);
                    
                }
            }
        }

        private void NoNoticeBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            NoNoticeImage.Source = new BitmapImage(new Uri("../images/icon_no_notice_2.png", UriKind.Relative));
            ButtonAnimation(NoNoticeBtn, NoNoticeImage, NoNoticeLable, true);
        }

        private void NoNoticeBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            NoNoticeImage.Source = new BitmapImage(new Uri("../images/icon_no_notice_1.png", UriKind.Relative));
            ButtonAnimation(NoNoticeBtn, NoNoticeImage, NoNoticeLable, false);
        }

        private void ButtonAnimation(Button btn, Image btnImage, Label btnLabel, bool bMoveLeft)
        {
            DoubleAnimation animation = new DoubleAnimation();
            // Target Left: moving left gives width minus image minus label, which reveals the
            // label; moving back gives width minus image. For example, 120, 24 and 60 give 36 and
            // 96.
            animation.To = bMoveLeft ? (btn.Width - btnImage.ActualWidth - btnLabel.ActualWidth) : (btn.Width - btnImage.ActualWidth);
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard sb = new Storyboard();
            Storyboard.SetTarget(animation, btn);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.LeftProperty));
            sb.Children.Add(animation);
            sb.Begin();
        }

        /// <summary>
        /// A favorited message shows icon 3 whether hovered or not. An unfavorited one shows icon 2
        /// when hovered and icon 1 otherwise. The label switches between the remove and add
        /// resource strings.
        /// </summary>
        private void FavoriteButtonStatusChange(bool bFavorite, bool bMouseEnter)
        {
            if (bFavorite)
            {
                FavoriteImage.Source = new BitmapImage(new Uri("../images/icon_favorite_3.png", UriKind.Relative));
                FavoriteLable.Content = Properties.Resources.XPHONE_REMOVE_FAVORITE;
            }
            else
            {
                string sourceStr = bMouseEnter ? "../images/icon_favorite_2.png" : "../images/icon_favorite_1.png";
                FavoriteImage.Source = new BitmapImage(new Uri(sourceStr, UriKind.Relative));
                FavoriteLable.Content = Properties.Resources.XPHONE_ADD_FAVORITE;
            }
        }
        #endregion

        #region Listview_Operation
        private void HideListView()
        {
            // Asks the owner to hide the list, passing false.
            if (HideListViewDelegate != null)
            {
                HideListViewDelegate(false);
            }
        }
        #endregion

    }
}
