using System;
using System.IO;

namespace IxneRix.Log
{
    public enum MsgType
    {
        Unknown,
        Information,
        Warning,
        Error
    }

    public enum LogType
    {
        Daily
    }

    /// <summary>
    /// Writes messages to one file a day, "UI_yyyyMMdd.log", in the given folder. Each write opens
    /// and closes the file, so other code can copy the folder while the program runs.
    /// </summary>
    public class Log : IDisposable
    {
        private const int KeepDays = 7;

        private readonly string m_path;
        private readonly object m_lock = new object();
        private bool m_disposed = false;

        /// <summary>
        /// Daily is the only kind of log: one file a day.
        /// </summary>
        public Log(string path, LogType type)
        {
            m_path = path;
            if (!Directory.Exists(m_path))
            {
                Directory.CreateDirectory(m_path);
            }
        }

        public void Write(string text, MsgType type)
        {
            Msg msg = new Msg(text, type);
            string file = Path.Combine(m_path, "UI_" + msg.Datetime.ToString("yyyyMMdd") + ".log");
            lock (m_lock)
            {
                if (m_disposed)
                {
                    return;
                }
                // A failed write is dropped so logging never throws into its caller.
                try
                {
                    File.AppendAllText(file, "[" + type + "] " + msg.ToString());
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Deletes the folder's log files last written more than 7 days ago.
        /// </summary>
        public void CleanLogFiles()
        {
            lock (m_lock)
            {
                if (!Directory.Exists(m_path))
                {
                    return;
                }
                DateTime limit = DateTime.Now.AddDays(-KeepDays);
                foreach (string file in Directory.GetFiles(m_path, "*.log"))
                {
                    try
                    {
                        if (File.GetLastWriteTime(file) < limit)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// No file stays open between writes; after Dispose further writes are ignored.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
            }
        }
    }
}
