using System;
using System.IO;
using System.IO.Compression;

namespace IxneRix
{
    public static class ZipFileHelper
    {
        /// <summary>
        /// Zips the contents of dir into zipPath, replacing an existing zip. On failure no
        /// (partial) zip is left behind and false is returned.
        /// </summary>
        public static bool ZipDirectory(string dir, string zipPath)
        {
            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                ZipFile.CreateFromDirectory(dir, zipPath);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
    }
}
