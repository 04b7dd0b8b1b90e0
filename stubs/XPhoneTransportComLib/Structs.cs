// Stand-in for the phone transport library's data records (a device driver/COM component that is
// not rebuilt here).
namespace XPhoneTransportComLib
{
    /// <summary>An SMS as the phone reports it or as a reply is sent.</summary>
    public struct Message
    {
        public string cmd;
        public string err;
        public string id;
        public string incontact;
        public string bs;
        public string name;
        public string number;
        public string read;
        public string status;
        public string time;
        public string token;
    }

    /// <summary>A phone notification.</summary>
    public struct Notification
    {
        public string cmd;
        public string desc;
        public string err;
        public string icon;
        public string id;
        public string notificationID;
        public string packageName;
        public string appName;
        public string SMS;
        public string URL;
        public string time;
        public string title;
        public string token;
        public string type;
    }

    /// <summary>A raw command packet from the phone.</summary>
    public struct packet
    {
        public string cmd;
    }

    /// <summary>The signed-in account.</summary>
    public struct AccountInfo
    {
        public string username;
        public string nickname;
        public string type;
    }

    /// <summary>The phone's state.</summary>
    public struct PhoneInfo
    {
        public int battery;
        public int wifiSignalStrength;
        public int simSignalStrength;
        public string connectedSSID;
        public string downloadSpeed;
        public string time;
        public string smsIconURL;
        public string phoneIP;
        public string networkType;
    }
}
