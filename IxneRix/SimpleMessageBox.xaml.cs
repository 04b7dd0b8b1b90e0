/*
 * Provides a draggable dialog with a title, two text lines, two buttons and a checkbox, serving
 * both yes/no questions and version notices. The constructors fill in the title and first line and
 * label the buttons from resources. SetContent, SetButton, SetCurVersion and SetNewVersion then
 * change or hide single parts before the dialog is shown. A button click sets DialogResult, which
 * ends ShowDialog, and stores the matching MessageBox_Result. Toggling the checkbox passes its
 * state to the delegate given to the four-argument constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneRix
{
    /// <summary>
    /// Interaction logic for SimpleMessageBox.xaml
    /// </summary>
    public partial class SimpleMessageBox : Window
    {
        private string mStrTitle;
        private string mStrContent;
        private Window mParent;
        private Delegate mChkCallBack;
        /// <summary>
        /// Stays at the enum's default value if the window closes without either button being
        /// clicked.
        /// </summary>
        private MessageBox_Result result;
        public MessageBox_Result Result
        {
            get
            {
                return result;
            }
        }
        public SimpleMessageBox()
        {
            InitializeComponent(); 
        }

        public SimpleMessageBox(string title, string content)
        {
            InitializeComponent();
            mStrTitle = title;
            mStrContent = content;
            CurVersion_Text.Text = mStrContent;
            NewVersion_Text.Text = "";
            TextTitle.Text = mStrTitle;
            Update_Now_Btn.Content = Properties.Resources.XPHONE_YES_TEXT;
            Update_Next_Btn.Content = Properties.Resources.XPHONE_NO_TEXT;

        }
        /// <summary>
        /// When chkCallBack is null, clicking the checkbox does nothing.
        /// </summary>
        public SimpleMessageBox(Window parent,string title, string content,Delegate chkCallBack)
        {
            InitializeComponent();
            mParent = parent;
            mChkCallBack = chkCallBack;
            mStrTitle = title;
            mStrContent = content;
            CurVersion_Text.Text = mStrContent;
            NewVersion_Text.Text = "";
            TextTitle.Text = mStrTitle;
            Update_Now_Btn.Content = Properties.Resources.XPHONE_YES_TEXT;
            Update_Next_Btn.Content = Properties.Resources.XPHONE_NO_TEXT;
        }
        /// <summary>
        /// Index 1 targets the first text line and 2 the second; other indexes are ignored. A null
        /// or empty string hides the line instead of setting it, and Hidden keeps the line's layout
        /// space.
        /// </summary>
        public void SetContent(int index,string str)
        {
            switch(index)
            {
                case 1:
                    if (str != "" && str != null)
                    {
                        mStrContent = str;
                        CurVersion_Text.Text = mStrContent;
                    }
                    else
                    {
                        CurVersion_Text.Visibility = Visibility.Hidden;
                    }
                    break;
                case 2:
                    if (str != "" && str != null)
                    {
                        mStrContent = str;
                        NewVersion_Text.Text = mStrContent;
                    }
                    else
                    {
                        NewVersion_Text.Visibility = Visibility.Hidden;
                    }
                    break;

            }
        }

        /// <summary>
        /// Index 1 is the yes button, 2 the no button, 3 the checkbox; other indexes are ignored.
        /// Null or empty hides the element instead of labelling it.
        /// </summary>
        public void SetButton(int index , string str)
        {
            switch(index)
            {
                case 1:
                    if (str != "" && str != null)
                    {
                        Update_Now_Btn.Content = str;
                    }
                    else
                    {
                        Update_Now_Btn.Visibility = Visibility.Hidden;
                    }
                    break;
                case 2:
                     if (str != "" && str != null)
                    {
                        Update_Next_Btn.Content = str;
                    }
                    else
                    {
                        Update_Next_Btn.Visibility = Visibility.Hidden;
                    }
                    break;

                case 3:
                     if (str != "" && str != null)
                    {
                        
                        Supress_ChkBox.Content = str;
                    }
                    else
                    {
                        Supress_ChkBox.Visibility = Visibility.Hidden;
                        // Hiding the checkbox also shrinks the window by 40, and this happens
                        // again on every such call, so repeating it keeps reducing the height.
                        Height = Height - 40;
                    }
                    break;

            }

        }

        /// <summary>
        /// Setting DialogResult ends ShowDialog with true; Result lets callers tell OK apart from
        /// other ways of closing.
        /// </summary>
        private void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            result = MessageBox_Result.OK;
        }

        private void OnUpdateNextClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            result = MessageBox_Result.Cancel;
        }

        /// <summary>
        /// DragMove requires the left button to be down, which the MouseLeftButtonDown wiring
        /// guarantees.
        /// </summary>
        private void Win_MouseLeftButtonDown(object sender, EventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The number's first four decimal digits become "a.b.cd", e.g. 1203 gives "1.2.03" and
        /// 12345 gives "1.2.34"; fewer than four digits makes str[3] throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetCurVersion(int ver)
        {
            string str = string.Format("{0}", ver);
            string ver_str = string.Format("{0}.{1}.{2}{3}", str[0], str[1], str[2], str[3]);
            CurVersion_Text.Text = Properties.Resources.XPHONE_CUR_VERION + ver_str;


        }
        public void SetNewVersion(int ver)
        {
            string str = string.Format("{0}",ver);
            string ver_str = string.Format("{0}.{1}.{2}{3}", str[0], str[1], str[2], str[3]);
            NewVersion_Text.Text = Properties.Resources.XPHONE_NEW_VERION + ver_str;
        }

        private void Supress_ChkBox_Click_1(object sender, RoutedEventArgs e)
        {
            if (mChkCallBack != null)
            {
                // IsChecked is a bool? and is passed boxed, null for the indeterminate state, so
                // the delegate must accept one argument of that type.
                mChkCallBack.DynamicInvoke(Supress_ChkBox.IsChecked);
            }
        }

        /// <summary>
        /// This route reports false through DialogResult but leaves Result unchanged.
        /// </summary>
        private void Closed(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


    }
}
