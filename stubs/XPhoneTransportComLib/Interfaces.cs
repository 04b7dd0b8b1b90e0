// Stand-in for the phone transport library (a device driver/COM component that is not rebuilt here).
namespace XPhoneTransportComLib
{
    /// <summary>
    /// The transport: it talks to the paired phone and reports back through the registered
    /// listeners.
    /// </summary>
    public interface IXPhoneTransportCom
    {
        void Initialize();

        // The component's own method name; it is not the object finalizer.
#pragma warning disable 465
        void Finalize();
#pragma warning restore 465

        void RegisterListener(IXPhoneTransportListenerCom listener);

        void UnregisterListener(IXPhoneTransportListenerCom listener);

        void Connect(string token);

        void Disconnect();

        string GetIPAddrInfo();

        void LoginWithEvritraID(string username, string password);

        void FindPhone();

        void SendMessage(string message, ref Message msg);

        void DeleteNotification(string notification, ref Notification noti);
    }

    /// <summary>
    /// The callbacks the transport makes. Status codes follow XPhone_Status: 0 Disconnect,
    /// 1 Offline, 2 Connecting, 3 Pairing, 4 Paired.
    /// </summary>
    public interface IXPhoneTransportListenerCom
    {
        void OnLogin(string token, string username, int errorCode);

        void OnMessage(string message, ref Message msg);

        void OnRecv(string pkt, ref packet packet);

        void OnNotification(string packet, System.Array notification);

        void OnStatus(int status, string deviceID, string deviceName);

        void OnAccountInfo(ref AccountInfo AccountInfo);

        void OnPhoneInfo(ref PhoneInfo PhoneInfo);

        void OnNetworkChanged(int network);
    }
}
