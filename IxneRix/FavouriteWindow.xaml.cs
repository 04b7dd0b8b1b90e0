/*
 * Shows the user's favourite notifications and opens one when it is clicked. FavouriteWindow loads
 * favourite tagMessageData records from the DataManager (reached through App.twb) and wraps each
 * in a ListItem. The items are held in FavouriteViewModel's plain List, and the view is rebound
 * after each change. Clicking a row opens its URL in the default handler when the URL is an
 * absolute http or https address. Otherwise the row shows a NotificationDetailWindow dialog.
 * Removing a row takes it out of the list and then asks the DataManager to delete the favourite.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace IxneRix
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    internal class FavouriteViewModel
    {
        public List<ListItem> FavouriteArray { get; set; }
    }

    /// <summary>
    /// One favourite row. It keeps the source message for the detail dialog and for deletion.
    /// </summary>
    public class ListItem
    {
        /// <summary>
        /// Self reference that exposes the whole item as a bindable property.
        /// </summary>
        public ListItem me { get; set; }
        public string AppName { get; set; }
        public string NotifContent { get; set; }
        public string AppIconUrl { get; set; }
        public string Date { get; set; }
        public string Url { get; set; }

        public tagMessageData tagMsgHolder;

        /// <summary>
        /// Computed on each read through TopBarFunctions.CacheImage from the stored URL.
        /// </summary>
        public BitmapImage AppIcon { get { return TopBarFunctions.CacheImage(AppIconUrl); } }

        public ListItem(string appname, string notifcontent, string appicon, string date, string url, tagMessageData tagMsg)
        {  
            AppName = appname;
            NotifContent = notifcontent;
            AppIconUrl = appicon;
            Date = date;            
            Url = url;
            me = this;
            tagMsgHolder = tagMsg;
        }       
    }
}

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for FavouriteWindow.xaml
    /// </summary>
    public partial class FavouriteWindow : Window
    {
        private FavouriteViewModel vm;
        private DataManager dm;

        public FavouriteWindow()
        {
            InitializeComponent();
            vm = new FavouriteViewModel();
            vm.FavouriteArray = new List<ListItem>();
            if(App.twb != null){
                dm = App.twb.GetDataManager();
            }
            if (dm != null)
            {
                AddNewFavourite(dm.GetFavoriteNtfList());
            }
        }

        private void AddNewFavourite(ListItem li)
        {
            if (li == null)
            {
                return;
            }
            vm.FavouriteArray.Add(li);
            Refresh();
        }

        public void AddNewFavourite(tagMessageData msg)
        {
            ListItem li = null;
            // SMS rows are titled with the contact name, falling back to the phone number when the
            // name is null or "". Other messages are titled with phonenumber directly.
            if (msg.messageType == MessageType.SMS)
            {
                li = new ListItem(((msg.phonename != null) && (msg.phonename != "")) ? msg.phonename : msg.phonenumber,
                        msg.messageContent,
                        msg.iconUrl,
                        msg.favoriteTime, msg.contentUrl, msg);
            }
            else
            {
                li = new ListItem(msg.phonenumber,
                        msg.messageContent,
                        msg.iconUrl,
                        msg.favoriteTime, msg.contentUrl, msg);
            }

            vm.FavouriteArray.Add(li);
            Refresh();
        }

        public void AddNewFavourite(List<tagMessageData> msgList)
        {
            if (msgList == null)
            {
                return;
            }

            // Each call to the single-message overload already refreshes, so n messages cause n+1
            // rebinds.
            for (int i = 0; i < msgList.Count; i++)
            {
                tagMessageData msgData = msgList[i];
                AddNewFavourite(msgData);
            }
            Refresh();
        }

        public void DeleteFavourite(ListItem li)
        {
            if (li == null)
            {
                return;
            }
            vm.FavouriteArray.Remove(li);
            Refresh();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Refresh()
        {
            // List<T> does not notify the view of changes, so the DataContext is cleared and set
            // again to make every binding re-read.
            this.DataContext = null;
            this.DataContext = vm;
        }

        private void Win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ListView_MouseClick(object sender, MouseButtonEventArgs e)
        {
            object o = listview.SelectedItem;
            if (o == null)
            {
                return;
            }
            ListItem li = o as ListItem;
            if (li != null )
            {
                // A URL that passes ToWebUri is opened by the shell. Any other value falls back to
                // the in-app detail dialog.
                Uri webUri = ToWebUri(li.Url);
                if (webUri != null)
                {
                    System.Diagnostics.Process.Start(webUri.AbsoluteUri);
                }
                else
                {
                    tagMessageData msgData = li.tagMsgHolder;
                    NotificationDetailWindow win = new NotificationDetailWindow(msgData);
                    if (msgData.messageType == MessageType.SMS)
                    {
                        // SMS messages get a different dialog title before the dialog is shown
                        // modally.
                        win.ChangeSMSTitle();
                    }
                    win.ShowDialog();
                }

            }
        }

        private static Uri ToWebUri(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
            {
                return null;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return null;
            }
            return uri;
        }

        private void Remove_Btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The button's DataContext is the ListItem of the row it sits in.
            ListItem li = btn.DataContext as ListItem;
            DeleteFavourite(li);
            Refresh();
            dm.DeleteFavoriteNtf(li.tagMsgHolder);


        }
    }
}
