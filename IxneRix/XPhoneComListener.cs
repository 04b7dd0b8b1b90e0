using System;
using System.Collections.Generic;
using IxneRix.Log;
using System.Collections;
using System.Windows;
using System.Windows.Threading;

namespace IxneRix
{
    /// <summary>
    /// Receives the transport library's callbacks, turns them into tagMessageData entries for
    /// App.twb and updates the login windows. Deriving from Window gives it the Dispatcher that
    /// OnStatus uses.
    /// </summary>
    class XPhoneComListener : Window, XPhoneTransportComLib.IXPhoneTransportListenerCom
    {
        /// <summary>
        /// These flags are static, so they are shared by every listener instance and last for the
        /// whole process.
        /// </summary>
        static private bool bFirstRun=true;
        /// <summary>
        /// Set when a kAllNotification arrives. The next delivery to twb is then treated as a full
        /// snapshot, and the flag is cleared after that delivery.
        /// </summary>
        static private bool bCompareNoti = false;
        /// <summary>
        /// Makes sure the low-Android-version error is queued only once per process. Nothing in
        /// this class sets it back to true.
        /// </summary>
        static private bool ShowkErrLowVersion = true;
        ScreenCover sc = new ScreenCover();
        public XPhoneComListener()
        {

        }

        /// <summary>
        /// An errorCode of 0 means success. The token is stored before Connect because Connect is
        /// passed App.token. An existing success window is reused rather than recreated.
        /// </summary>
        public void OnLogin(string token, string username, int errorCode)
        {
            if (errorCode == 0)
            {
                App.token = token;
                Application.Current.MainWindow.Close();
                if (App.LoginSuccessfullWin == null)
                    App.LoginSuccessfullWin = new LoginSuccessWindow();
                App.LoginSuccessfullWin.SetUserName(username);
                App.LoginSuccessfullWin.Show();
                App.XPhoneComLib.Connect(App.token);
            }
            else
            {
                ((LoginWindow)Application.Current.MainWindow).ResetLoginButton();
            }
        }

        protected void SetEmpty(ref string str)
        {
            if (str == null)
            {
                str = "";
            }
        }

        /// <summary>
        /// An error message produces a synthetic entry with fixed ID "0". A normal message is
        /// handled only when status is "1" and there is no error.
        /// </summary>
        public void OnMessage(string message, ref XPhoneTransportComLib.Message msg)
        {
            App.WriteLog("XPhoneComListener:: OnMessage. ", Log.MsgType.Information);
            SetEmpty(ref msg.cmd);
            SetEmpty(ref msg.err);
            SetEmpty(ref msg.id);
            SetEmpty(ref msg.incontact);
            SetEmpty(ref msg.bs);
            SetEmpty(ref msg.number);
            SetEmpty(ref msg.read);
            SetEmpty(ref msg.status);
            SetEmpty(ref msg.time);
            SetEmpty(ref msg.token);

            tagMessageData mdata = new tagMessageData();

            //Error
            if ((msg.err != "") && (msg.err != null))
            {
                App.WriteLog("XPhoneComListener::OnMessage: Error message " + msg.err, Log.MsgType.Information);

                switch (msg.err)
                {
                    case "kErrNoSIMCard":
                        mdata.error = MessageError.kErrNoSIMCard;
                        mdata.messageContent = IxneRix.Properties.Resources.XPHONE_ERROR_NO_SIM;
                        break;
                    case "kErrSendDenied":
                        mdata.error = MessageError.kErrSendDenied;
                        mdata.messageContent = IxneRix.Properties.Resources.XPHONE_ERROR_SEND_DENIED;
                        break;
                    case "kErrReadDenied":
                        mdata.error = MessageError.kErrReadDenied;
                        mdata.messageContent = IxneRix.Properties.Resources.XPHONE_ERROR_READ_MSG_DENIED;
                        break;
                    default:
                        break;
                }

                mdata.messageID = "0";
                mdata.messageType = MessageType.SMS;
                mdata.phonenumber = "";
                // Hour and minute are not zero-padded, so 9:05 shows as "9:5".
                mdata.messageTime = System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute;
                mdata.token = msg.token;
                mdata.iconUrl = App.prefixOfServer+"/images/message_error.png";

                if (App.twb != null)
                    App.twb.RecvMessageData(mdata);
            }

            //Notify
            if (msg.status == "1")
            {
                if ((msg.err == "") || (msg.err == null))
                {
                    // Deletes are ignored here. No entry is built or removed.
                    if (msg.cmd == "kDeleteMessages")
                        return;

                    mdata.messageID = msg.id;
                    mdata.messageType = MessageType.SMS;
                    mdata.phonename = msg.name;
                    mdata.phonenumber = msg.number;
                    mdata.messageContent = msg.bs;
                    mdata.messageTime = msg.time;
                    mdata.token = msg.token;
                    mdata.iconUrl = App.smsIconUrl;

                    // kUpdateMessages never adds an entry. It only removes one once the phone
                    // reports it read ("True", case-insensitive). Any other read value leaves the
                    // entry in place.
                    if (msg.cmd == "kUpdateMessages")
                    {
                        if (msg.read.Equals("True", StringComparison.CurrentCultureIgnoreCase) && App.twb != null)
                        {
                            if(App.twb.IsMessageDataExist(mdata))
                                App.twb.DeleteMessageData(mdata);
                        }
                        return;
                    }

                    // Both branches deliver the same entry. A single SMS always clears a pending
                    // full-snapshot flag. With no board window yet, the SMS is dropped.
                    if (App.twb == null)
                        return;
                    if (bCompareNoti == true)
                    {
                        App.twb.RecvMessageData(mdata);
                        bCompareNoti = false;
                    }
                    else
                        App.twb.RecvMessageData(mdata);
                }
            }

        }

        /// <summary>
        /// Only kLogout is acted on. Every exception is swallowed, so a UI failure does not reach
        /// the transport caller.
        /// </summary>
        public void OnRecv(string pkt, ref XPhoneTransportComLib.packet packet)
        {
            App.WriteLog("XPhoneComListener:: OnRecv. ", Log.MsgType.Information);

            try
            {
                if (packet.cmd == "kLogout")
                {
                    LoginWindow lw = Application.Current.MainWindow as LoginWindow;
                    if (lw != null)
                    {
                        lw.ClearAndShowNewQr();
                        lw.Show();
                        // Setting Topmost to true and then false brings the window to the front
                        // without leaving it pinned above other windows.
                        lw.Topmost = true;
                        lw.Topmost = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reorders the batch so "sys" notifications come first, and each group keeps its arrival
        /// order. For example, types [app, sys, app, sys] give indices 1, 3, 0, 2. A null array is
        /// ignored. An empty array still sends an empty list to twb.
        /// </summary>
        public void OnNotification(string packet, System.Array notification)
        {
            App.WriteLog("XPhoneComListener::OnNotification : Enter.", Log.MsgType.Information);
            if (notification == null)
                return;
            App.WriteLog(string.Format("XPhoneComListener::OnNotification: notification array length: {0}", notification.Length), Log.MsgType.Information);
            ArrayList sysgroup = new ArrayList();
            ArrayList userapp = new ArrayList();
            ArrayList sortednoti = new ArrayList();
            for (int i = 0; i < notification.Length; i++)
            {
                XPhoneTransportComLib.Notification noti = (XPhoneTransportComLib.Notification)notification.GetValue(i);
                // A null type counts as a user app.
                if ((noti.type != null) && (noti.type == "sys"))
                {
                    sysgroup.Add(i);
                }
                else
                {
                    userapp.Add(i);
                }
            }
            for (int i = 0; i < sysgroup.Count; i++)
            {
                int index = (int)sysgroup[i];
                sortednoti.Add(notification.GetValue(index));
            }

            for (int i = 0; i < userapp.Count; i++)
            {
                int index = (int)userapp[i];
                sortednoti.Add(notification.GetValue(index));
            }
            ShowNotification(sortednoti);

        }

        /// <summary>
        /// Single-notification path. kDeleteNotification removes the entry and stops. Anything else
        /// is delivered, and a pending full-snapshot flag is cleared.
        /// </summary>
        protected void ShowNotification(XPhoneTransportComLib.Notification notification)
        {
            App.WriteLog("XPhoneComListener::ShowNotification  : Enter.", Log.MsgType.Information);
            SetEmpty(ref notification.cmd);
            SetEmpty(ref notification.desc);
            SetEmpty(ref notification.err);
            SetEmpty(ref notification.icon);
            SetEmpty(ref notification.id);
            SetEmpty(ref notification.notificationID);
            SetEmpty(ref notification.packageName);
            SetEmpty(ref notification.SMS);
            SetEmpty(ref notification.time);
            SetEmpty(ref notification.title);
            SetEmpty(ref notification.token);
            SetEmpty(ref notification.type);


            tagMessageData mdata = new tagMessageData();
            mdata.messageID = notification.id;
            mdata.messageType = MessageType.Notification;
            mdata.phonenumber = notification.title;
            mdata.messageContent = notification.desc;
            mdata.messageTime = notification.time;
            mdata.token = notification.token;
            mdata.iconUrl = App.prefixOfServer+ notification.icon;

            if (notification.cmd == "kDeleteNotification")
            {
                App.twb.DeleteMessageData(mdata);
                return;
            }

            if (bCompareNoti == true)
            {
                App.twb.RecvMessageData(mdata);
                bCompareNoti = false;
            }
            else
                App.twb.RecvMessageData(mdata);
        }

        /// <summary>
        /// Builds one batch and hands it to twb in a single call. The second argument is true only
        /// when a kAllNotification appeared in this batch.
        /// </summary>
        protected void ShowNotification(ArrayList notification)
        {
            App.WriteLog("XPhoneComListener::ShowNotification (List) : Enter.", Log.MsgType.Information);

            List<tagMessageData> mdatalist = new List<tagMessageData>();
            for (int i = 0; i < notification.Count; i++)
            {
                tagMessageData mdata = new tagMessageData();
                XPhoneTransportComLib.Notification noti = (XPhoneTransportComLib.Notification)notification[i];
                SetEmpty(ref noti.cmd);
                SetEmpty(ref noti.desc);
                SetEmpty(ref noti.err);
                SetEmpty(ref noti.icon);
                SetEmpty(ref noti.id);
                SetEmpty(ref noti.notificationID);
                SetEmpty(ref noti.packageName);
                SetEmpty(ref noti.SMS);
                SetEmpty(ref noti.time);
                SetEmpty(ref noti.title);
                SetEmpty(ref noti.token);
                SetEmpty(ref noti.type);
                //Error
                if ((noti.err != null) && (noti.err != ""))
                {
                    App.WriteLog("XPhoneComListener::ShowNotification: Error notification " + noti.err, Log.MsgType.Information);

                    switch (noti.err)
                    {
                        case "kErrLowVersion":
                            mdata.error = MessageError.kErrLowVersion;
                            mdata.messageContent = IxneRix.Properties.Resources.XPHONE_ERROR_LOW_ANDROID_VER;
                            break;
                        case "kErrNoAuthority":
                            mdata.error = MessageError.kErrNoAuthority;
                            mdata.messageContent = IxneRix.Properties.Resources.XPHONE_ERROR_READ_NOTI_DENIED;
                            break;
                        default:
                            break;
                    }

                    // Notification errors use fixed ID "1", while SMS errors use "0".
                    mdata.messageID = "1";
                    mdata.messageType = MessageType.Notification;
                    mdata.phonenumber = "";
                    mdata.messageTime = System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute;
                    mdata.token = noti.token;
                    mdata.iconUrl = App.prefixOfServer+"/images/notification_error.png";
                    // The low-version error is queued once per process. Every other error is
                    // queued each time it arrives, including unknown codes that leave content
                    // unset.
                    if (mdata.error == MessageError.kErrLowVersion)
                    {
                        if (ShowkErrLowVersion == true)
                        {
                            mdatalist.Add(mdata);
                            ShowkErrLowVersion = false;
                        }
                    }
                    else
                        mdatalist.Add(mdata);
                }
                //Notify
                else
                {
                    // Once this is set, it stays true for the rest of the loop. Every later item
                    // in the batch is then added, even if twb already holds it.
                    if (noti.cmd.Equals("kAllNotification", StringComparison.CurrentCultureIgnoreCase))
                    {
                        bCompareNoti = true;
                    }

                    if (noti.id != null)
                    {

                        mdata.messageID = noti.id;
                        mdata.messageType = MessageType.Notification;
                        // Type priority: URLNotification overrides SMSNotification, which
                        // overrides Notification.
                        if (noti.SMS != null && noti.SMS.Equals("True", StringComparison.CurrentCultureIgnoreCase))
                        {
                            mdata.messageType = MessageType.SMSNotification;
                        }
                        mdata.phonenumber = noti.title;
                        mdata.messageContent = noti.desc;
                        mdata.messageTime = noti.time;
                        mdata.token = noti.token;
                        mdata.packageName = noti.packageName;
                        mdata.appName = noti.appName;
                        mdata.iconUrl = App.prefixOfServer + noti.icon;
                        mdata.contentUrl = ""; 
                        if (noti.URL != null && noti.URL != "")
                        {
                            mdata.messageType = MessageType.URLNotification;
                            mdata.contentUrl = noti.URL;
                        }
                       
                        if (noti.cmd == "kDeleteNotification")
                        {
                            if (App.twb != null)
                                App.twb.DeleteMessageData(mdata);
                        }
                        else
                        {
                            // Items twb already holds are skipped, unless this batch is a full
                            // snapshot.
                            if (App.twb == null || !App.twb.IsMessageDataExist(mdata) || bCompareNoti)
                                mdatalist.Add(mdata);
                        }
                    }

                }

            }

            // The flag is cleared after the handoff, so the next batch is treated as incremental
            // again. With no board window yet, the batch is dropped and the flag stays set.
            if (App.twb == null)
                return;
            if (bCompareNoti == true)
            {
                App.twb.RecvMessageData(mdatalist, true);
                bCompareNoti = false;
            }
            else
                App.twb.RecvMessageData(mdatalist, false);
        }

        /// <summary>
        /// The int is cast to XPhone_Status without a range check. On Paired, the device ID is
        /// recorded and the ScreenCover guide opens if it has not been shown and is not active. The
        /// status goes to the success window when it is loaded, and otherwise to the login window,
        /// never to both.
        /// </summary>
        public void OnStatus(int status, string deviceID, string deviceName)
        {
            XPhone_Status mStatus = (XPhone_Status)status;
            App.WriteLog("XPhoneComListener::OnStatus: " + mStatus.ToString(), Log.MsgType.Information);

            if (App.twb != null)
                App.twb.SetConnectStatus(mStatus);

            if (mStatus == XPhone_Status.Paired)
            {
                bFirstRun = false;
                App.deviceID = deviceID;
                if (this.sc == null)
                {
                    this.sc = new ScreenCover();
                }
                if(!this.sc.IsGuided() && !this.sc.IsActive)
                      this.sc.Show();


                LoginWindow _lp = Application.Current.MainWindow as LoginWindow;
                if (_lp != null)
                {
                    if (deviceName != null)
                        _lp.SetAccountInfo(deviceName.Trim(), "nouser");
                }
            }

            if (App.LoginSuccessfullWin != null)
            { 
                if (App.LoginSuccessfullWin.IsLoaded == true)
                {
                    // Runs on the listener's dispatcher thread and blocks until the call finishes.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        App.LoginSuccessfullWin.ChangeStatus(mStatus);
                    }));
                    return;
                }
            }

            LoginWindow lp = Application.Current.MainWindow as LoginWindow;
            if (lp != null)
                lp.ChangeStatus(mStatus);

        }

        public void OnAccountInfo(ref XPhoneTransportComLib.AccountInfo AccountInfo)
        {
            LoginWindow _lp = Application.Current.MainWindow as LoginWindow;
            if (_lp != null)
            {
                // Falls back to the nickname when the username is null or empty.
                string name = (AccountInfo.username != null && AccountInfo.username != "") ? AccountInfo.username : AccountInfo.nickname;
                _lp.SetAccountInfo(name == null ? "" : name.Trim(), AccountInfo.type);
            }

        }
        /// <summary>
        /// Copies phone state into tagPhoneInfo. It also refreshes smsIconUrl, which OnMessage
        /// later uses for SMS entries.
        /// </summary>
        public void OnPhoneInfo(ref XPhoneTransportComLib.PhoneInfo PhoneInfo)
        {
            App.WriteLog("XPhoneComListener::OnPhoneInfo: Enter", Log.MsgType.Information);
            tagPhoneInfo phoneinfo = new tagPhoneInfo();
            phoneinfo.batteryPercent = PhoneInfo.battery;
            phoneinfo.wifiSignalStrength = PhoneInfo.wifiSignalStrength;
            phoneinfo.simSignalStrength = PhoneInfo.simSignalStrength;
            phoneinfo.wifiSSID = PhoneInfo.connectedSSID;
            phoneinfo.downloadSpeed = PhoneInfo.downloadSpeed;
            phoneinfo.time = PhoneInfo.time;
            App.smsIconUrl = App.prefixOfServer + PhoneInfo.smsIconURL;

            phoneinfo.phoneIP = PhoneInfo.phoneIP;
            // Maps Android network-type names to a generation. Unlisted names become NT_UNKnown.
            switch (PhoneInfo.networkType)
            {
                case "GPRS":
                case "EDGE":
                case "CDMA":
                case "1xRTT":
                case "IDEN":
                    phoneinfo.netType = NetworkType.NT_2G;
                    break;
                case "UMTS" :
                case "EVDO_0":
                case "EVDO_A":
                case "HSDPA" :
                case "HSUPA" :
                case "HSPA":
                case "EVDO_B" :
                case "EHRPD" :
                case "HSPAP":
                    phoneinfo.netType = NetworkType.NT_3G;
                    break;
                case "LTE":
                    phoneinfo.netType = NetworkType.NT_4G;
                    break;
                default:
                    phoneinfo.netType = NetworkType.NT_UNKnown;
                    break;


            }

            // Any non-blank SSID overrides the cellular type. For example, "LTE" with SSID "home"
            // gives NT_WIFI, while "LTE" with SSID " " stays NT_4G.
            if (PhoneInfo.connectedSSID != "" && PhoneInfo.connectedSSID != null && PhoneInfo.connectedSSID.Trim() != "")
                phoneinfo.netType = NetworkType.NT_WIFI;
            // Set by OnStatus on Paired. Before pairing it is "".
            phoneinfo.deviceID = App.deviceID;

            if(App.twb != null)
                App.twb.GetDataManager().PhoneInfo = phoneinfo;
        }


        public void OnNetworkChanged(int network)
        {
            if (App.twb == null)
                return;



            // A network value of 1 enables the file manager. Every other value disables it.
            switch (network)
            {
                case 1:
                    App.twb.EnableFileManager(true);
                    break;
                default:
                    App.twb.EnableFileManager(false);
                    break;

            }
        }
    }
}
