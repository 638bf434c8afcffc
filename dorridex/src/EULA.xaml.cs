/*
 * Shows the license agreement window. When it loads, an RTF file from a resources folder beside
 * the executing assembly is read into the rich text box. Accepting stores a true flag under
 * SMARTPIN_EULA_KEY and closes only this window. Declining after a Yes/No prompt, or the close
 * button, shuts the application down with exit code 0. The help button shares App.helpProcess with
 * other windows, so one help viewer is reused while it runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Intel.SmartPinLib.Reg;
using Microsoft.Win32;

namespace dorridex
{
    /// <summary>
    /// Interaction logic for EULA.xaml
    /// </summary>
    public partial class EULA : Window
    {
        public EULA()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(EULA_Loaded);
            btnHelp.Click +=new RoutedEventHandler(btnHelp_Click);
        }

        [DllImport("User32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help file is located from App.strCurrDirectory, not from the assembly location
            // that EULA_Loaded uses for the agreement text.
            string strPath = App.strCurrDirectory + "\\Resources\\en-US\\Robson.chm";

            // A new viewer is started only when none has been started yet or the previous one has
            // exited; otherwise the running one is brought forward.
            if ((App.helpProcess == null) || (App.helpProcess.HasExited == true))
            {
                App.helpProcess = System.Diagnostics.Process.Start(strPath);
            }
            // Show the window in its default size.
            SetForegroundWindow(App.helpProcess.MainWindowHandle);
            // 9 is SW_RESTORE, which returns a minimized or maximized viewer to its normal size
            // and position.
            ShowWindow(App.helpProcess.MainWindowHandle, 9);
        }
        private void EULA_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // The path comes from the executing assembly's directory, so it does not
                    // depend on the process working directory.
                    String installPath = Assembly.GetExecutingAssembly().Location;
                    installPath = System.IO.Path.GetDirectoryName(installPath);
                    String eulapath = installPath + "\\resources\\en-US\\eula.rtf";
                    using (FileStream fileStream = File.OpenRead(eulapath))
                    {
                        // The range spans the whole document, so loading replaces any existing
                        // content with the RTF text.
                        TextRange range = new TextRange(this.EULARichText.Document.ContentStart, this.EULARichText.Document.ContentEnd);
                        range.Load(fileStream, DataFormats.Rtf);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // If the file is missing or cannot be read as RTF, the exception message is
                    // shown and the window stays open.
                    MessageBox.Show(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to read registry in EULA_Loaded: '{0}'", ex);
            }
        }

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

        private void OnEULAAccept(object sender, System.EventArgs e)
        {
            // Unlike declining or closing, accepting never calls Shutdown; it stores the flag and
            // closes only this window.
            RegistryKey mainKey = SmartPinRegistry.GetSmartPinKey(true);
            SmartPinRegistry.SetBoolValue(mainKey, SmartPinRegistry.SMARTPIN_EULA_KEY, true);
            this.Close();
        }

        private void OnEULADecline(object sender, System.EventArgs e)
        {
            // The prompt text and caption both come from resources; answering No leaves the
            // agreement open.
            MessageBoxResult result = MessageBox.Show((string)this.FindResource("QuitSure"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
                System.Windows.Application.Current.Shutdown(0);
            }
        }
    }
}
