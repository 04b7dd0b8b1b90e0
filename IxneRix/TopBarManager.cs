/*
 * Keeps the desktop top bar: a small draggable hide bar, a longer status bar, a message list and a
 * network warning window, all fed from one DataManager created in the constructor. Callers push
 * phone info, connection status, messages, file-manager and update flags through the public
 * methods, which forward to that DataManager and mostly log any exception. ShowTopbar first runs
 * DestoryTopbar, then rebuilds the windows and subscribes to the DataManager's connection-status
 * event, so repeated calls do not stack windows or handlers. The static LeftOfHideBar is set here
 * from the registry and shared with TopHideBar, which reads it on load and writes it back while
 * dragged.
 */
using System;


namespace IxneRix
{
    public class TopBarManager : ITopBarManager
    {
        /// <summary>
        /// Horizontal screen position of the hide bar; static, so the value set in the constructor
        /// and updated by dragging outlives each TopHideBar instance and each manager.
        /// </summary>
        public static double LeftOfHideBar = 160;  //总是记录隐藏框的位置
        
        /// <summary>
        /// Single data store created in the constructor and never replaced; every window and every
        /// forwarding method works on this instance.
        /// </summary>
        private DataManager m_dataManager;
        private TopHideBar m_topHideBar;
        private TopStatusBar m_topStatusBar; //较长的状态栏
        /// <summary>
        /// Bound to ShowListView in the constructor; TopHideBar copies it in its own constructor to
        /// open the list when clicked or hovered.
        /// </summary>
        public ListViewDelegate_Show m_listViewDelegate_show;
        public MessageListView m_listView;
        private NetworkWarningWindow m_netWorkWarning;
        /// <summary>
        /// True from ShowTopbar until DestoryTopbar; IsShowing reports it.
        /// </summary>
        private bool m_showing;

        public TopBarManager()
        {
            m_dataManager = new DataManager();
            try
            {
                App.WriteLog("Enter TopBarManager constructor", Log.MsgType.Information);
                // Any failure here, including double.Parse on a non-numeric "lastposition", is logged
                // and leaves LeftOfHideBar at its prior value.
                Microsoft.Win32.RegistryKey reg_Key = App.OpenXPhoneRegKey();
                //悬浮框停靠在右侧
                double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double position = 0;

                if (reg_Key != null)
                {
                    if (App.IsRegeditKeyExit(reg_Key, "lastposition"))
                    {
                        // The stored value is text. On a 1920-wide screen a saved 2000 is above
                        // 1820 and is reset to 0, so the bar starts at the left edge, while a
                        // saved 500 is kept as is.
                        position = double.Parse(reg_Key.GetValue("lastposition").ToString());
                        if (position > screenWidth - 100 || position < 0)
                        {
                            position = 0;
                        }

                        if (position >= 0 && position <= screenWidth - 100)
                            LeftOfHideBar = position;
                        else
                            LeftOfHideBar = screenWidth - 160 - 90;
                    }
                    else
                    {
                        // No saved position: on a 1920-wide screen 1920 - 160 - 90 = 1670, which
                        // places the bar towards the right edge.
                        LeftOfHideBar = screenWidth - 160 - 90;
                    }
                    // The key is closed only on this path; when reading throws, control jumps to
                    // the catch block first.
                    reg_Key.Close();
                }
                else
                {
                    LeftOfHideBar = screenWidth - 160 - 90;
                }

            }
            catch (Exception e)
            {
                App.WriteLog("TopBarManager costructor error" + e.Message, Log.MsgType.Error);
            }
            // Created after the try block so the delegate exists even when reading the registry
            // fails.
            m_listViewDelegate_show = new ListViewDelegate_Show(ShowListView);
        }

        /// <summary>
        /// 显示仿桌面
        /// </summary>
        public void ShowTopbar()
        {
            try
            {
                // Closes every window and drops the event subscription first, so the null checks
                // below normally find empty fields and build fresh windows.
                DestoryTopbar();
                
                // The list view is built before the status bar because the status bar is handed
                // this same instance.
                if (m_listView == null)
                    m_listView = new MessageListView(m_dataManager);

                if (m_topHideBar == null)
                {
                    // Only the hide bar is shown here; the status bar and list view are created
                    // but left hidden.
                    m_topHideBar = new TopHideBar(this);
                    m_topHideBar.Show();
                }

                if (m_topStatusBar == null)
                {
                    m_topStatusBar = new TopStatusBar(m_dataManager);
                    // A separate delegate object from m_listViewDelegate_show, but it calls the
                    // same ShowListView method.
                    m_topStatusBar.ShowListViewDelegate = new ListViewDelegate_Show(ShowListView);
 					m_topStatusBar.m_listView = m_listView;
                }
                m_showing = true;
                // Paired with the removal in DestoryTopbar, so status changes reach
                // DataChange_UpdateConnectStatus only while the bar is up.
                if (m_dataManager != null)
                    m_dataManager.UpdateConnectStatusHandler += DataChange_UpdateConnectStatus;
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::ShowTopbar error:" + e.Message, Log.MsgType.Error);
            }
        }

        /// <summary>
        /// 销毁仿桌面
        /// </summary>
        public void DestoryTopbar()
        {
            try
            {
                if (m_topHideBar != null)
                {
                    m_topHideBar.Close();
                    m_topHideBar = null;
                }
                if (m_topStatusBar != null)
                {
                    m_topStatusBar.Close();
                    m_topStatusBar = null;
                }
                if (m_listView != null)
                {
                    m_listView.Close();
                    m_listView = null;
                }
                m_showing = false;
                if (m_netWorkWarning != null)
                {
                    m_netWorkWarning.Close();
                    m_netWorkWarning = null;
                }
                // Unsubscribing keeps later status changes from reopening the network warning once
                // the bar is gone.
                if (m_dataManager != null)
                    m_dataManager.UpdateConnectStatusHandler -= DataChange_UpdateConnectStatus;
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::DestoryTopbar error:" + e.Message, Log.MsgType.Error);
            }
        }

        public bool IsShowing()
        {
            return m_showing;
        }


        /// <summary>
        /// Does nothing when no hide bar exists, for example before ShowTopbar or after
        /// DestoryTopbar.
        /// </summary>
        public void BeginTopbarBreath()
        {
            if (m_topHideBar != null)
            {
                m_topHideBar.BeginBreath();
            }
        }

        public void StopTopbarBreath()
        {
            if (m_topHideBar != null)
            {
                m_topHideBar.StopBreath();
            }
        }

        public void ShowTopHideBar()
        {
            // A hide bar that is null or not loaded is replaced by a new one, which reads
            // LeftOfHideBar when it loads; a loaded one is shown again as is.
            if (m_topHideBar == null || !m_topHideBar.IsLoaded)
            {
                m_topHideBar = new TopHideBar(this);
            }

            if (m_topHideBar != null)
            {
                m_topHideBar.Show();
            }
        }

        public void SetPhoneInfo(tagPhoneInfo info)
        {
            try
            {
                if (m_dataManager != null)
                {
                    m_dataManager.PhoneInfo = info;
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::SetPhoneInfo error:" + e.Message, Log.MsgType.Error);
            }
        }

        public void SetConnectStatus(XPhone_Status status)
        {
            try
            {
                if (m_dataManager != null)
                {
                    m_dataManager.Status = status;
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::SetConnectStatus error:" + e.Message, Log.MsgType.Error);
            }
        }

        public void RecvMessageData(tagMessageData message)
        {
            try
            {
                if (m_dataManager != null)
                {
                    // A single message is passed with false as the second argument, the flag that
                    // the list overload takes from bFirstInit.
                    m_dataManager.AddMessage(ref message, false);
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::RecvMessageData error:" + e.Message, Log.MsgType.Error);
            }
        }
        public void RecvMessageData(System.Collections.Generic.List<tagMessageData> messageList, bool bFirstInit)
        {
            try
            {
                if (m_dataManager != null)
                {
                    // The whole list goes to the DataManager in one call, with bFirstInit passed
                    // through unchanged.
                    m_dataManager.AddMessage(ref messageList, bFirstInit);
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::RecvMessageData error:" + e.Message, Log.MsgType.Error);
            }
        }

        public void DeleteMessageData(tagMessageData message)
        {
            try
            {
                if (m_dataManager != null)
                {
                    m_dataManager.RemoveMessage(ref message);
                }
            }
            catch(Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::DeleteMessageData error:" + e.Message, Log.MsgType.Error);
            }
        }

        public void DeleteAllMessageData()
        {
            try
            {
                if (m_dataManager != null)
                {
                    m_dataManager.RemoveAllMessage();
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::DeleteAllMessageData error:" + e.Message, Log.MsgType.Error);
            }
        }

        public bool IsMessageDataExist(tagMessageData message)
        {
            try
            {
                if (m_dataManager != null)
                {
                    // Returns the DataManager's IsSame_ID_Content result; false is returned
                    // instead when the DataManager is null or the check throws.
                    return m_dataManager.IsSame_ID_Content(ref message);
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::IsMessageDataExist error:" + e.Message, Log.MsgType.Error);
            }
            return false;
        }


        public void EnableFileManager(bool bEnable)
        {
            if (m_dataManager != null)
            {
                m_dataManager.EnableFileManager = bEnable;
            }
        }

        public void NewVersionUpdate(tagUpdateInfo updateInfo)
        {
            if (m_dataManager != null)
            {
                m_dataManager.VersionUpdateInfo = updateInfo;
            }
        }

        private void ShowStatusBar()
        {
            try
            {
                // The show animation plays only when the list view exists but is hidden and the
                // status bar is not already showing.
                if (m_listView != null && m_listView.Showing() == false && m_topStatusBar != null && !m_topStatusBar.Showing())
                {
                    m_topStatusBar.ShowWindowAnimtaion();
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::ShowStatusBar error:" + e.Message, Log.MsgType.Error);
            }
        }

        /// <summary>
        /// Hides the status bar before opening the list view, then activates a loaded network
        /// warning so it comes to the front after the list opens.
        /// </summary>
        public void ShowListView()
        {
            try
            {
                if (m_topStatusBar != null && m_topStatusBar.Showing())
                {
                    m_topStatusBar.HideWindowAnimtaion();
                }

                if (m_listView != null)
                {
                    m_listView.ShowListView();
                }

                if (m_netWorkWarning != null && m_netWorkWarning.IsLoaded)
                {
                    m_netWorkWarning.Activate();
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::ShowListView error:" + e.Message, Log.MsgType.Error);
            }
        }

        public void HideListView()
        {
            try
            {
                if (m_listView != null)
                {
                    m_listView.HideListView(false);
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::HideListView error:" + e.Message, Log.MsgType.Error);
            }
        }

        /// <summary>
        /// 网络提示
        /// </summary>
        private void ShowNetworkWarning()
        {
            // A new window is made when none exists or the old one is not loaded; Topmost is set
            // after Show so the warning sits above other windows.
            if (m_netWorkWarning == null || !m_netWorkWarning.IsLoaded)
                m_netWorkWarning = new NetworkWarningWindow();

            if (m_netWorkWarning != null)
            {
                m_netWorkWarning.Show();
                m_netWorkWarning.Topmost = true;
            }
        }

        /// <summary>
        /// Handler for DataManager.UpdateConnectStatusHandler: any status other than Paired shows
        /// the warning, and Paired closes it only if it is loaded, otherwise the reference is kept.
        /// </summary>
        public void DataChange_UpdateConnectStatus()
        {
            try
            {
                if (m_dataManager != null)
                {
                    if (m_dataManager.Status != XPhone_Status.Paired)
                    {
                        ShowNetworkWarning();
                    }
                    else
                    {
                        if (m_netWorkWarning != null)
                        {
                            if (m_netWorkWarning.IsLoaded)
                            {
                                m_netWorkWarning.Close();
                                m_netWorkWarning = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("TopBarManager::DataChange_UpdateConnectStatus error:" + e.Message, Log.MsgType.Error);
            }
        }

        public DataManager GetDataManager()
        {
            return m_dataManager;
        }
    }
}
