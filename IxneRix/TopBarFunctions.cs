/*
 * Static helpers shared by the windows: placing a window horizontally on the primary screen,
 * choosing network and battery visuals from phone info, asking the phone to delete a notification,
 * converting phone timestamps and loading icons through a local disk cache. The positioning
 * helpers only ever change Left. The logging and image-cache helpers swallow exceptions, doing
 * nothing or returning null, so callers never see a failure from them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;



namespace IxneRix
{
    class TopBarFunctions
    {
        public static void CenterWindowOnScreen(Window wnd)
        {
            if (wnd != null)
            {
                // Example: a screen 1920 wide and a window 400 wide give Left = 960 - 200 = 760.
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double windowWidth = wnd.Width;
                wnd.Left = (screenWidth / 2) - (windowWidth / 2);
            }
        }

        public static void FixWindowOnScreenRight(Window wnd, double offset)
        {
            if (wnd != null)
            {
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double windowWidth = wnd.Width;
                // Keeps the window's right edge offset units from the screen's right edge; 1920,
                // 400 and 10 give a Left of 1510.
                wnd.Left = screenWidth - windowWidth - offset;
            }
        }

        public static void AdjustPositionByHideBarLeft(Window wnd, double left)
        {
            if (wnd == null)
            {
                return;
            }

            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenMiddle = screenWidth / 2;
            // In the left half of the screen, the window opens 17 units to the right of left. In
            // the right half, it extends leftwards so its right edge sits 100 units past left.
            // Example on a 1920 screen: left 1500 and width 400 give 1500 - 300 = 1200.
            if (left <= screenMiddle)
            {
                wnd.Left = left + 17;
            }
            else
            {
                wnd.Left = left - (wnd.Width - 100);
            }
        }

        public static string[] GetNetTypeImagePath(tagPhoneInfo phoneInfo)
        {
            // Indices 0, 1 and 2 hold the normal, hover and pressed images. Any network type
            // without its own case falls to the default and gets the Wi-Fi set.
            string[] netTypePath = new string[3];
            switch (phoneInfo.netType)
            {
                case NetworkType.NT_2G:
                    {
                        netTypePath[0] = "pack://application:,,,../images/network_2g_normal.png";
                        netTypePath[1] = "pack://application:,,,../images/network_2g_hover.png";
                        netTypePath[2] = "pack://application:,,,../images/network_2g_pressed.png";
                        break;
                    }
                case NetworkType.NT_3G:
                    {
                        netTypePath[0] = "pack://application:,,,../images/network_3g_normal.png";
                        netTypePath[1] = "pack://application:,,,../images/network_3g_hover.png";
                        netTypePath[2] = "pack://application:,,,../images/network_3g_pressed.png";
                        break;
                    }
                case NetworkType.NT_4G:
                    {
                        netTypePath[0] = "pack://application:,,,../images/network_4g_normal.png";
                        netTypePath[1] = "pack://application:,,,../images/network_4g_hover.png";
                        netTypePath[2] = "pack://application:,,,../images/network_4g_pressed.png";
                        break;
                    }
                case NetworkType.NT_WIFI:
                    netTypePath[0] = "pack://application:,,,../images/network_wifi_normal.png";
                    netTypePath[1] = "pack://application:,,,../images/network_wifi_hover.png";
                    netTypePath[2] = "pack://application:,,,../images/network_wifi_pressed.png";
                    break;
                default:
                    netTypePath[0] = "pack://application:,,,../images/network_wifi_normal.png";
                    netTypePath[1] = "pack://application:,,,../images/network_wifi_hover.png";
                    netTypePath[2] = "pack://application:,,,../images/network_wifi_pressed.png";
                    break;
            }
            return netTypePath;
        }

        /// <summary>
        /// calculate the height of battery grey
        /// </summary>
        public static double BatteryPercentToHeight(tagPhoneInfo phoneInfo)
        {
            // Scales the percentage onto a height of 20 units: 50 gives 10 and 100 gives 20.
            return 20.0 * phoneInfo.batteryPercent / 100.0;
        }

        public static void DeleteNotification(tagMessageData message)
        {
            // Only notification messages are sent to the phone for deletion; other kinds are
            // ignored.
            if (message.IsNotification())
            {
                XPhoneTransportComLib.Notification notification = new XPhoneTransportComLib.Notification();
                notification.token = message.token;
                notification.id = message.messageID;
                notification.desc = message.messageContent;
                notification.packageName = message.phonenumber;
                notification.time = message.messageTime;
                App.XPhoneComLib.DeleteNotification(null, ref notification);
            }
        }

        public static Matrix CalculateDpiFactors()
        {
            Window window = Application.Current.MainWindow;
            PresentationSource source = PresentationSource.FromVisual(window);
            // M11 and M22 of TransformToDevice are device pixels per WPF unit, for example 1.25 at
            // 120 DPI. The main window must already be shown, because FromVisual needs it to be
            // connected to a presentation source.
            Matrix dpiFactor = source.CompositionTarget.TransformToDevice;
            return dpiFactor;
        }

        public static void LOG(string logstr, Log.MsgType logtype)
        {
            // Any exception from App.WriteLog is dropped, so logging can be called anywhere
            // without its own try block.
            try
            {
                App.WriteLog(logstr, logtype);
            }
            catch (Exception e)
            {
            }
        }

        public static DateTime TimeCover(Int64 time)
        {
            // time is in milliseconds, at 10000 ticks each, plus 288000000000 ticks (8 hours).
            // Because ticks count from year 1, the result is added onto 1970-01-01.
            // Example: 0 becomes 1970-01-01 08:00.
            DateTime result = new DateTime(time * 10000 + 288000000000);
            return new DateTime(1970, 1, 1).AddTicks(result.Ticks);
        }

        public static BitmapImage CacheImage(string imageUrl)
        {
            try
            {
                // Icons are cached in a Cache folder beside the executable, which is created on
                // first use.
                string iconCacheDir = System.AppDomain.CurrentDomain.BaseDirectory + "Cache";
                if (!Directory.Exists(iconCacheDir))
                {
                    Directory.CreateDirectory(iconCacheDir);
                }

                string imageName = imageUrl;
                // The cache file name is the text after the last slash or backslash of the URL.
                int index = imageName.LastIndexOfAny(new char[] { '/', '\\' });
                if (index >= 0)
                {
                    imageName = imageName.Substring(index + 1);
                }
                string iconPath = iconCacheDir + "\\" + imageName;
                string fullCacheDir = Path.GetFullPath(iconCacheDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Rejects any name whose full path falls outside the cache folder. For example, a
                // URL ending in /.. resolves to the executable's folder and returns null. The
                // trailing separator added to fullCacheDir stops a sibling folder such as CacheX
                // from passing the check.
                if (!Path.GetFullPath(iconPath).StartsWith(fullCacheDir, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                BitmapImage iconImage = new BitmapImage();
                iconImage.BeginInit();
                // A cached file is loaded from disk. Otherwise the image is downloaded and, once
                // DownloadCompleted fires, re-encoded as PNG and written under the cache name so
                // later calls find it. The handler is attached before UriSource and EndInit, so it
                // is in place when loading starts.
                if (File.Exists(iconPath))
                {
                    iconImage.UriSource = new Uri(iconPath);
                }
                else
                {
                    iconImage.DownloadCompleted += delegate(object o, EventArgs earg)
                    { 
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(o as BitmapImage));
                        using (FileStream stream = new FileStream(iconPath, FileMode.Create))
                        {
                            encoder.Save(stream);
                        }
                    };
                    iconImage.UriSource = new Uri(imageUrl);
                }
                iconImage.EndInit();

                return iconImage;
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed URL or an I/O error, yields null.
                return null;
            }
        }

        public static Point GetMousePosition()
        {
            // Copies the X and Y filled in by NativeMethodsCall.GetCursorPos into a WPF Point.
            NativeMethodsCall.Win32Point w32Mouse = new NativeMethodsCall.Win32Point();
            NativeMethodsCall.GetCursorPos(ref w32Mouse);
            return new Point(w32Mouse.X, w32Mouse.Y);
        }
    }
}
