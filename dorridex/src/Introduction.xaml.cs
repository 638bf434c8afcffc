using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;


namespace dorridex
{
    /// <summary>
    /// Interaction logic for Introduction.xaml
    /// </summary>
    public partial class Introduction : Window
    {
        public Introduction()
        {
            InitializeComponent();
            btnHelp.Click += new RoutedEventHandler(btnHelp_Click);
        }

        [DllImport("User32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// One help viewer is shared across windows through App.helpProcess. A new one is started
        /// only if none exists or the last one has exited, and it is then brought to the front.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            string strPath = App.strCurrDirectory + "\\Resources\\en-US\\Robson.chm";

            if ((App.helpProcess == null) || (App.helpProcess.HasExited == true))
            {
                App.helpProcess = System.Diagnostics.Process.Start(strPath);
            }
            // Show the window in its default size.
            SetForegroundWindow(App.helpProcess.MainWindowHandle);
            ShowWindow(App.helpProcess.MainWindowHandle, 9);
        }

        /// <summary>
        /// The close button quits the whole application with exit code 0, while Next closes this
        /// window and shows the EULA.
        /// </summary>
        private void closeWin(object sender, System.EventArgs e)
        {
            this.Close();
            System.Windows.Application.Current.Shutdown(0);
        }

        private void maxWin(object sender, System.EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void minWin(object sender, System.EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void DragWindow(object sender, System.EventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// This closes only this window and leads on to the EULA.
        /// </summary>
        private void OnNext(object sender, System.EventArgs e)
        {
               this.Close();
               new EULA().ShowDialog();
         }

     }
}
