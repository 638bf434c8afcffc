using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Intel.SmartPinLib;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Intel.SmartPinLib.ProfileManager;
using System.IO;

namespace dorridex
{
    /// <summary>
    /// Interaction logic for NewProfile.xaml
    /// </summary>
    public partial class NewProfile : Window
    {
        # region APIImports
        /// <summary>
        /// Used to bring an already running help viewer to the front.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public NewProfile()
        {
            InitializeComponent();
            // Set up the event handler
            btnNext.Click += new RoutedEventHandler(btnNext_Click);
            btnHelp.Click += new RoutedEventHandler(btnHelp_Click);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same help file and App.helpProcess as the Manage Profiles window, so both
            // windows share one viewer.
            string strPath = App.strCurrDirectory + "\\Resources\\en-US\\Robson.chm";
            if ((App.helpProcess == null) || (App.helpProcess.HasExited))
            {
                App.helpProcess = Process.Start(strPath);
            }
            //otherwise
            SetForegroundWindow(App.helpProcess.MainWindowHandle);
            // 9 asks ShowWindow to restore the viewer if it was minimized.
            ShowWindow(App.helpProcess.MainWindowHandle, 9);
        }

        /// <summary>
        /// Event handler fired when the Next button is clicked
        /// </summary>
        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when creation throws; okToClose then keeps EnableProfile from using it.
            ProfileItem mProf = null;
            // Cleared by a bad name or an over-long path so the profile is not enabled and the
            // dialog stays open for another try.
            bool okToClose = true;

            try
            {

                // The inner catches handle the expected name errors; anything else falls to the
                // outer catch.
                try
                {
                    // Create the profile instance
                    mProf = App.profMan.CreateProfile(this.text_input.Text);
                }
                catch (ArgumentException)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("InvalidProfileName"),
                        (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    okToClose = false;
                }
                catch (PathTooLongException)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("PathTooLong"),
                        (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    okToClose = false;
                }

                // A newly created profile is made the active one straight away.
                if (okToClose)
                    // Enable it
                    App.profMan.EnableProfile(mProf.ProfileInfo);
            }
            catch (Exception ex)
            {
                // After an unexpected failure okToClose is still true, so the dialog closes
                // anyway.
                System.Windows.MessageBox.Show(String.Format("An unexpected exception occurred. Message: {0}. Stack Trace: {1}", ex.Message, ex.StackTrace));
            }
            
            //Close the dialog
            if (okToClose)
                this.Close();
        }

        #region WindowsEvents

        /// <summary> 
        /// Event handler to close the Window when the system close button is clicked
        /// </summary> 
        private void closeWin(object sender, EventArgs e)
        {
            this.Close();
            // Closing this window with its close button also ends the whole application with exit
            // code 0.
            System.Windows.Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Event handler to maximize/unmaximize the Window when the maximize button is clicked
        /// </summary>
        private void maxWin(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        /// <summary>
        /// Event handler to minimize the Window when the minimize button is clicked
        /// </summary>
        private void minWin(object sender, EventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Event handler to drag the Window when the user clicks and drags the background
        /// </summary>
        private void DragWindow(object sender, EventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Event handler for the Loaded event of the window.
        /// </summary>
        private void NewProfileLoaded(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
