/*
 * Shows incoming messages one at a time in a small top bar window. New and updated messages from
 * the DataManager are queued in m_messageList, and a fade-in storyboard reveals the window. Each
 * queued message then scrolls through a marquee, and the marquee's completion removes it and
 * starts the next. When the queue drains, a half-second timer fades the window out unless the
 * mouse is over it; the fade-out clears the queue and shows the window again if messages arrived
 * meanwhile. Clicking the bar, or releasing Ctrl twice within the system double-click time while
 * it shows, opens a reply window, a web page or a notification detail window for the current or
 * last message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace IxneRix
{
    public partial class TopStatusBar : Window
    {
        /// <summary>
        /// Queue of messages waiting to be shown; index 0 is the one currently in the marquee, and
        /// it is removed only after its marquee finishes.
        /// </summary>
        private List<tagMessageData> m_messageList = new List<tagMessageData>();
        /// <summary>
        /// Keeps the final message of a drained queue, so a click after the marquee has finished
        /// still has something to open; cleared on each fade-in and fade-out.
        /// </summary>
        private tagMessageData m_lastMessage = new tagMessageData();
        /// <summary>
        /// Set to 0 while a message scrolls and to -1 once it finishes; OpenDetailWindow uses it to
        /// prefer the scrolling message over m_lastMessage.
        /// </summary>
        private int m_currentMessageDataIndex = -1;
        /// <summary>
        /// True while the marquee works through the queue; MouseLeave checks it so the hide timer
        /// does not start in the middle of a message.
        /// </summary>
        private bool m_bRunning;
        public MessageListView m_listView;
        private DataManager m_dataManager;
        private DispatcherTimer m_timer;
        /// <summary>
        /// True from the start of the fade-in until the fade-out completes, not only while the
        /// window is visible.
        /// </summary>
        private bool m_bShowing;
        private Storyboard m_showAnimation;
        private Storyboard m_hideAnimation;
        public ListViewDelegate_Show ShowListViewDelegate { get; set; }

        /// <summary>
        /// Set when the user closes the bar or opens a message; the hide completion then skips
        /// resuming the top bar breath effect.
        /// </summary>
        bool m_bClicked;

        public TopStatusBar(DataManager dataManager)
        {
            TopBarFunctions.LOG("TopStatusBar::construct", Log.MsgType.Information);

            m_bClicked = false;

            InitializeComponent();
            m_dataManager = dataManager;

            if (m_dataManager != null)
            {
                // Removed again in Window_CLosed; removing a newly built delegate works because
                // delegates to the same method and target compare equal.
                m_dataManager.AddMessageHandler += new DataManager.AddMessageEventHandler(DataChange_NewMessage);
                m_dataManager.UpdateMessageHandler += new DataManager.UpdateMessageEventHandler(DataChange_UpdateMessage);
            }
            // One-shot delay before fading out: each tick calls HideWindowAnimtaion, which stops
            // the timer again.
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromSeconds(0.5);
            m_timer.Tick += delegate
            {
                HideWindowAnimtaion();
            };
            TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);
            // Maximum gap, in milliseconds, that HookManager_KeyUp allows between two Ctrl
            // releases.
            m_doubleClickTime = NativeMethodsCall.GetDoubleClickTime();
        }

        public void DataChange_NewMessage(ref tagMessageData message, bool bQuiet)
        {
            TopBarFunctions.LOG("TopStatusBar::DataChange_NewMessage", Log.MsgType.Information);
            // Quiet messages and no-disturb mode drop the message outright; it is not queued for
            // later.
            if (bQuiet || (m_dataManager != null && m_dataManager.NoDisturb))
            {
                return;
            }

            // While the message list view is open, new messages are not queued or shown here.
            if (m_listView != null && m_listView.Showing())
            {
                return;
            }

            bool bHaveSame = false;
            if (message.IsSMS_SMSNtf())
            {
                // to check whether have same messages, if have, no notifications, to avoid the virtual machine issue.
                for (int i = 0; i < m_messageList.Count; i++)
                {
                    tagMessageData data = m_messageList[i];
                    // Only SMS notifications are compared, and only by content against messages
                    // still queued; every other type is always queued.
                    if (data.IsSMS_SMSNtf() && data.messageContent == message.messageContent)
                    {
                        bHaveSame = true;
                        break;
                    }
                }
            }

            if (!bHaveSame)
            {
                m_messageList.Add(message);
                // If the window is already showing, this call does nothing and the message waits
                // in the queue until the marquee reaches it.
                ShowWindowAnimtaion();
            }
        }

        public void DataChange_UpdateMessage(ref tagMessageData message)
        {
            TopBarFunctions.LOG("TopStatusBar::DataChange_UpdateMessage", Log.MsgType.Information);
            // Updates go through the same path as new messages, so the no-disturb, list-view and
            // duplicate checks apply to them too.
            DataChange_NewMessage(ref message, false);

        }

        public void ShowWindowAnimtaion()
        {
            TopBarFunctions.LOG("TopStatusBar::ShowWindowAnimtaion", Log.MsgType.Information);
            m_bClicked = false;
            
            if (m_dataManager != null && m_dataManager.NoDisturb)
            {
                return;
            }

            if (!m_bShowing)
            {
                m_bShowing = true;
                Show();
                TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);

                // The storyboard is looked up only once, so its Completed handler is attached only
                // once and is not added again on later shows.
                if (m_showAnimation == null)
                {
                    m_showAnimation = (Storyboard)this.FindResource("show");
                    if (m_showAnimation != null)
                    {
                        m_showAnimation.Completed += delegate
                        {
                            // After the fade-in, the first queued message starts the marquee
                            // chain; an empty queue fades the window straight out again.
                            if (m_messageList.Count > 0)
                            {
                                m_lastMessage.clear();
                                ShowMessage(m_messageList[0]);
                            }
                            else
                            {
                                HideWindowAnimtaion();
                            }
                        };
                    }
                }

                if (m_showAnimation != null)
                {
                    m_showAnimation.Begin();
                }
            }
        }

        public void HideWindowAnimtaion()
        {
            TopBarFunctions.LOG("TopStatusBar::HideWindowAnimtaion", Log.MsgType.Information);
            // Stopping the timer first keeps a pending tick from starting a second hide. Clearing
            // the queue means messages still waiting when the bar hides are not shown.
            m_timer.Stop();
            m_messageList.Clear();
            m_lastMessage.clear();

            if (m_hideAnimation == null)
            {
                m_hideAnimation = (Storyboard)this.FindResource("hide");
                if (m_hideAnimation != null)
                {
                    m_hideAnimation.Completed += delegate
                    {
                        // m_bShowing stays true until the fade ends, so a ShowWindowAnimtaion call
                        // during the fade does not reopen the window; the message it queued is
                        // shown once the fade has ended.
                        Hide();
                        m_bShowing = false;

                        //resume the breath
                        if (!m_bClicked)
                        {
                            if (App.twb != null)
                            {
                                App.twb.BeginTopbarBreath();
                            }
                        }

                        // Messages queued during the fade arrived after the queue was cleared, so
                        // the window is faded in again for them.
                        if (m_messageList.Count > 0)
                        {
                            ShowWindowAnimtaion();
                        }
                    };
                }
            }

            if (m_hideAnimation != null)
            {
                m_hideAnimation.Begin();
            }
        }

        public bool Showing()
        {
            return m_bShowing;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenDetailWindow();
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            TopBarFunctions.LOG("TopStatusBar::Window_MouseEnter", Log.MsgType.Information);
            // While the pointer is over the bar the timer stays stopped, so the bar stays open.
            m_timer.Stop();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            TopBarFunctions.LOG("TopStatusBar::Window_MouseLeave", Log.MsgType.Information);
            // Leaving during a marquee does not start the timer; MarqueeAnimitaionFinished starts
            // it once the queue drains.
            if (!m_bRunning)
            {
                m_timer.Start();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("TopStatusBar::Window_Loaded", Log.MsgType.Information);
        }

        private void ShowMessage(tagMessageData message)
        {
            TopBarFunctions.LOG("TopStatusBar::ShowMessage", Log.MsgType.Information);
            m_bClicked = false;
            
            m_currentMessageDataIndex = 0;
            m_bRunning = true;
            // If the icon fails to load, the error is ignored and the previously shown image
            // stays.
            if (message.iconUrl != null && message.iconUrl.Length > 0)
            {
                try
                {
                    AppImg.Source = TopBarFunctions.CacheImage(message.iconUrl);
                }
                catch (Exception)
                {

                }
            }

            // Content is preferred and the phone number is the fallback; line breaks are removed
            // so the marquee runs on one line, e.g. "Hi\r\nthere" becomes "Hithere".
            String msg = message.messageContent != null ? message.messageContent : message.phonenumber;
            if (msg != null)
            {
                msg = msg.Replace("\r\n", string.Empty);
                msg = msg.Replace("\n", string.Empty);
                msg = msg.Replace("\r", string.Empty);

                AppMessage.TextContent = msg;
                AppMessage.MarqueeFinishedDelegate = new MarqueeControl.MarqueeFinished(MarqueeAnimitaionFinished);
                AppMessage.ShowMarquee(1, false, FillBehavior.HoldEnd);
            }
            else
            {
                // With no text to show, the queue advances at once, as if the marquee had
                // finished.
                MarqueeAnimitaionFinished();
            }
        }

        private void MarqueeAnimitaionFinished()
        {
            TopBarFunctions.LOG("TopStatusBar::MarqueeAnimitaionFinished", Log.MsgType.Information);
            m_currentMessageDataIndex = -1;
            // With queue [A, B]: after A, the count is 2, so A is removed and B is shown; after B,
            // the count is 1, so B becomes m_lastMessage, is removed, and the hide timer starts.
            if (m_messageList.Count == 1)
            {
                m_lastMessage = m_messageList[0];
            }
            if (m_messageList.Count > 0)
            {
                m_messageList.RemoveAt(0);
            }

            if (m_messageList.Count > 0)
            {
                ShowMessage(m_messageList[0]);
            }
            else
            {
                m_bRunning = false;
                m_timer.Start();
            }
        }

        private void Window_CLosed(object sender, EventArgs e)
        {
            if (m_dataManager != null)
            {
                m_dataManager.AddMessageHandler -= new DataManager.AddMessageEventHandler(DataChange_NewMessage);
                m_dataManager.UpdateMessageHandler -= new DataManager.UpdateMessageEventHandler(DataChange_UpdateMessage);
            }
        }

        private void MessagePanel_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            m_bClicked = true;
            
            HideWindowAnimtaion();
        }

        private void OpenDetailWindow()
        {
            tagMessageData message = new tagMessageData();
            m_bClicked = true;
            
            message.clear();
            // The scrolling message wins while the index is valid; otherwise the last finished
            // message is used; if both are empty, nothing opens and the bar stays.
            if (m_currentMessageDataIndex >= 0 && m_currentMessageDataIndex < m_messageList.Count)
            {
                message = m_messageList[m_currentMessageDataIndex];

            }
            else if (!m_lastMessage.IsNull())
            {
                message = m_lastMessage;
            }
            if (!message.IsNull())
            {
                // The bar is faded out, and its queue cleared, before the detail view for the
                // chosen message opens.
                HideWindowAnimtaion();
                if (message.IsSMS())
                {
                    ReplyWindow window = new ReplyWindow(message);
                    window.Show();
                }
                else if (message.IsURLNotification())
                {
                    Uri contentUri;
                    // Only absolute http or https addresses are opened in the default handler; any
                    // other content URL does nothing.
                    if (message.contentUrl != null && message.contentUrl.Length > 0
                        && Uri.TryCreate(message.contentUrl, UriKind.Absolute, out contentUri)
                        && (contentUri.Scheme == Uri.UriSchemeHttp || contentUri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(contentUri.AbsoluteUri);
                    }
                }
                else if (message.IsNotification())
                {
                    // Message types matching none of these branches are ignored after the bar
                    // hides.
                    NotificationDetailWindow notificationDetailWindow = new NotificationDetailWindow(message);
                    notificationDetailWindow.Show();
                }
            }
        }

        int m_doubleClickTime;

        int m_ctrlKeyClickTimes;

        UserActivityHook m_keyboardHook;
        /// <summary>
        /// Creates the keyboard hook only once and routes its key releases to HookManager_KeyUp;
        /// any exception is swallowed, so the bar still works without the Ctrl shortcut.
        /// </summary>
        private void SetHook()
        {
            try
            {
                TopBarFunctions.LOG("TopStatusBar::SetHook", Log.MsgType.Information);
                if (m_keyboardHook == null)
                {
                    m_keyboardHook = new UserActivityHook(false, false);//建立一个完全hook
                    m_keyboardHook.KeyUp += new System.Windows.Forms.KeyEventHandler(HookManager_KeyUp);//挂钩事件
                    m_keyboardHook.Start(false, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The field is cleared in finally even if Stop throws, so a later SetHook always builds a
        /// new hook.
        /// </summary>
        private void UnHook()
        {
            try
            {
                TopBarFunctions.LOG("TopStatusBar::UnHook", Log.MsgType.Information);
                if (m_keyboardHook != null)
                {
                    m_keyboardHook.Stop();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                m_keyboardHook = null;
            }
        }

        /// <summary>
        /// Time of the first Ctrl release in a pair, compared against the second release.
        /// </summary>
        DateTime m_dtFirstClick;
        // 键盘攔截
        public void HookManager_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                // Ctrl releases while the bar is not showing are ignored and do not advance the
                // pair counter.
                if (Showing())
                {
                    if (e.KeyValue == NativeMethodsCall.VK_LCONTROL || e.KeyValue == NativeMethodsCall.VK_RCONTROL)
                    {
                        // The first release starts a pair; the second always resets the counter.
                        // With a 500 ms double-click time, a second release at 320 ms opens the
                        // detail window, while one at 700 ms does nothing and the next release
                        // starts a new pair.
                        if (m_ctrlKeyClickTimes == 0)
                        {
                            m_ctrlKeyClickTimes++;
                            m_dtFirstClick = DateTime.Now;
                        }
                        else if (m_ctrlKeyClickTimes == 1)
                        {
                            m_ctrlKeyClickTimes = 0;

                            TimeSpan span = DateTime.Now.Subtract(m_dtFirstClick);
                            double dMilliseconds = span.TotalMilliseconds;
                            if (dMilliseconds <= m_doubleClickTime)
                            {
                                OpenDetailWindow();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
