using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace IxneRix
{
    /// <summary>
    /// An application that can be told about the command line of a later instance.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Lets only one instance per user run. A later instance sends its command line over a named
    /// pipe to the first one and quits.
    /// </summary>
    public static class SingleInstance<T> where T : Application, ISingleInstanceApp
    {
        private static Mutex m_mutex;
        private static string m_pipeName;
        private static Thread m_listener;
        private static volatile bool m_stop;

        /// <summary>
        /// Returns true for the first instance (which then listens for later ones). A later instance
        /// passes its arguments to the first one and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            m_pipeName = name.Replace('\\', '_');

            bool firstInstance;
            m_mutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                m_stop = false;
                m_listener = new Thread(Listen);
                m_listener.IsBackground = true;
                m_listener.Start();
                return true;
            }

            m_mutex.Dispose();
            m_mutex = null;
            SendArgs(Environment.GetCommandLineArgs());
            return false;
        }

        /// <summary>
        /// Stops the listener and releases the mutex. Call it on the thread that called
        /// InitializeAsFirstInstance.
        /// </summary>
        public static void Cleanup()
        {
            if (m_listener != null)
            {
                m_stop = true;
                // A throwaway connection wakes the listener out of WaitForConnection.
                try
                {
                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", m_pipeName, PipeDirection.Out))
                    {
                        client.Connect(200);
                    }
                }
                catch (Exception)
                {
                }
                m_listener = null;
            }

            if (m_mutex != null)
            {
                try
                {
                    m_mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Not owned by this thread; closing the handle is enough.
                }
                m_mutex.Dispose();
                m_mutex = null;
            }
        }

        private static void SendArgs(string[] args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", m_pipeName, PipeDirection.Out))
                {
                    client.Connect(3000);
                    using (StreamWriter writer = new StreamWriter(client))
                    {
                        foreach (string arg in args)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The first instance is busy or gone; this instance quits anyway.
            }
        }

        private static void Listen()
        {
            while (!m_stop)
            {
                NamedPipeServerStream server;
                try
                {
                    server = new NamedPipeServerStream(m_pipeName, PipeDirection.In, 1);
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    using (server)
                    {
                        server.WaitForConnection();
                        if (m_stop)
                        {
                            return;
                        }

                        List<string> args = new List<string>();
                        using (StreamReader reader = new StreamReader(server))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                args.Add(line);
                            }
                        }

                        Application app = Application.Current;
                        if (app != null)
                        {
                            app.Dispatcher.BeginInvoke(new Action(() => ((T)app).SignalExternalCommandLineArgs(args)));
                        }
                    }
                }
                catch (Exception)
                {
                    // A client that broke off mid-way; wait for the next one.
                }
            }
        }
    }
}
