/*
 * Lets the user type a new name for a custom file set and applies it through
 * App.profMan.RenameCustomFileSet when Done is pressed. The text box starts with the current name,
 * taken from either an ApplicationItem or a plain string. The entered text is left in the public
 * NewName field. Naming errors from the profile manager keep the dialog open with a message;
 * otherwise it closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace dorridex 
{
	/// <summary>
	/// Interaction logic for RenameCustomSet.xaml
	/// </summary>
	public partial class RenameCustomSetDialog : Window 
	{
		public RenameCustomSetDialog()
		{
			this.InitializeComponent();
            // Any left-button press that no child control handles starts a window drag.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(RenameDialog_MouseLeftButtonDown);
            this.btnDone.Click += new RoutedEventHandler(btnDone_Click);
            this.text_input.Focus();
		}

        public RenameCustomSetDialog(Intel.SmartPinLib.ProfileManager.ApplicationItem item)
        {
            this.InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(RenameDialog_MouseLeftButtonDown);
            this.btnDone.Click += new RoutedEventHandler(btnDone_Click);
            this.text_input.Focus();
            this.text_input.Text = item.Name;
            this._item = item;

        }

        public RenameCustomSetDialog(string oldname)
        {
            this.InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(RenameDialog_MouseLeftButtonDown);
            this.btnDone.Click += new RoutedEventHandler(btnDone_Click);
            this.text_input.Focus();
            this.text_input.Text = oldname;
            // With this constructor there is no item, so btnDone_Click passes null to
            // RenameCustomFileSet.
            this._item = null;
        }
        
        /// <summary>
        /// Set on every Done press before the rename is attempted, so it holds the typed text even
        /// when the rename fails.
        /// </summary>
        public string NewName = null;
        private Intel.SmartPinLib.ProfileManager.ApplicationItem _item = null;

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            bool closedlg = true;
            NewName = this.text_input.Text;
            try
            {
                App.profMan.RenameCustomFileSet(_item, NewName);
            }
            catch (ArgumentException)
            {
                // An ArgumentException for a name equal to the current one is ignored and the
                // dialog closes, so pressing Done without editing acts as no change.
                if (_item.Name != NewName)
                {
                    MessageBox.Show((string)this.FindResource("InvalidCustomSetName"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    closedlg = false;
                }
            }
            catch (PathTooLongException)
            {
                MessageBox.Show((string)this.FindResource("PathTooLong"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Hand);
                // The dialog stays open so the user can shorten the name.
                closedlg = false;
            }
            if (closedlg) this.Close();
        }

        private void RenameDialog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void closeWin(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }

   
}
