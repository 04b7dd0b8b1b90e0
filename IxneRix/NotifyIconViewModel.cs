/*
 * Supplies tray-icon commands as DelegateCommand objects, built fresh on each property read. The
 * show command opens App.twb's list view when it reports showing. Otherwise it raises
 * Application.Current.MainWindow to the top. It then centres that window if
 * App.LoginSuccessfullWin is loaded and the main window is a LoginSuccessWindow, or else just
 * shows it. The other commands close the main window, shut the application down, call
 * App.ShowAboutWindow, or open a new SettingWindow. DelegateCommand forwards CanExecuteChanged to
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;



namespace IxneRix
{
    public class NotifyIconViewModel
    {

        public ICommand ShowWindowCommand
        {
            get
            {
                // A new command object is returned on every read of the property.
                return new DelegateCommand
                {
                    CommandAction = () => 
                    {
                        // The null check runs first, so IsShowing is only called on an existing
                        // twb.
                        if (App.twb != null && App.twb.IsShowing())
                        {
                            App.twb.ShowListView();
                        }
                        else
                        {
                            NativeMethodsCall.SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                            // HWND_TOP with SWP_NOMOVE and SWP_NOSIZE changes only the z-order;
                            // the zero position and size values are ignored.
                            NativeMethodsCall.SetWindowPos(new WindowInteropHelper(Application.Current.MainWindow).Handle, 
                                NativeMethodsCall.HWND_TOP, 0, 0, 0, 0,
                                NativeMethodsCall.SWP_NOMOVE | NativeMethodsCall.SWP_NOSIZE);
                                
                            if(App.LoginSuccessfullWin != null && App.LoginSuccessfullWin.IsLoaded)
                            {
                                // The as-cast gives null when the main window is some other type,
                                // and then nothing is centred or shown.
                                LoginSuccessWindow lsWin = Application.Current.MainWindow as LoginSuccessWindow;
                                if(lsWin != null)
                                {
                                    lsWin.ShowCentered();
                                }
                            }else
                            {
                                Application.Current.MainWindow.Show();
                            }
                            
                        }
                    }, 
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => Application.Current.MainWindow.Close(),
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        public ICommand ExitApplicationCommand
        {
            get
            {
                // No CanExecuteFunc is set, so this command is always executable.
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }

        public ICommand AboutAppCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () => App.ShowAboutWindow() };
            }
        }

        public ICommand SettingsAppCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () =>
                    {
                        // Each execution opens a separate new settings window.
                        SettingWindow sw = new SettingWindow();
                        sw.Show();
                    } 
                };
            }
        }

    }

    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set before Execute runs.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // A null CanExecuteFunc means the command is always executable.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            // Listeners are notified whenever WPF suggests a requery, not when the values the
            // lambdas read change.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

}
