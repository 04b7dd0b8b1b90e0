namespace IxneRix
{
    /// <summary>
    /// Kinds of entries in the top bar. The names are written to the favourite and filter JSON
    /// files, so they must not be renamed.
    /// </summary>
    public enum MessageType
    {
        SMS = 0,
        Notification,
        SMSNotification,
        URLNotification
    }

    public enum MessageError
    {
        kErrNone = 0,
        kErrNoSIMCard,
        kErrSendDenied,
        kErrReadDenied,
        kErrLowVersion,
        kErrNoAuthority
    }

    public enum NetworkType
    {
        NT_UNKnown,
        NT_2G,
        NT_3G,
        NT_4G,
        NT_WIFI
    }

    /// <summary>
    /// The order matches the status codes that the transport reports through OnStatus.
    /// </summary>
    public enum XPhone_Status
    {
        XPhone_Status_Disconnect,
        Offline,
        Connecting,
        Pairing,
        Paired
    }

    /// <summary>
    /// None is the value a message box keeps when it is closed without a choice.
    /// </summary>
    public enum MessageBox_Result
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// One SMS or notification. Public fields, because DataConfig fills them as out arguments.
    /// </summary>
    public struct tagMessageData
    {
        public string messageID;
        public MessageType messageType;
        public MessageError error;
        public string phonenumber;
        public string phonename;
        public string messageContent;
        public string messageTime;
        public string token;
        public string iconUrl;
        public string contentUrl;
        public string packageName;
        public string appName;
        public string favoriteTime;

        public bool IsSMS()
        {
            return messageType == MessageType.SMS;
        }

        public bool IsSMSNotification()
        {
            return messageType == MessageType.SMSNotification;
        }

        public bool IsSMS_SMSNtf()
        {
            return IsSMS() || IsSMSNotification();
        }

        //! every kind but SMS
        public bool IsNotification()
        {
            return !IsSMS();
        }

        public bool IsURLNotification()
        {
            return messageType == MessageType.URLNotification;
        }

        //! true for the default value, which has no message id
        public bool IsNull()
        {
            return messageID == null;
        }

        public void clear()
        {
            this = new tagMessageData();
        }
    }

    public struct tagPhoneInfo
    {
        public int batteryPercent;
        public int wifiSignalStrength;
        public int simSignalStrength;
        public string wifiSSID;
        public string downloadSpeed;
        public string time;
        public string phoneIP;
        public NetworkType netType;
        public string deviceID;
    }

    public struct tagUpdateInfo
    {
        public bool hasNewVer;
        public int newVersion;
        public string description;
        public string url;
        public string filePath;
    }
}
