/*
 * Lets the user edit a custom file set's file list in a working copy. Add picks files through a
 * multi-select dialog and skips any already listed, Remove drops the selected rows, and Done hands
 * the working list to the set and stores it through the shared profile manager.
 */
using System.Linq;
using System.Windows;
using Intel.SmartPinLib.ProfileManager;

namespace dorridex
{
    /// <summary>
    /// Edits the files of a custom set. The changes are kept only when Done stores the set;
    /// closing the window drops them.
    /// </summary>
    public partial class CustomAdvancedWindow : Window
    {
        private ApplicationItem _item;
        /// <summary>
        /// A separate list, so Add and Remove leave the item's own Files untouched until Done.
        /// </summary>
        private ApplicationFileItemList _files = new ApplicationFileItemList();

        public CustomAdvancedWindow(ref ApplicationItem item, Point mouselocation)
        {
            InitializeComponent();
            // mouselocation is taken as relative to the main window, so adding its Top and Left
            // gives a screen position.
            Top = mouselocation.Y + Application.Current.MainWindow.Top;
            Left = mouselocation.X + Application.Current.MainWindow.Left;

            _item = item;
            textSetName.Text = item.Name;
            foreach (ApplicationFileItem file in item.Files)
                _files.Add(file);
            listFiles.ItemsSource = _files;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (System.Windows.Forms.DialogResult.OK == openFileDialog.ShowDialog())
            {
                foreach (string path in openFileDialog.FileNames)
                {
                    ApplicationFileItem file = new ApplicationFileItem(path);
                    // Contains compares paths ignoring case, so a file picked twice, or already in
                    // the set, is not added again.
                    if (_files.Contains(file) == false)
                        _files.Add(file);
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Copied first, since removing rows changes SelectedItems while it is being read.
            foreach (ApplicationFileItem file in listFiles.SelectedItems.Cast<ApplicationFileItem>().ToList())
                _files.Remove(file);
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            _item.Files = _files;
            App.profMan.SaveCustomFileSet(_item);
            Close();
        }
    }
}
