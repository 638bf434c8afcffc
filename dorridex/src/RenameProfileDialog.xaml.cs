/*
 * Dialog for typing a new name for an existing profile, applied through App.profMan.RenameProfile
 * when Done is clicked. The constructor that takes an item prefills the text box and stores the
 * item the Done handler renames. The parameterless constructor leaves _item null. An invalid new
 * name or a too-long path shows a message box and keeps the dialog open. Otherwise the dialog
 * closes, and the typed text stays readable in NewName.
 */
using Intel.SmartPinLib.ProfileManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace dorridex
{
    /// <summary>
    /// Interaction logic for RenameProfileDialog.xaml
    /// </summary>
    public partial class RenameProfileDialog : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RenameProfileDialog()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RenameDialog_MouseLeftButtonDown);
            this.btnDone.Click += new System.Windows.RoutedEventHandler(btnDone_Click);
            this.text_input.Focus();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RenameProfileDialog(ProfileInfoItem item)
        {
            InitializeComponent();
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RenameDialog_MouseLeftButtonDown);
            this.btnDone.Click += new System.Windows.RoutedEventHandler(btnDone_Click);
            this.text_input.Focus();
            // Prefilling the current name lets the Done handler tell an unchanged name from a
            // changed one.
            this.text_input.Text = item.Name;
            _item = item;
        }

        /// <summary>
        /// Handler to change the name of the profile
        /// </summary>
        void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // NewName is set before the rename is attempted, so it holds the typed text even when
            // the rename is rejected.
            this.NewName = this.text_input.Text;
            bool okToClose = true;

            try
            {
                App.profMan.RenameProfile(_item, NewName);
            }
            catch (ArgumentException)
            {
                // An ArgumentException for an unchanged name is swallowed and the dialog closes as
                // if the rename worked. Only a changed name that was rejected shows the
                // invalid-name message and keeps the dialog open.
                if (_item.Name != NewName)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("InvalidProfileName"),
                        (string)this.FindResource("TurboMemoryMsgBoxHeader"));
                    okToClose = false;
                }
            }
            catch (System.IO.PathTooLongException)
            {
                // A path that is too long always keeps the dialog open so the user can shorten the
                // name.
                System.Windows.MessageBox.Show((string)this.FindResource("PathTooLong"),
                    (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                okToClose = false;
            }

            if (okToClose)
                                this.Close();

        }

        /// <summary>
        /// Event handler to drag the window when the user clicks and drags the background
        /// </summary>
        void RenameDialog_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary> 
        /// Event handler to close the Window when the system close button is clicked
        /// </summary> 
        private void closeWin(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Public so the opener can read the typed name after ShowDialog returns; it stays null
        /// until Done is clicked.
        /// </summary>
        public string NewName = null;
        private ProfileInfoItem _item = null;
    }

}
