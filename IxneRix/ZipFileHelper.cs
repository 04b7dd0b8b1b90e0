using System;
using System.IO;
using System.IO.Compression;

namespace IxneRix
{
    public static class ZipFileHelper
    {
        /// <summary>
        /// Zips the contents of dir into zipPath, replacing an existing zip. A failure is logged;
        /// the caller checks whether the zip is there.
        /// </summary>
        public static void ZipDirectory(string dir, string zipPath)
        {
            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                ZipFile.CreateFromDirectory(dir, zipPath);
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("ZipFileHelper::ZipDirectory error:" + e.Message, Log.MsgType.Error);
            }
        }
    }
}
