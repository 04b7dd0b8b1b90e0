/*
 * Shows the messages chosen as app filters as a list of rows and lets the user remove them. At
 * construction it asks the DataManager (reached through App.twb) for the filter list and wraps
 * each tagMessageData in an AppListItem. The items are held in the plain List of AppFilterModel,
 * and the view is rebound after every change. If App.twb or its DataManager is null, the window
 * opens with an empty list. Removing a row takes it out of the list and then passes its source
 * message to the DataManager for deletion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace IxneRix
{
    /// <summary>
    /// One row of the filter list. It keeps the source message so that a removal can hand the same
    /// record back to the DataManager.
    /// </summary>
    public class AppListItem
    {
        /// <summary>
        /// Points back to the item itself, so the whole row object is exposed as a bindable
        /// property.
        /// </summary>
        public AppListItem me { get; set; }
        public string AppName { get; set; }
        public string PackageName { get; set; }
        public string AppIconUrl { get; set; }

        public tagMessageData msgData;

        /// <summary>
        /// Computed on every read by passing the stored URL to TopBarFunctions.CacheImage; no image
        /// is held in the item.
        /// </summary>
        public BitmapImage AppIcon { get { return TopBarFunctions.CacheImage(AppIconUrl); } }

        public AppListItem(String appname, string appicon, string packageName, tagMessageData msgdata)
        {
            AppName = appname;
            PackageName = packageName;
            AppIconUrl = appicon;
            me = this;
            msgData = msgdata;
        }
    }

    internal class AppFilterModel
    {
        public List<AppListItem> AppFilterArray { get; set; }
    }

    public partial class AppFilterWindow : Window
    {
        private AppFilterModel vm;
        private DataManager dm;

        public AppFilterWindow()
        {
            InitializeComponent();
            this.vm = new AppFilterModel();
            this.vm.AppFilterArray = new List<AppListItem>();

            if (App.twb != null)
            {
                dm = App.twb.GetDataManager();
            }

            if (dm != null)
            {
                AddNewAppFilter(dm.GetFilterAppList());
            }

            Refresh();
        }

        public void AddNewAppFilter(AppListItem li)
        {
            if (li == null)
            {
                return;
            }
            
            vm.AppFilterArray.Add(li);
            Refresh();
        }

        public void AddNewAppFilter(tagMessageData msg)
        {
            AppListItem li = null;
            // SMS rows show the contact name when there is one. For example, phonename null or ""
            // with phonenumber "5551234" labels the row "5551234". Other message types use
            // appName.
            if (msg.messageType == MessageType.SMS) //如果为sms
            {
                li = new AppListItem((msg.phonename != null && msg.phonename != "") ? msg.phonename : msg.phonenumber,
                    msg.iconUrl, msg.packageName, msg);
            }
            else
            {
                li = new AppListItem(msg.appName, msg.iconUrl, msg.packageName, msg);
            }            
            vm.AppFilterArray.Add(li);
            Refresh();
        }

        /// <summary>
        /// Each item already calls Refresh through the single-message overload, so a list of three
        /// messages rebinds four times, counting the final call.
        /// </summary>
        public void AddNewAppFilter(List<tagMessageData> msglist)
        {
            if (msglist == null)
            {
                return;
            }

            foreach(var item in msglist)
            {
                AddNewAppFilter(item);
            }
            Refresh();
        }

        public void DeleteAppFilter(AppListItem li)
        {
            if (li == null)
            {
                return;
            }

            vm.AppFilterArray.Remove(li);
            Refresh();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Refresh()
        {
            // List<T> raises no change notifications, so the view is forced to rebind: the context
            // is cleared and then set again. Assigning the same object a second time would not
            // update the bindings.
            this.DataContext = null;
            this.DataContext = vm;
        }

        private void Win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ListView_MouseClick(object sender, MouseButtonEventArgs e)
        {
            object item = listview.SelectedItem;
            return;
        }

        private void Remove_Btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The remove button sits inside a row template, so its DataContext is the AppListItem
            // for that row.
            AppListItem li = btn.DataContext as AppListItem;
            DeleteAppFilter(li);
            dm.DeleteFilterApp(li.msgData);
            Refresh();
        }
    }
}
