using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace IxneRix
{
    /// <summary>
    /// Checks the server for a newer version, downloads its installer and offers to run it.
    /// </summary>
    public static class UpdateManager
    {
        /// <summary>
        /// The assembly version as "major.minor.build", build two digits: 1.2.5 gives "1.2.05".
        /// </summary>
        public static string GetCurrentVersion()
        {
            Version v = typeof(UpdateManager).Assembly.GetName().Version;
            return string.Format("{0}.{1}.{2:D2}", v.Major, v.Minor, v.Build);
        }

        /// <summary>
        /// The current version as the number the server and SimpleMessageBox use: "1.2.05" gives 1205.
        /// </summary>
        internal static int GetCurrentVersionNumber()
        {
            return int.Parse(GetCurrentVersion().Replace(".", ""));
        }

        /// <summary>
        /// Reads the server's version file and calls callback with the result, on a background
        /// thread unless bSync.
        /// </summary>
        public static void CheckUpdate(Action<tagUpdateInfo> callback, bool bSync)
        {
            string url = App.prefixOfServer + "/update/version.json";
            if (bSync)
            {
                callback(ReadUpdateInfo(url));
                return;
            }

            Thread thread = new Thread(() => callback(ReadUpdateInfo(url)));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Reads a version file ({name, version, description, url}, version like "1206") from url.
        /// An unreachable or bad file gives hasNewVer false.
        /// </summary>
        public static tagUpdateInfo ReadUpdateInfo(string url)
        {
            tagUpdateInfo info = new tagUpdateInfo();
            try
            {
                string text;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    text = client.DownloadString(url);
                }
                ObriRex.UpdateInfo update = JsonConvert.DeserializeObject<ObriRex.UpdateInfo>(text);
                info.newVersion = int.Parse(update.version);
                info.description = update.description;
                info.url = update.url;
                // The installer is kept under its own name beside the log folder, which feedback uploads.
                info.filePath = Environment.GetEnvironmentVariable("temp") + "\\evritra\\" + update.name;
                info.hasNewVer = info.newVersion > GetCurrentVersionNumber();
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("UpdateManager::ReadUpdateInfo " + e.Message, Log.MsgType.Error);
                info = new tagUpdateInfo();
            }
            return info;
        }

        /// <summary>
        /// Downloads the installer at info.url to info.filePath, keeping a file already there, and
        /// returns whether the file is there.
        /// </summary>
        public static bool DownloadNewVerion(tagUpdateInfo info)
        {
            if (string.IsNullOrEmpty(info.filePath) || File.Exists(info.filePath))
            {
                return !string.IsNullOrEmpty(info.filePath);
            }

            string partPath = info.filePath + ".part";
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(info.url, partPath);
                }
                // The installer appears under its own name only once it is complete.
                File.Move(partPath, info.filePath);
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("UpdateManager::DownloadNewVerion " + e.Message, Log.MsgType.Error);
                try
                {
                    File.Delete(partPath);
                }
                catch { }
            }
            return File.Exists(info.filePath);
        }

        /// <summary>
        /// Shows the current and new versions with the description; on OK runs the downloaded
        /// installer.
        /// </summary>
        public static void ShowUpdateDialog(tagUpdateInfo info)
        {
            if (!info.hasNewVer)
            {
                return;
            }

            SimpleMessageBox messageBox = new SimpleMessageBox(Properties.Resources.XPHONE_UPDATE_TITLE, "");
            messageBox.SetCurVersion(GetCurrentVersionNumber());
            messageBox.SetNewVersion(info.newVersion);
            if (!string.IsNullOrEmpty(info.description))
            {
                messageBox.NewVersion_Text.Text += "\n" + info.description;
            }
            // No checkbox in this dialog.
            messageBox.SetButton(3, null);
            messageBox.ShowDialog();

            if (messageBox.Result == MessageBox_Result.OK)
            {
                if (File.Exists(info.filePath))
                {
                    Process.Start(info.filePath);
                }
            }
        }
    }
}
