/*
 * Shows the message list as a drop-down window: a header plus one animated MessageListItem per
 * DataManager message, with the newest at the top and the window sized for at most five slots.
 * DataManager add and remove events are queued only while the list is showing. A background thread
 * hands them to the UI thread as AddItem or DeleteItem once ListItemLoaded has set m_bShowed, and
 * ShowListView clears that flag again on every show. m_bShowing runs from ShowListView until the
 * hide completes, while m_bShowed is true only from the last item loading until a hide starts. A
 * global mouse hook and the Deactivated event hide the list when the user clicks or moves focus
 * outside it, and closing the window unsubscribes from DataManager and joins the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using IxneRix.Log;

namespace IxneRix
{
    /// <summary>
    /// MessageListView.xaml 的交互逻辑
    /// </summary>
    public partial class MessageListView : Window
    {
        /// <summary>
        /// Top offset of list slot 0 inside ListItems; slot n is animated to ITEM_BEGIN_POS + n ×
        /// (item height + ITEM_INTER), and ListItems.Height is rebuilt starting from this value.
        /// </summary>
        private const int ITEM_BEGIN_POS = 94;
        private const int ITEM_INTER = 0;
        /// <summary>
        /// Number of slots the window height makes room for; items at this index or later do not
        /// slide in, and they grow ListItems as they load.
        /// </summary>
        private const int MAX_ITEMS = 5;

        /// <summary>
        /// Panel Z orders: the header panel draws above the item panel, the no-data placeholder
        /// sits one below the header, and ordinary items are numbered around ITEM_ZINDEX.
        /// </summary>
        private const int HEADERPANEL_ZINDEX = 999999;
        private const int ITEMLISTPANEL_ZINDEX = 999998;
        private const int HEADER_ZINDEX = 90000;
        private const int ITEM_ZINDEX = 50000;

        /// <summary>
        /// Per-slot stagger for the opening animation: slot n adds (n+1) × DURATION_INCRESE seconds
        /// to its duration and starts after (n+1) × BEGINTIME_INCRESE seconds.
        /// </summary>
        private const double DURATION_INCRESE = 0.043;
        private const double BEGINTIME_INCRESE = 0.085;

        /// <summary>
        /// A pending list change, recorded by a DataManager handler and applied later on the UI
        /// thread by DoChangeThread.
        /// </summary>
        private struct ItemEventObj
        {
            public int itemIndex;
            /// <summary>
            /// Set only for adds; removes carry just itemIndex.
            /// </summary>
            public int dataIndex;
            public int changeType; //0 add, 1 remove
        }

        /// <summary>
        /// Z-order counters: upIndex rises for each item inserted at the top while showing, and
        /// downIndex falls for each item appended while the list is built, so an item nearer the
        /// top draws over the ones below it while they slide.
        /// </summary>
        private struct Item_ZIndex
        {
            public int upIndex;
            public int downIndex;
        }

        private DataManager m_dataManager;
        private Item_ZIndex m_itemZIndex = new Item_ZIndex();
        /// <summary>
        /// True from ShowListView until the hide has finished; while it is set, DataManager changes
        /// are queued and another ShowListView call returns early.
        /// </summary>
        private bool m_bShowing;
        /// <summary>
        /// True only after the last item or the placeholder has loaded and until a hide starts;
        /// DoChangeThread waits for it, and both mouse handlers ignore clicks without it.
        /// </summary>
        public bool m_bShowed;

        /// <summary>
        /// Heights measured once in Window_Loaded from throwaway controls and used in all size
        /// arithmetic.
        /// </summary>
        private double m_itemHeight;
        private double m_headerHeight;
        private double m_noDataItemHeight;

        /// <summary>
        /// Global mouse hook created by SetHook; UnHook sets it to null so SetHook builds a new one
        /// on the next show.
        /// </summary>
        private UserActivityHook m_mouseHook;

        /// <summary>
        /// Hide storyboard, loaded on the first animated hide and then kept, so its Completed
        /// handler is attached only once.
        /// </summary>
        private Storyboard m_hideAnimation;

        /// <summary>
        /// Filled by the DataManager handlers and drained by DoChangeThread; ShowListView swaps in
        /// an empty queue.
        /// </summary>
        ConcurrentQueue<ItemEventObj> m_itemEventQueue = new ConcurrentQueue<ItemEventObj>();
        Thread m_itemChangeThread;
        /// <summary>
        /// Volatile so the worker sees the false that MessageListWindow_Closed writes on the UI
        /// thread.
        /// </summary>
        private volatile bool m_bRun = true;

        /// <summary>
        /// Subscribes to DataManager and then starts the worker; MessageListWindow_Closed undoes
        /// both and joins the thread.
        /// </summary>
        public MessageListView(DataManager dataManager)
        {
            TopBarFunctions.LOG("MessageListView::construct", Log.MsgType.Information);

            InitializeComponent();

            m_dataManager = dataManager;
            m_dataManager.AddMessageHandler += DataChange_AddMessage;
            m_dataManager.UpdateMessageHandler += DataChange_UpdateMessage;
            m_dataManager.RemoveMessageHandler += DataChange_RemoveMessage;

            m_itemChangeThread = new Thread(DoChangeThread);
            m_itemChangeThread.Start();
        }

        /// <summary>
        /// Mouse hook callback: releasing the left button outside the window hides the list with
        /// animation, but only once m_bShowed is set, so clicks during the opening animation are
        /// ignored.
        /// </summary>
        public void HookManager_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && m_bShowed)
            {
                if (!PointInList(new Point(e.Location.X, e.Location.Y)))
                {
                    TopBarFunctions.LOG("MessageListView::HookManager_MouseUp", Log.MsgType.Information);
                    HideListView(true);
                }
            }
        }

        /// <summary>
        /// Queued as list slot 0 with the last data index taken as the new message. When the list
        /// is hidden the change is dropped, since ShowListView rebuilds the list from the data.
        /// </summary>
        public void DataChange_AddMessage(ref tagMessageData message, bool bQuiet)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::DataChange_AddMessage", Log.MsgType.Information);

                if (Showing())
                {
                    ItemEventObj item = new ItemEventObj();
                    item.itemIndex = 0;
                    item.dataIndex = m_dataManager.MessageCount() - 1;
                    item.changeType = 0;

                    m_itemEventQueue.Enqueue(item);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only forwards to UpdateItem, which writes a log entry; no list item changes here.
        /// </summary>
        public void DataChange_UpdateMessage(ref tagMessageData message)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::DataChange_UpdateMessage", Log.MsgType.Information);

                if (Showing())
                {
                    UpdateItem();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// index is a data index. bRemove true makes DataIndexToListIndex add one to MessageCount,
        /// which matches a DataManager that has already dropped this message.
        /// </summary>
        public void DataChange_RemoveMessage(int index)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::DataChange_RemoveMessage", Log.MsgType.Information);

                if (Showing())
                {
                    int itemIndex = DataIndexToListIndex(index, true);

                    ItemEventObj item = new ItemEventObj();
                    item.itemIndex = itemIndex;
                    item.changeType = 1;

                    m_itemEventQueue.Enqueue(item);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Rebuilds the list from scratch on every show: clears old children, sizes the window,
        /// adds the header, then adds either the placeholder or one item per message.
        /// </summary>
        public void ShowListView()
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::ShowListView", Log.MsgType.Information);

                // A show while the list is open or still fading out is ignored, because m_bShowing
                // stays true until the hide completes.
                if (m_bShowing)
                {
                    TopBarFunctions.LOG("MessageListView::ShowListView list is showing", Log.MsgType.Warning);
                    return;
                }

                TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);
                m_bShowing = true;
                // Cleared so the worker and the mouse handlers stay idle until ListItemLoaded sees
                // the last item load.
                m_bShowed = false;

                Show();

                // UnHook sets the field to null and SetHook only builds a hook when the field is
                // null, so this pair installs a new hook.
                UnHook();
                SetHook();

                Storyboard showAnimation = (Storyboard)FindResource("Show");
                if (showAnimation != null)
                {
                    showAnimation.Begin();
                }

                ListScrollView.ScrollToTop();

                // The non-animated clear also sets Height and ListItems.Height to zero;
                // CalculateWindowHeight sets them again below.
                RemoveAllChild(false);
                // Changes queued while the last list faded out are already in the data.
                m_itemEventQueue = new ConcurrentQueue<ItemEventObj>();

                CalculateWindowHeight();

                // Both Z counters restart at ITEM_ZINDEX for the new list.
                m_itemZIndex.upIndex = m_itemZIndex.downIndex = ITEM_ZINDEX;

                CreateListHeader();

                if (m_dataManager.MessageCount() == 0)
                {
                    CreateNoDataListItem();
                }
                else
                {
                    // Walks from the newest message down to data index 0, so slots are appended in
                    // order 0, 1, 2…; with 3 messages, data index 2 becomes slot 0 and data index
                    // 0 becomes slot 2.
                    for (int i = m_dataManager.MessageCount() - 1; i >= 0; i--)
                    {
                        int itemIndex = DataIndexToListIndex(i, false);

                        CreateListItem(itemIndex, i, false);
                    }
                }
            }
            catch (Exception)
            {
                // On failure both flags are cleared so that a later show is not blocked by the
                // m_bShowing check.
                m_bShowing = false;
                m_bShowed = false;
            }
        }

        /// <summary>
        /// m_bShowed is cleared first so the worker and the mouse handlers stop acting at once;
        /// m_bShowing stays set until the list is gone, cleared by the storyboard's Completed
        /// handler when animated or directly otherwise.
        /// </summary>
        public void HideListView(bool bAnimation)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::HideListView", Log.MsgType.Information);

                m_bShowed = false;

                if (bAnimation)
                {
                    if (m_hideAnimation == null)
                    {
                        m_hideAnimation = (Storyboard)FindResource("Hide");
                        if (m_hideAnimation != null)
                        {
                            // Runs after each Begin of the cached storyboard: clears the list,
                            // hides the window and shows the top hide bar again.
                            m_hideAnimation.Completed += delegate(object a, EventArgs b)
                            {
                                RemoveAllChild(false);
                                Hide();

                                if (App.twb != null)
                                {
                                    App.twb.ShowTopHideBar();
                                }

                                m_bShowing = false;
                                m_bShowed = false;
                            };
                        }
                    }

                    if (m_hideAnimation != null)
                    {
                        m_hideAnimation.Begin();
                    }
                }
                else
                {
                    RemoveAllChild(false);
                    Hide();

                    if (App.twb != null)
                    {
                        App.twb.ShowTopHideBar();
                    }

                    m_bShowing = false;
                    m_bShowed = false;
                }
            }
            catch (Exception)
            {
                m_bShowing = false;
                m_bShowed = false;
            }
        }

        public bool Showing()
        {
            return m_bShowing;
        }

        /// <summary>
        /// Called from the header. Deletes the notification for every message and every SMS
        /// notification, removes the SMS notifications from DataManager, then runs the animated
        /// clear.
        /// </summary>
        public void DeleteAllItem()
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::DeleteAllItem", Log.MsgType.Information);

                for (int i=0; i<m_dataManager.MessageCount(); i++)
                {
                    tagMessageData? message = m_dataManager.GetMessage(i);
                    if (message != null)
                    {
                        TopBarFunctions.DeleteNotification(message.Value);
                    }
                }

                for (int i = 0; i < m_dataManager.SMSNtfCount(); i++)
                {
                    tagMessageData? message = m_dataManager.GetSMSNtfMessage(i);
                    if (message != null)
                    {
                        TopBarFunctions.DeleteNotification(message.Value);
                    }
                }

                m_dataManager.RemoverAllSmsNtf();

                RemoveAllChild(true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Divides the screen point by the factors from CalculateDpiFactors before comparing it
        /// with Left, Top, Width and Height; with a factor of 1.5, a hook point at x = 300 is
        /// tested as 200. Points on the edges count as inside.
        /// </summary>
        public bool PointInList(Point pt)
        {
            TopBarFunctions.LOG("MessageListView::PointInList", Log.MsgType.Information);

            Matrix dpiMatrix = TopBarFunctions.CalculateDpiFactors();
            pt.X = pt.X / dpiMatrix.M11;
            pt.Y = pt.Y / dpiMatrix.M22;

            return (pt.X >= Left && pt.X <= (Left + Width) && pt.Y >= Top && pt.Y <= (Top + Height));
        }

        /// <summary>
        /// Called by an item when it becomes selected; unselects every other MessageListItem, so
        /// only the item at index keeps its selection.
        /// </summary>
        private void SelectedChange(int index)
        {
            TopBarFunctions.LOG("MessageListView::SelectedChange", Log.MsgType.Information);

            for (int i = 0; i < ListItems.Children.Count; i++)
            {
                if (i != index)
                {
                    MessageListItem item = ListItems.Children[i] as MessageListItem;
                    if (item != null)
                    {
                        item.UnSelect();
                    }
                }
            }
        }

        //移除列表项。
        private void DeleteItem(object item, bool delSameKind)
        {
            // Item delegate: removes the item's message from DataManager, through RemoveAppMessage
            // when delSameKind is set and RemoveMessage otherwise. The control itself stays in
            // ListItems here.
            try
            {
                TopBarFunctions.LOG("MessageListView::DeleteItem by object", Log.MsgType.Information);

                MessageListItem messageItem = item as MessageListItem;
                if (messageItem != null)
                {
                    tagMessageData message = messageItem.Message;
                    if (delSameKind)
                    {
                        m_dataManager.RemoveAppMessage(ref message);
                    }
                    else
                    {
                        m_dataManager.RemoveMessage(ref message);
                    }                    
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Applied on the UI thread from the queue: shrinks ListItems by one slot, slides every
        /// later item up one slot over 0.3 s with no delay, then removes the control. With 40 px
        /// items, slot 3 moves from 214 to 174. The list hides once no child is left.
        /// </summary>
        private void DeleteItem(int index)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::DeleteItem by index", Log.MsgType.Information);

                if (index >= 0 && index < ListItems.Children.Count)
                {
                    MessageListItem messageItem = ListItems.Children[index] as MessageListItem;
                    if (messageItem != null)
                    {
                        ReCalculateListHeight(false);

                        for (int i = index + 1; i < ListItems.Children.Count; i++)
                        {
                            MessageListItem item = ListItems.Children[i] as MessageListItem;
                            // IsMoveItemUp makes ListItemLoaded skip its height growth for this
                            // item.
                            item.IsMoveItemUp = true;
                            item.Index -= 1;
                            item.Animation.AnimationFrom = item.Animation.AnimationTo;
                            item.Animation.AnimationTo = item.Animation.AnimationTo - (item.Height + ITEM_INTER);
                            item.Animation.AnimationBeginTime = 0;
                            item.Animation.AnimationDuration = 0.3;

                            item.ShowAnimation();
                        }

                        RemoveChild(messageItem);
                    }

                    if (ListItems.Children.Count == 0)
                    {
                        HideListView(true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the no-data placeholder when it is the only child and resets the sizes, grows
        /// ListItems by one slot, shifts every existing item down one slot and one index, then
        /// inserts the new item at itemIndex, which is 0 for queued adds.
        /// </summary>
        private void AddItem(int itemIndex, int dataIndex)
        {
            TopBarFunctions.LOG("MessageListView::AddItem", Log.MsgType.Information);

            if (Showing())
            {
                if (ListItems.Children.Count == 1)
                {
                    MessageListItem item = ListItems.Children[0] as MessageListItem;
                    if (item != null && item.NoData)
                    {
                        ListItems.Children.RemoveAt(0);
                        CalculateWindowHeight();
                        ListItems.Height = ITEM_BEGIN_POS;
                    }
                }

                // ReCalculateListHeight also resets the window height from the current message
                // count, capped at MAX_ITEMS.
                ReCalculateListHeight(true);

                for (int i = 0; i < ListItems.Children.Count; i++)
                {
                    MessageListItem item = ListItems.Children[i] as MessageListItem;
                    if (item != null)
                    {
                        item.Index += 1;
                        item.IsMoveItemDown = true;
                        item.Animation.AnimationFrom = item.Animation.AnimationTo;
                        item.Animation.AnimationTo = item.Animation.AnimationTo + (item.Height + ITEM_INTER);
                        item.ShowAnimation();
                    }
                }

                CreateListItem(itemIndex, dataIndex, true);
            }
        }

        private void UpdateItem()
        {
            TopBarFunctions.LOG("MessageListView::UpdateItem", Log.MsgType.Information);
        }


        /// <summary>
        /// The header panel holds at most one header; when one is already there, the new instance
        /// is returned without being added or wired.
        /// </summary>
        private MessageListHeader CreateListHeader()
        {
            TopBarFunctions.LOG("MessageListView::CreateListHeader", Log.MsgType.Information);

            MessageListHeader listHeader = new MessageListHeader(m_dataManager);
            if (ListHeader.Children.Count == 0)
            {
                ListHeader.Children.Add(listHeader);

                listHeader.HideListViewDelegate = HideListView;
                listHeader.DeleteAllItemDelegate = DeleteAllItem;

                Panel.SetZIndex(listHeader, HEADER_ZINDEX);
            }

            return listHeader;
        }

        /// <summary>
        /// Placeholder for an empty list. Its ItemLoadedDelegate lets ListItemLoaded set m_bShowed,
        /// which an empty list needs before queued changes run. It is drawn just under the header.
        /// </summary>
        private MessageListItem CreateNoDataListItem()
        {
            TopBarFunctions.LOG("MessageListView::CreateNoDataListItem", Log.MsgType.Information);

            MessageListItem messageItem = new MessageListItem(null);
            messageItem.NoData = true;
            messageItem.Animation.AnimationTo = 74;
            messageItem.ItemLoadedDelegate = ListItemLoaded;

            ListItems.Children.Add(messageItem);
            Panel.SetZIndex(messageItem, HEADER_ZINDEX - 1);

            return messageItem;
        }


        /// <summary>
        /// Slot position and stagger come from itemIndex: slot 2 ends at 94 + 2 × item height,
        /// starts after 0.255 s and lasts 0.129 s longer than the control's default. bNewData
        /// inserts at itemIndex above all other items, otherwise the item is appended below the
        /// ones added before it. If GetMessage returns null the control is returned but never
        /// added; on an exception the result is null.
        /// </summary>
        private MessageListItem CreateListItem(int itemIndex, int dataIndex, bool bNewData)
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::CreateListItem", Log.MsgType.Information);

                MessageListItem messageItem = new MessageListItem(m_dataManager);
                messageItem.Index = itemIndex;

                messageItem.Animation.AnimationTo = ITEM_BEGIN_POS + messageItem.Index * (messageItem.Height + ITEM_INTER);
                messageItem.Animation.AnimationDuration += (messageItem.Index + 1) * DURATION_INCRESE;
                messageItem.Animation.AnimationBeginTime = (messageItem.Index + 1) * BEGINTIME_INCRESE;

                // Slots from MAX_ITEMS on start at their final position, so they appear in place
                // over a fixed 0.215 s instead of sliding.
                if (itemIndex >= MAX_ITEMS)
                {
                    messageItem.Animation.AnimationFrom = messageItem.Animation.AnimationTo;
                    messageItem.Animation.AnimationDuration = DURATION_INCRESE * MAX_ITEMS;
                }

                tagMessageData? message = m_dataManager.GetMessage(dataIndex);
                if (message != null)
                {
                    messageItem.Message = message.Value;

                    messageItem.SelectedChangeDelegate = SelectedChange;
                    messageItem.DeleteItemDelegate = DeleteItem;
                    messageItem.HideListViewDelegate = HideListView;
                    messageItem.ItemLoadedDelegate = ListItemLoaded;

                    if (bNewData)
                    {
                        Panel.SetZIndex(messageItem, ++m_itemZIndex.upIndex);
                        ListItems.Children.Insert(itemIndex, messageItem);
                    }
                    else
                    {
                        Panel.SetZIndex(messageItem, m_itemZIndex.downIndex);
                        --m_itemZIndex.downIndex;

                        ListItems.Children.Add(messageItem);
                    }
                }

                return messageItem;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reverses the order so the newest message is slot 0: slot = |dataIndex − count + 1|. With
        /// 4 messages, data index 3 maps to 0 and 0 maps to 3. On removal, count is MessageCount +
        /// 1, so after a drop to 3 messages, data index 0 gives |0 − 4 + 1| = 3.
        /// </summary>
        private int DataIndexToListIndex(int dataIndex, bool bRemove)
        {
            TopBarFunctions.LOG("MessageListView::DataIndexToListIndex", Log.MsgType.Information);

            int count = bRemove ? m_dataManager.MessageCount() + 1 : m_dataManager.MessageCount();
            return (Math.Abs(dataIndex - count + 1));
        }

        /// <summary>
        /// Same reversal measured against the current child count; with 4 children, slot 1 maps to
        /// data index 2.
        /// </summary>
        private int ListIndexToDataIndex(int itemIndex)
        {
            TopBarFunctions.LOG("MessageListView::ListIndexToDataIndex", Log.MsgType.Information);

            return (Math.Abs(itemIndex - ListItems.Children.Count + 1));
        }

        /// <summary>
        /// When the last slot or the placeholder loads, the list counts as fully shown: queued
        /// changes are released to DoChangeThread and the top bar's breathing effect stops.
        /// </summary>
        private void ListItemLoaded(object item)
        {
            TopBarFunctions.LOG("MessageListView::ListItemLoaded", Log.MsgType.Information);

            MessageListItem messageItem = item as MessageListItem;
            if (messageItem != null && Showing())
            {
                if (messageItem.Index == ListItems.Children.Count - 1 || messageItem.NoData)
                {
                    m_bShowed = true;

                    if (App.twb != null)
                    {
                        App.twb.StopTopbarBreath();
                    }
                }

                // CalculateWindowHeight does not count slots past MAX_ITEMS, so ListItems grows by
                // one slot as each of them loads; moving items are skipped because AddItem and
                // DeleteItem already adjusted the height for them.
                if (messageItem.Index >= MAX_ITEMS && !messageItem.IsMoveItemUp && !messageItem.IsMoveItemDown)
                {
                    ListItems.Height += messageItem.Height + ITEM_INTER;
                    TopBarFunctions.LOG("MessageListView::ListItemLoaded ListItems height:" + ListItems.Height.ToString(),
                                         Log.MsgType.Information);
                    
                }
            }
        }

        /// <summary>
        /// Installs the global hook only when none exists and routes its mouse events to
        /// HookManager_MouseUp.
        /// </summary>
        private void SetHook()
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::SetHook", Log.MsgType.Information);
                if (m_mouseHook == null)
                {
                    m_mouseHook = new UserActivityHook(false, false);

                    m_mouseHook.OnMouseActivity +=
                        new System.Windows.Forms.MouseEventHandler(HookManager_MouseUp);

                    m_mouseHook.Start(true, false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops the hook and clears the field even when Stop throws.
        /// </summary>
        private void UnHook()
        {
            try
            {
                TopBarFunctions.LOG("MessageListView::UnHook", Log.MsgType.Information);
                if (m_mouseHook != null)
                {
                    m_mouseHook.Stop();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_mouseHook = null;
            }
        }

        /// <summary>
        /// Sets the window and ListItems heights from scratch. An empty list gets the placeholder
        /// height, plus 10 on the window; otherwise up to MAX_ITEMS slots are counted. With 7
        /// messages and 40 px items, the window is header + 200 and ListItems is 94 + 200.
        /// </summary>
        private void CalculateWindowHeight()
        {
            TopBarFunctions.LOG("MessageListView::CalculateWindowHeight", Log.MsgType.Information);

            this.Height = m_headerHeight;
            ListItems.Height = ITEM_BEGIN_POS;

            if (m_dataManager.MessageCount() == 0)
            {
                this.Height += m_noDataItemHeight + 10;
                ListItems.Height += m_noDataItemHeight;
            }
            else
            {
                int maxItemCount = m_dataManager.MessageCount() > MAX_ITEMS ? MAX_ITEMS : m_dataManager.MessageCount();
                this.Height += (maxItemCount * (m_itemHeight + ITEM_INTER));
                ListItems.Height += (maxItemCount * (m_itemHeight + ITEM_INTER));
            }
        }

        /// <summary>
        /// Moves ListItems up or down by one slot from its current value, then recomputes the
        /// window height.
        /// </summary>
        private void ReCalculateListHeight(bool bAdd)
        {
            int dir = bAdd ? 1 : -1;
            TopBarFunctions.LOG("MessageListView::ReCalculateListHeight : " + dir.ToString(),
                            Log.MsgType.Information);

            ListItems.Height = ListItems.Height + dir * (m_itemHeight + ITEM_INTER);
            TopBarFunctions.LOG("MessageListView::ReCalculateListHeight ListItems Height: " + ListItems.Height.ToString(),
                            Log.MsgType.Information);

            ReCalculateWindowHeight();
        }

        /// <summary>
        /// Uses the DataManager count at the moment of the call, so the result depends on whether
        /// the data already reflects the change being shown.
        /// </summary>
        private void ReCalculateWindowHeight()
        {
            TopBarFunctions.LOG("MessageListView::ReCalculateWindowHeight", Log.MsgType.Information);

            int maxItemCount = m_dataManager.MessageCount() > MAX_ITEMS ?
                               MAX_ITEMS :
                               m_dataManager.MessageCount();
            this.Height = m_headerHeight + maxItemCount * (m_itemHeight + ITEM_INTER);
        }

        private void RemoveChild(UserControl child)
        {
            TopBarFunctions.LOG("MessageListView::RemoveChild", Log.MsgType.Information);

            ListItems.Children.Remove(child);
        }

        /// <summary>
        /// Without animation, calls Clear on the header and on each item, empties both panels and
        /// sets the heights to zero. With animation, non-placeholder items in the first MAX_ITEMS
        /// slots are destroyed starting from the bottom slot, each 0.1 s after the previous one,
        /// and items beyond those slots are removed from DataManager instead.
        /// </summary>
        private void RemoveAllChild(bool bAnimation)
        {
            TopBarFunctions.LOG("MessageListView::RemoveAllChild", Log.MsgType.Information);

            if (!bAnimation)
            {
                if (ListHeader.Children.Count > 0)
                {
                    MessageListHeader header = ListHeader.Children[0] as MessageListHeader;
                    if (header != null)
                    {
                        header.Clear();
                    }

                    ListHeader.Children.Clear();
                }

                for (int i = ListItems.Children.Count - 1; i >= 0; i--)
                {
                    MessageListItem item = ListItems.Children[i] as MessageListItem;
                    if (item != null)
                    {
                        item.Clear();
                    }
                }

                ListItems.Children.Clear();

                Height = ListItems.Height = 0;
            }
            else
            {
                double animationBegin = 0;

                for (int i = ListItems.Children.Count - 1; i >= 0; i--)
                {
                    MessageListItem item = ListItems.Children[i] as MessageListItem;
                    if (item != null)
                    {
                        if (i < MAX_ITEMS)
                        {
                            if (!item.NoData)
                            {
                                item.Destory(animationBegin);
                                animationBegin += 0.1;
                            }
                        }
                        else
                        {
                            DeleteItem(item, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measures the header, item and placeholder heights from unattached controls before the
        /// first ShowListView, which needs them for sizing, and stacks the header panel above the
        /// item panel.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TopBarFunctions.LOG("MessageListView::Window_Loaded", Log.MsgType.Information);

            MessageListHeader header = new MessageListHeader(null);
            MessageListItem item = new MessageListItem(null);

            m_headerHeight = header.Height;
            m_itemHeight = item.Height;
            m_noDataItemHeight = item.NoMessageControlHeight();

            Panel.SetZIndex(ListHeader, HEADERPANEL_ZINDEX);
            Panel.SetZIndex(ListItems, ITEMLISTPANEL_ZINDEX);

            TopBarFunctions.AdjustPositionByHideBarLeft(this, TopBarManager.LeftOfHideBar);
            Left += 6;

            ShowListView();
        }

        /// <summary>
        /// Unhooks and unsubscribes so no new changes arrive, then clears m_bRun and joins the
        /// worker, which leaves its loop after the current 10 ms poll.
        /// </summary>
        private void MessageListWindow_Closed(object sender, EventArgs e)
        {
            TopBarFunctions.LOG("MessageListView::MessageListWindow_Closed", Log.MsgType.Information);
            UnHook();

            if (m_dataManager != null)
            {
                m_dataManager.AddMessageHandler -= DataChange_AddMessage;
                m_dataManager.UpdateMessageHandler -= DataChange_UpdateMessage;
                m_dataManager.RemoveMessageHandler -= DataChange_RemoveMessage;
            }

            m_bRun = false;
            m_itemChangeThread.Join();
        }

        /// <summary>
        /// Losing focus hides the list only when it is fully shown and the cursor is outside it,
        /// using the same DPI-scaled test as the hook.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (m_bShowed)
                {
                    Point pt = TopBarFunctions.GetMousePosition();
                    if (!PointInList(pt))
                    {
                        TopBarFunctions.LOG("MessageListView::Window_Deactivated", Log.MsgType.Information);
                        HideListView(true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            TopBarFunctions.LOG("MessageListView::Window_Activated", Log.MsgType.Information);
        }

        /// <summary>
        /// The worker polls every 10 ms and applies queued changes only once m_bShowed is set. This
        /// way adds and removes that arrive during the opening animation wait until the last item
        /// has loaded. Dispatcher.BeginInvoke queues each change for the UI thread, which runs them
        /// in queue order; the worker never waits on the UI thread, so closing can join it.
        /// </summary>
        private void DoChangeThread()
        {
            while (m_bRun == true)
            {
                if (m_bShowed==true && m_itemEventQueue.Count > 0)
                {
                    // item is declared inside the loop body, so each posted lambda captures its
                    // own copy of this change.
                    ItemEventObj item = new ItemEventObj();
                    // Count > 0 above only avoids the call on an empty queue; TryDequeue is the
                    // one place where entries are taken out.
                    if (m_itemEventQueue.TryDequeue(out item))
                    {
                        if (item.changeType == 0)
                        {
                            this.Dispatcher.BeginInvoke(new Action(()=>
                            {
                                AddItem(item.itemIndex, item.dataIndex);
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(()=>
                            {
                                DeleteItem(item.itemIndex);
                            }));
                        }
                    }
                }

                Thread.Sleep(10);
            }
        }
    }
}
