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

    public class ListItem
    {
        public ListItem me { get; set; }
        public string AppName { get; set; }
        public string NotifContent { get; set; }
        public string AppIconUrl { get; set; }
        public string Date { get; set; }
        public string Url { get; set; }

        public tagMessageData tagMsgHolder;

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
