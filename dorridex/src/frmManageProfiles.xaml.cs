/*
 * Window for managing saved profiles: it lists App.Profiles and offers rename, duplicate, export
 * and delete through a context menu and per-row buttons, plus import, help and done buttons. Each
 * action reads the selected ProfileInfoItem and hands it to the shared App.profMan, which does the
 * actual work. Rename and delete refuse the profile whose name matches App.profMan.CurrentProfile.
 * Per-row buttons first select their own ListBoxItem so the shared SelectedItem path can be
 * reused. The window places and sizes itself from the application's main window and can be dragged
 * by its background.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Intel.SmartPinLib;
using System.Windows.Threading;
using System.Windows.Input;
using System.Diagnostics;
using System.Runtime.InteropServices;
using dorridex.Properties;
using Intel.SmartPinLib.ProfileManager;

namespace dorridex
{
    /// <summary>
    /// Interaction logic for ManageProfiles.xaml
    /// </summary>
    public partial class ManageProfiles : Window
    {

        # region APIImports
        /// <summary>
        /// SetForegroundWindow and ShowWindow are used only by the help button, to bring the help
        /// viewer's window to the front.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);
        #endregion

        private App _theApp = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ManageProfiles()
        {
            // Position is taken from Application.Current.MainWindow, so that window must exist
            // before this one is built. For example, a main window at Left 100, Top 200 puts this
            // one at Left 155, Top 350.
            Window parentWindow = Application.Current.MainWindow;
            this.Top = parentWindow.Top + 150;
            this.Left = parentWindow.Left + 55;
            InitializeComponent();
            // The list shows the shared App.Profiles collection directly, so the context-menu and
            // row-button handlers get their items from it through SelectedItem.
            listProfiles.ItemsSource = App.Profiles;
            //Setup the Event Handlers
            btnDone.Click += new RoutedEventHandler(btnDone_Click);
            btnImport.Click += new RoutedEventHandler(btnImport_Click);
            // Set up the context menu event handlers
            this.miDeleteItem.Click += new RoutedEventHandler(this.miDeleteItem_Click);
            this.miDuplicate.Click += new RoutedEventHandler(this.miDuplicate_Click);
            this.miExport.Click += new RoutedEventHandler(this.miExport_Click);
            this.miRename.Click += new RoutedEventHandler(this.miRename_Click);
            this.btnHelp1.Click += new RoutedEventHandler(this.btnHelp1_Click);

            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ManageProfiles_MouseLeftButtonDown);
            //Set the dimensions of the window
            this.Width = parentWindow.Width - 80;
            // For a 600 x 500 main window this gives 520 x 290.
            this.Height = parentWindow.Height - 210;

            this._theApp = (App)(App.Current);
        }

        private void btnHelp1_Click(object sender, RoutedEventArgs e)
        {
            // The help file is located relative to App.strCurrDirectory.
            string strPath = App.strCurrDirectory + "\\Resources\\en-US\\Robson.chm";
            // A new help process starts only when none was launched yet or the last one has
            // exited. Otherwise the stored App.helpProcess is reused, so repeated clicks do not
            // open extra viewers.
            if ((App.helpProcess == null) || (App.helpProcess.HasExited))
            {
                App.helpProcess = Process.Start(strPath);
            }
            //otherwise
            SetForegroundWindow(App.helpProcess.MainWindowHandle);
            ShowWindow(App.helpProcess.MainWindowHandle, 9);
        }

        #region Context menu events
        /// <summary>
        /// Event handler event when the Rename context menu item is clicked
        /// </summary>
        void miRename_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then the menu item does nothing.
            if (this.listProfiles.SelectedIndex >= 0)
            {        
                try
                {
                    Intel.SmartPinLib.ProfileManager.ProfileInfoItem item = (Intel.SmartPinLib.ProfileManager.ProfileInfoItem)this.listProfiles.SelectedItem;
                    // The active profile is recognized by Name, not by object identity.
                    if (item.Name == App.profMan.CurrentProfile.ProfileInfo.Name)
                    {
                        MessageBox.Show((string)this.FindResource("CannotRenameActiveProfile"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    RenameProfileDialog dlg = new RenameProfileDialog(item);
                    // ShowDialog blocks until the rename dialog closes; the rename itself is
                    // carried out inside that dialog through App.profMan.
                    dlg.ShowDialog();

                }
                catch (Exception ex)
                {
                    // Any failure while opening the rename dialog is reported with its message and
                    // stack trace instead of propagating.
                    MessageBox.Show(String.Format("An unexpected exception occurred. Message: {0}. Stack Trace: {1}", ex.Message, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Event handler when the Export Profile context menu item is clicked
        /// </summary>
        void miExport_Click(object sender, RoutedEventArgs e)
        {
            ProfileInfoItem item = (ProfileInfoItem)this.listProfiles.SelectedItem;
            // SelectedItem is null when no row is selected.
            if (item == null)
                return;
            ExportProfile(item);
        }

        /// <summary>
        /// Event handler when the Export Profile button is clicked on the profile list view
        /// </summary>
        private void btnExportProfile(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Helpers.getAncestor walks up from the clicked button to its containing ListBoxItem.
            // Selecting that row first makes SelectedItem refer to the row whose button was
            // pressed, not the one selected before.
            ListBoxItem lbItem = (ListBoxItem)Helpers.getAncestor(btn, typeof(ListBoxItem));
            lbItem.IsSelected = true;
            ProfileInfoItem item = (ProfileInfoItem)this.listProfiles.SelectedItem;
            ExportProfile(item);
        }

        /// <summary>
        /// Helper method to export a profile to a XML file
        /// </summary>
        private void ExportProfile(ProfileInfoItem item)
        {
            // The folder picker comes from Windows Forms; the profile is written into whichever
            // folder is chosen.
            System.Windows.Forms.FolderBrowserDialog saveFolderDlg = new System.Windows.Forms.FolderBrowserDialog();
            saveFolderDlg.Description = (string)this.FindResource("SelectFolderExport");
            saveFolderDlg.ShowDialog();
            // Export runs only when a folder path came back; an empty path, as when nothing was
            // chosen, skips it.
            if (!String.IsNullOrEmpty(saveFolderDlg.SelectedPath))
                App.profMan.Export(item, saveFolderDlg.SelectedPath);
        }

        /// <summary>
        /// Event handler when the Duplicate Profile context menu item is clicked
        /// </summary>
        void miDuplicate_Click(object sender, RoutedEventArgs e)
        {
            ProfileInfoItem item = (ProfileInfoItem)this.listProfiles.SelectedItem;
            if (item == null)
                return;
            // The current Application is passed to CopyProfile together with the selected item.
            App.profMan.CopyProfile(item, Application.Current);

        }

        /// <summary>
        /// Event handler when the Delete Profile context menu item is clicked
        /// </summary>
        private void miDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            ProfileInfoItem item = (ProfileInfoItem)this.listProfiles.SelectedItem;
            if (item == null)
                return;
            // The same active-profile rule as rename: the profile named like
            // App.profMan.CurrentProfile cannot be deleted.
            if (item.Name == App.profMan.CurrentProfile.ProfileInfo.Name)
            {
                MessageBox.Show((string)this.FindResource("CannotDeleteActiveProfile"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBoxResult result = MessageBox.Show((string)this.FindResource("DeleteProfileConfirm"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Only Yes deletes; No and Cancel both leave the profile in place.
                if (MessageBoxResult.Yes == result)
                {
                    App.profMan.DeleteProfile(item);
                }
            }
        }

        #endregion       

        /// <summary>
        /// Delete button inside a list row: it applies the same rules as the context-menu delete
        /// after selecting the button's own row.
        /// </summary>
        private void btnDeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ListBoxItem lbItem = (ListBoxItem)Helpers.getAncestor(btn, typeof(ListBoxItem));
            // Select the List Item for this button
            lbItem.IsSelected = true;
            // Delete the profile
            Intel.SmartPinLib.ProfileManager.ProfileInfoItem profToDelete = (Intel.SmartPinLib.ProfileManager.ProfileInfoItem)this.listProfiles.SelectedItem;
            // The null check covers the case where selecting the row did not produce a
            // ProfileInfoItem.
            if (profToDelete != null)
            {
                //only delete profile if not currently active
                if (profToDelete.Name == App.profMan.CurrentProfile.ProfileInfo.Name)
                {
                    MessageBox.Show((string)this.FindResource("CannotDeleteActiveProfile"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MessageBoxResult messageResult = MessageBox.Show((string)this.FindResource("DeleteProfileConfirm"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (MessageBoxResult.Yes == messageResult)
                    {
                        App.profMan.DeleteProfile(profToDelete);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler fired when the Import button is clicked
        /// </summary>
        void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = (string)this.FindResource("OpenFileDialogFilterXMLFiles");
                openFileDialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                openFileDialog.Multiselect = false;
                // Only one existing XML file can be picked, and the dialog opens on the desktop.
                openFileDialog.CheckPathExists = true;

                if (System.Windows.Forms.DialogResult.OK == openFileDialog.ShowDialog())
                {
                    // The settings-changed flag is set as soon as a file is chosen, before the
                    // import is tried, so it is set even when the import fails.
                    Globals.bSettingsChanged = true;                    
                    ApplicationItemList importErrorAI = null;
                    ApplicationFileItemList importErrorFI = null;
                    
                    // Import reports per-application and per-file problems through the two out
                    // lists and overall validity through its return value.
                    bool success= App.profMan.Import(openFileDialog.FileName, 
                            out importErrorAI,out importErrorFI, Application.Current);

                    // If either list is non-empty, ImportErrors opens modally before any failure
                    // message. A partly failed import can therefore show both the error list and
                    // then the invalid-profile message.
                    if (importErrorAI.Count > 0 || importErrorFI.Count > 0)
                    {
                        ImportErrors errorWindow = new ImportErrors(importErrorAI, importErrorFI);
                        errorWindow.ShowDialog();           
                    }

                    if (!success)
                    {
                        MessageBox.Show((string)this.FindResource("ImportInvalidProfile"), 
                            (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or the import is caught here and shown with its
                // stack trace, leaving the window open.
                MessageBox.Show(String.Format("Error: {0}\n\nStackTrace:\n{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Event handler when the Done button is clicked
        /// </summary>
        void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides this window; every change was already applied by App.profMan when
            // each action ran.
            this.Close();
        }

        /// <summary>
        /// Event handler when the left mouse button is pressed on the background
        /// </summary>
        private void ManageProfiles_MouseLeftButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // To drag the application window.
            this.DragMove();
        }
    }

}
