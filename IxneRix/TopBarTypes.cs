using System.Collections.Generic;

namespace IxneRix
{
    public delegate void ListViewDelegate_Show();
    public delegate void ListViewDelegate_Hide(bool bAnimation);
    public delegate void ListViewDelegate_DeleteAllItem();
    public delegate void ListViewDelegate_SelectedChange(int index);
    public delegate void ListViewDelegate_DeleteItem(object item, bool delSameKind);
    public delegate void ListViteDelegate_ItemLoaded(object item);
    public delegate void ListViteDelegate_ItemUnLoad();

    /// <summary>
    /// Registry value "topBarOpenMode": 1 Click, 0 Auto.
    /// </summary>
    public enum TopBarOpenMode
    {
        Auto,
        Click
    }

    /// <summary>
    /// What the rest of the program calls on App.twb.
    /// </summary>
    public interface ITopBarManager
    {
        void ShowTopbar();
        void DestoryTopbar();
        bool IsShowing();
        void BeginTopbarBreath();
        void StopTopbarBreath();
        void ShowTopHideBar();
        void SetConnectStatus(XPhone_Status status);
        void RecvMessageData(tagMessageData message);
        void RecvMessageData(List<tagMessageData> messageList, bool bFirstInit);
        void DeleteMessageData(tagMessageData message);
        bool IsMessageDataExist(tagMessageData message);
        void EnableFileManager(bool bEnable);
        void NewVersionUpdate(tagUpdateInfo updateInfo);
        void ShowListView();
        void HideListView();
        DataManager GetDataManager();
    }

    public class TopBarManagerInstance
    {
        public static ITopBarManager CreateInstance()
        {
            return new TopBarManager();
        }
    }
}
