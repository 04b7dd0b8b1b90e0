/*
 * Collects feedback as seven yes/no flags and free text, then uploads it with a zipped copy of a
 * log folder under the temp directory to the server's feedback endpoint on a worker thread.
 * OnCheckboxClick scans the checkboxes gathered in the constructor, plus the message box, so
 * Submit shows only when there is something to send. On submit the window hides, fills the
 * dictionary the thread captures, starts the thread and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Threading;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for FeedbackWindow.xaml
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// Read only at submit, each sent as 1 or 0 under the Name of its checkbox; nothing in this
        /// class sets them.
        /// </summary>
        public bool bConnFail { get; set; }
        public bool bBadPerformance { get; set; }
        public bool bCrash { get; set; }
        public bool bFewFeatures { get; set; }
        public bool bDelay { get; set; }
        public bool bNoNotification { get; set; }
        public bool bHardToUse { get; set; }
        List<System.Windows.Controls.CheckBox> CheckBoxList;
        /// <summary>
        /// Static, so all feedback windows share it and a second upload waits until the first has
        /// finished with the temp folders.
        /// </summary>
        private static object lockObj = new object();
        private static Dictionary<string, object> survey = new Dictionary<string,object>();

        public FeedbackWindow()
        {
            InitializeComponent();
            Messaeg_Input.TextChanged += new TextChangedEventHandler(OnMessageInputChanged);
            CheckBoxList = new List<System.Windows.Controls.CheckBox>();
            CheckBoxList.Add(ConnFail);
            CheckBoxList.Add(BadPerformance);
            CheckBoxList.Add(Crash);
            CheckBoxList.Add(FewFeatures);
            CheckBoxList.Add(Delay);
            CheckBoxList.Add(NoNotification);
            CheckBoxList.Add(HardToUse);
            this.DataContext = this;
        }

        private void Win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SubmmitBtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.Hide();
					
            // Each submit fills a fresh dictionary, so an earlier upload thread keeps its own.
            Dictionary<string, object> data = survey = new Dictionary<string,object>();
            survey.Add(ConnFail.Name, bConnFail ? 1 : 0);
            survey.Add(BadPerformance.Name, bBadPerformance ? 1 : 0);
            survey.Add(Crash.Name, bCrash ? 1 : 0);
            survey.Add(FewFeatures.Name, bFewFeatures ? 1 : 0);
            survey.Add(Delay.Name, bDelay ? 1 : 0);
            survey.Add(NoNotification.Name, bNoNotification ? 1 : 0);
            survey.Add(HardToUse.Name, bHardToUse ? 1 : 0);
            survey.Add("Content", Messaeg_Input.Text);
            if(Application.Current.MainWindow is LoginWindow)
            {
                // The name comes from the main window only when it is the login window; a null
                // name there, or any other main window, sends an empty string.
                survey.Add("username", (Application.Current.MainWindow as LoginWindow).curUsername ?? "");
            }
            else
            {
                survey.Add("username", "");

            }

            // A new Thread is a foreground thread by default, so the process stays alive until the
            // upload ends even after the window closes.
            Thread th = new Thread(() =>
            {
                lock (lockObj)
                {
                    string temp = Environment.GetEnvironmentVariable("temp");
                    temp += @"\evritra";
                    string xphone = temp + @"\xphone";
                    string xphone1 = temp + @"\xphone1";
                    // The zip name joins year, month, day, hour and minute with no separators or
                    // zero padding.
                    string logfile = temp + @"\logs" + string.Format("{0}{1}{2}{3}{4}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute) + ".zip";
                    // The zip is built from a copy of the log folder; if the copy or the zip is
                    // missing, nothing is uploaded, survey answers included.
                    CommonFunctions.CopyFolder(xphone, xphone1);

                    if (Directory.Exists(xphone1))
                    {
                        ZipFileHelper.ZipDirectory(xphone1, logfile);
                        if (File.Exists(logfile))
                        {
                            CommonFunctions.HttpUploadFile(App.prefixOfServer + "/feedback/publish", logfile, data);
                            File.Delete(logfile);
                            try { Directory.Delete(xphone1, true); }
                            catch { }
                        }
                    }
                }            
            });

            th.Start();

            Close();
        }

        private void CancelBtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMessageInputChanged(object sender, EventArgs e)
        {
            OnCheckboxClick(null, null);
        }

        private void OnCheckboxClick(object sender, RoutedEventArgs e)
        {
            Boolean bChecked = false;
	        foreach(CheckBox cb in CheckBoxList)
	        {
                if(cb.IsChecked == true)
		        {
			        bChecked = true;
			        break;
		        }
	        }

            // With no box checked, a non-empty message alone still enables Submit.
            if(!bChecked && Messaeg_Input.Text != "")
            {
                bChecked = true;
            }

	        // Hidden rather than Collapsed keeps the button's place in the layout.
	        if(bChecked)
		        SubmitBtn.Visibility = System.Windows.Visibility.Visible;
	        else
		        SubmitBtn.Visibility = System.Windows.Visibility.Hidden;
        }

    }
}
