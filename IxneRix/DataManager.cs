/*
 * Keeps the phone-side state that the desktop UI shows: the current message list, a separate list
 * of SMS notifications, phone info with a clock that keeps ticking locally, connection status and
 * version-update info. Each change is applied to this state first and then reported by calling the
 * matching public handler field, if one is assigned, so the UI always reacts to state that is
 * already updated. Incoming messages pass the app filter and the SMS-notification check before
 * MessageExist decides whether to append, replace or ignore them. Filters and favorites are stored
 * per device in a DataConfig, so they only take effect once PhoneInfo carries a device ID.
 */
using System;
using System.Collections.Concurrent;
using XPhoneTransportComLib;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace IxneRix
{
    public class DataManager
    {
        /// <summary>
        /// Each handler is a single public delegate field rather than an event, so assigning one
        /// replaces the previous subscriber; every caller below checks it for null before invoking
        /// it.
        /// </summary>
        public delegate void AddMessageEventHandler(ref tagMessageData message, bool bQuiet);
        public delegate void RemoveMessageEventHandler(int index);
        public delegate void UpdateMessageEventHandler(ref tagMessageData message);
        public delegate void RemoveAllMessageEventHandler();
        public delegate void UpdatePhoneInfoEventHandler(bool bOnlyTime);
        public delegate void UpdateConnectStatusEventHandler();
        public delegate void UpdateVersionEventHandler();

        /// <summary>
        /// Messages are kept in arrival order, and the index passed to RemoveMessageHandler is a
        /// position in this list.
        /// </summary>
        private List<tagMessageData> m_messageList = new List<tagMessageData>();
        /// <summary>
        /// SMS notifications go here instead of into m_messageList, and AddSmsNtf keeps at most one
        /// entry per message ID.
        /// </summary>
        private List<tagMessageData> m_smsNtfList = new List<tagMessageData>();
        private tagPhoneInfo m_phoneInfo = new tagPhoneInfo();
        private tagUpdateInfo m_updateInfo = new tagUpdateInfo();
        private DispatcherTimer m_timer = null;     // for updating time constantly
        private long m_timeDeviation = 0;           // difference between local time and phone time
        public bool NoDisturb = false;
        private XPhone_Status m_connectStatus = XPhone_Status.XPhone_Status_Disconnect;

        public AddMessageEventHandler AddMessageHandler = null;
        public RemoveMessageEventHandler RemoveMessageHandler = null;
        public UpdateMessageEventHandler UpdateMessageHandler = null;
        public RemoveAllMessageEventHandler RemoveAllMessageHandler = null;
        public UpdatePhoneInfoEventHandler UpdatePhoneInfoHandler = null;
        public UpdateConnectStatusEventHandler UpdateConnectStatusHandler = null;
        public UpdateVersionEventHandler UpdateVersionHandler = null;

        public tagPhoneInfo PhoneInfo
        {
            get { return m_phoneInfo; }
            set
            {
                // Stopping the timer and restarting it at the end makes the next tick come a full
                // 5 seconds after the new info is applied.
                if (m_timer != null)
                {
                    m_timer.Stop();
                }
                m_phoneInfo = value;
                DateTime curTime = DateTime.Now;
                long outValue = 0;
                // time is parsed as the millisecond count that TimeCover expects. If parsing
                // fails, the previous deviation stays in use (0 at first) and time stays as
                // received until the first tick replaces it.
                bool isSuccess = Int64.TryParse(m_phoneInfo.time, out outValue);
                if (isSuccess)
                {
                    DateTime time = TopBarFunctions.TimeCover(outValue);
                    // Example: a local clock at 10:05:00 and a phone time of 10:03:00 give a
                    // deviation of 2 minutes (1,200,000,000 ticks), so each tick shows local time
                    // minus 2 minutes.
                    m_timeDeviation = curTime.Ticks - time.Ticks;
                    m_phoneInfo.time = time.ToString("HH:mm");
                }

                if (UpdatePhoneInfoHandler != null)
                {
                    // Passes false because the whole phone info changed; the timer passes true
                    // because only the time was refreshed.
                    UpdatePhoneInfoHandler(false);
                }

                // The timer and its tick handler are created on the first assignment and reused
                // afterwards, so the handler is attached only once.
                if (m_timer == null)
                {
                    m_timer = new DispatcherTimer();
                    m_timer.Interval = TimeSpan.FromMilliseconds(5000);
                    m_timer.Tick += delegate
                    {
                        // Rebuilds the phone time from the current local clock minus the deviation
                        // fixed at the last assignment, so the display keeps advancing between
                        // updates from the phone.
                        DateTime curTime1 = new DateTime(DateTime.Now.Ticks - m_timeDeviation);
                        m_phoneInfo.time = curTime1.ToString("HH:mm");
                        if (UpdatePhoneInfoHandler != null)
                        {
                            UpdatePhoneInfoHandler(true);
                        }
                    };
                }

                m_timer.Start();
            }
        }

        public XPhone_Status Status
        {
            get { return m_connectStatus; }
            set 
            { 
                // The handler fires on every assignment, even when the value has not changed.
                m_connectStatus = value;
                if (UpdateConnectStatusHandler != null)
                {
                    UpdateConnectStatusHandler();
                }
            }
        }


        public tagUpdateInfo VersionUpdateInfo
        {
            get { return m_updateInfo; }
            set
            {
                m_updateInfo = value;
                if (UpdateVersionHandler != null)
                {
                    UpdateVersionHandler();
                }
            }
        }

        public bool EnableFileManager
        {
            get; set;
        }

        //! add message
        public bool AddMessage(ref tagMessageData message, bool bQuiet)
        {
            // IsAppFilter is checked first, so a filtered SMS notification is not stored either.
            // Otherwise AddSmsNtf stores any SMS notification in m_smsNtfList as a side effect of
            // this check. Both cases return false and never touch m_messageList.
            if (IsAppFilter(message) || AddSmsNtf(ref message))
            {
                return false;
            }

            // Example: with stored id 5 and content "hi", an incoming id 5 "hi" gives -2 and is
            // dropped, id 5 "bye" gives its index and replaces the entry, and id 6 gives -1 and is
            // appended. Only appending returns true.
            int existIndex = MessageExist(ref m_messageList, ref message);
            if (-1 == existIndex)
            {
                m_messageList.Add(message);
                if (AddMessageHandler != null)
                {
                    AddMessageHandler(ref message, bQuiet);
                }
                return true;
            }
            else if (existIndex >= 0 && existIndex < m_messageList.Count)
            {
                // Reached for a stored ID with different content; a result of -2 skips both
                // branches and returns false.
                UpdateMessage(existIndex, ref message, bQuiet);
            }
            return false;
        }

        //! add message list
        public bool AddMessage(ref List<tagMessageData> messageList, bool bFirstInit)
        {
            // On a first sync, any stored entry whose ID is missing from the new list is removed,
            // except SMS entries, which are kept. The loop runs backwards so removals do not shift
            // entries that are still to be visited.
            if (bFirstInit)// remove the message that not in new list
            {
                for (int i = m_messageList.Count - 1; i >= 0; i--)
                {
                    tagMessageData curData = m_messageList[i];
                    int index = MessageExist(ref messageList, ref curData);
                    if (-1 == index && !curData.IsSMS())
                    {
                        RemoveMessage(ref curData);
                    }
                }
            }

            List<tagMessageData> addList = new List<tagMessageData>();
            for (int i = 0; i < messageList.Count; i++)
            {
                tagMessageData message = messageList[i];
                // bFirstInit is passed as bQuiet, so during a first sync, changed entries raise no
                // UpdateMessageHandler call and AddMessageHandler is told to stay quiet. The
                // method returns true if at least one message was appended.
                if (AddMessage(ref message, bFirstInit))
                {
                    addList.Add(message);
                }
            }
            return addList.Count > 0;
        }

        //! remove message
        public void RemoveMessage(ref tagMessageData message)
        {
            // Only the first entry with a matching ID is removed.
            for (int i = 0; i < m_messageList.Count; i++)
            {
                if (m_messageList[i].messageID == message.messageID)
                {
                    RemoveMessage(i);
                    break;
                }
            }
        }

        public void RemoveAppMessage(ref tagMessageData message)
        {
            // Runs backwards so removals do not skip entries. An SMS clears every entry from the
            // same phone number, and any other message clears every entry from the same package.
            // Each removed entry is also passed to DeleteNotification, which only acts on
            // notifications.
            for (int i = m_messageList.Count - 1; i >= 0; i--)
            {
                tagMessageData msg = m_messageList[i];
                if (message.IsSMS() ? msg.phonenumber == message.phonenumber : msg.packageName == message.packageName)
                {
                    RemoveMessage(i);
                    TopBarFunctions.DeleteNotification(msg);
                }
            }
        }

        public void RemoveMessage(int index)
        {
            // The handler receives the position the entry had before removal. When the list
            // becomes empty, RemoveAllMessage also runs, so the UI gets both a remove call and a
            // remove-all call.
            m_messageList.RemoveAt(index);
            if (RemoveMessageHandler != null)
            {
                RemoveMessageHandler(index);
            }
            if (m_messageList.Count == 0)
            {
                RemoveAllMessage();
            }
        }

        public void UpdateMessage(int index, ref tagMessageData message, bool bQuiet)
        {
            // There is no bounds check; callers must pass a valid index, as AddMessage does. With
            // bQuiet set, the list is still updated but the UI is not told.
            m_messageList[index] = message;
            if(UpdateMessageHandler != null && !bQuiet)
            {
                UpdateMessageHandler(ref message);
            }
        }

        public void RemoveAllMessage()
        {
            m_messageList.Clear();
            if (RemoveAllMessageHandler != null)
            {
                RemoveAllMessageHandler();
            }
        }

        public bool AddSmsNtf(ref tagMessageData message)
        {
            // Returns true for any SMS notification, whether it replaced an entry with the same ID
            // or was appended, and false for every other message. That return value is what makes
            // AddMessage route SMS notifications away from m_messageList.
            if (message.IsSMSNotification())
            {
                bool isfind = false;
                for (int i = 0; i < m_smsNtfList.Count; i++)
                {
                    tagMessageData smsntf = m_smsNtfList[i];
                    if (CompareByID(ref smsntf, ref message))
                    {
                        m_smsNtfList[i] = message;
                        isfind = true;
                        break;
                    }
                }
                if (!isfind)
                {
                    m_smsNtfList.Add(message);
                }
                return true;
            }
            return false;
        }

        public void RemoverAllSmsNtf()
        {
            m_smsNtfList.Clear();
        }

        public int MessageCount()
        {
            return m_messageList.Count;
        }

        public int SMSNtfCount()
        {
            return m_smsNtfList.Count;
        }

        /// <summary>
        /// tagMessageData is a value type, since it is used with ?, so the caller gets a copy; null
        /// means the index was out of range.
        /// </summary>
        public tagMessageData? GetMessage(int index)
        {
            if (index >= 0 && index < m_messageList.Count)
            {
                return m_messageList[index];
            }
            return null;
        }

        public tagMessageData? GetSMSNtfMessage(int index)
        {
            if (index >= 0 && index < m_smsNtfList.Count)
            {
                return m_smsNtfList[index];
            }
            return null;
        }

        //! -1 not exist, -2 exist with same content, 0-N index of message with different content
        public int MessageExist(ref List<tagMessageData> messageList, ref tagMessageData message)
        {
            if (null == messageList)
            {
                return -1;
            }

            for (int i = 0; i < messageList.Count; i++)
            {
                tagMessageData curMessage = messageList[i];
                if (CompareByID(ref curMessage, ref  message))
                {
                    if (CompareByContent(ref curMessage, ref message))
                    {
                        return -2;
                    }
                    return i;
                }
            }

            return -1;
        }

        public bool IsSame_ID_Content(ref tagMessageData message)
        {
            // True only when an entry with the same ID and the same content is already stored.
            return -2==MessageExist(ref m_messageList, ref message);
        }

        // handle SMS and SMSNotification
        public bool SMSHandle(ref tagMessageData message)
        {
            if (false == message.IsSMS_SMSNtf())
            {
                return true;
            }

            AddSmsNtf(ref message);
            for (int i = 0; i < m_messageList.Count; i++)
            {
                tagMessageData curMsg = m_messageList[i];
                if (message.IsSMSNotification())
                {
                    if (CompareByContent(ref curMsg, ref message) && curMsg.IsSMS())
                    {
                        return false;
                    }
                }
                else if (message.IsSMS() && CompareByContent(ref curMsg, ref message) && curMsg.IsSMSNotification())
                {
                    RemoveMessage(i);
                    return true;
                }
            }
            // SMS notifications are kept in m_smsNtfList, so a plain SMS also clears the first
            // recorded one with the same content there.
            for (int i = 0; message.IsSMS() && i < m_smsNtfList.Count; i++)
            {
                tagMessageData smsntf = m_smsNtfList[i];
                if (CompareByContent(ref smsntf, ref message))
                {
                    m_smsNtfList.RemoveAt(i);
                    return true;
                }
            }
            return true;
        }

        private bool CompareByID(ref tagMessageData left, ref tagMessageData right)
        {
            return left.messageID == right.messageID;
        }

        private bool CompareByContent(ref tagMessageData left, ref tagMessageData right)
        {
            return left.messageContent == right.messageContent;
        }

        private bool CompareByID_Content(ref tagMessageData left, ref tagMessageData right)
        {
            return CompareByID(ref left, ref right) && CompareByContent(ref left, ref right);
        }


        #region Favorite and Filter
        public List<tagMessageData> GetFavoriteNtfList()
        {
            // Every favorites and filter member here returns null or false when there is no
            // DataConfig or PhoneInfo has no device ID yet. Otherwise it forwards the call to
            // DataConfig, using that device ID as the key.
            if (null != m_dataConfig && null!=PhoneInfo.deviceID)
            {
                return m_dataConfig.GetFavoriteNtfList(PhoneInfo.deviceID);
            }
            return null;
        }

        public bool AddFavoriteNtf(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID && m_dataConfig.AddFavoriteNtf(PhoneInfo.deviceID, message));
        }

        public bool DeleteFavoriteNtf(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID) && m_dataConfig.DeleteFavoriteNtf(PhoneInfo.deviceID, message);
        }

        public bool IsNtfFavorited(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID) && m_dataConfig.IsNtfFavorited(PhoneInfo.deviceID, message);
        }
         
        public List<tagMessageData> GetFilterAppList()
        {
            if (null != m_dataConfig && null != PhoneInfo.deviceID)
            {
                return m_dataConfig.GetFilterAppList(PhoneInfo.deviceID);
            }
            return null;
        }

        public bool AddFilterApp(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID && m_dataConfig.AddFilterApp(PhoneInfo.deviceID, message));
        }

        public bool DeleteFilterApp(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID && m_dataConfig.DeleteFilterApp(PhoneInfo.deviceID, message));
        }

        /// <summary>
        /// AddMessage calls this for each incoming message, so app filtering only applies after a
        /// PhoneInfo with a device ID has been assigned.
        /// </summary>
        public bool IsAppFilter(tagMessageData message)
        {
            return (null != m_dataConfig && null != PhoneInfo.deviceID && m_dataConfig.IsAppFilter(PhoneInfo.deviceID, message));
        }
        #endregion


        public void Test()
        {
        }

        private DataConfig m_dataConfig = new DataConfig();
    }
}
