using System;
using System.IO;
using IxneRix.Log;
using Xunit;

namespace IxneRix.Tests
{
    public class LogTests : TestFolder
    {
        [Fact]
        public void WritesToTheDaysFileAndCleansLogFilesOlderThanAWeek()
        {
            // The log writes into this folder, so a daily file can be found and old files planted
            // beside it.
            string folder = m_folder + "/log/";
            IxneRix.Log.Log log = new IxneRix.Log.Log(folder, LogType.Daily);
            log.Write("phone lost", MsgType.Error);
            string today = folder + "UI_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            Assert.Contains("phone lost", File.ReadAllText(today));

            string old = folder + "UI_old.log";
            string recent = folder + "UI_recent.log";
            string oldOther = folder + "old.txt";
            foreach (string file in new[] { old, recent, oldOther })
            {
                File.WriteAllText(file, "");
                // Six days old stays and eight days old goes, putting the week cut-off between
                // them.
                File.SetLastWriteTime(file, DateTime.Now.AddDays(file == recent ? -6 : -8));
            }
            log.CleanLogFiles();

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            // Only UI_ log files are cleaned, so an equally old .txt must survive.
            Assert.True(File.Exists(oldOther));
            Assert.True(File.Exists(today));
        }
    }
}
