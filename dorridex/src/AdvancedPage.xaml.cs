/*
 * Shows a draggable window listing the files of one application item, placed at a point measured
 * from the main window's top-left corner and pulled back inside the primary monitor. If the item
 * has no files yet, the window subscribes to the item's files event and asks the item to fetch
 * them. When that event fires, it unsubscribes and queues a rebind of the list on its own
 * dispatcher. Otherwise it binds the list at once. Sorting follows SortCombo, and clicking Done
 * appends any entries of Invokeapplist to the item's files before closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Intel.SmartPinLib.ProfileManager;





namespace dorridex
{
    /// <summary>
    /// Interaction logic for AdvancedPage.xaml
    /// </summary>
    public partial class AdvancedPage : Window
    {
        ApplicationItem _appitem = null;
        private bool _AppitemAccelerated = false;
        App _theApp = null;

        private InvokeOC<ApplicationFileItem> Invokeapplist = null;

        public AdvancedPage()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(AdvancedPage_MouseLeftButtonDown);
        }

        public AdvancedPage(ApplicationItem appitem, Point mouselocation, bool itemAccelerated)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(AdvancedPage_Loaded);

            AdvancedGameTitle.Content = appitem.Name;
            AdvancedImage.Source = appitem.ApplicationIcon;
            // The mouse point is offset by the main window's position, so it is taken as relative
            // to that window; for example, main window Left 100 plus mouse X 50 gives Left 150.
            // With a 1920-pixel-wide primary monitor and a Width of 400, the check below caps Left
            // at 1520.
            Top = mouselocation.Y + Application.Current.MainWindow.Top;
            Left = mouselocation.X + Application.Current.MainWindow.Left;

            // If the dialog goes off the right side of the display, shift it over
            if (Left > System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width - Width)
                Left = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width - Width;

            // If the dialog goes off the bottom side of the display, shift it up
            if (Top > System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height - Height)
                Top = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height - Height;
            
            MouseLeftButtonDown += new MouseButtonEventHandler(AdvancedPage_MouseLeftButtonDown);

            _AppitemAccelerated = itemAccelerated;
            _theApp = (App)Application.Current;
            _appitem = appitem;

            if (_appitem.Files.Count == 0)
            {
                // No data retrieved yet, Get file info.
                _appitem.OnGetFilesEvent += new ApplicationItem_OnGetFilesEventDelegate(_appitem_OnGetFilesEvent);
                _appitem.GetFiles();
            }
            else
            {
                // Target executable is available immediately from application list, display those right away
                listApplist.ItemsSource = appitem.Files;
            }
            // The selection starts empty so that setting index 0 in AdvancedPage_Loaded is a real
            // change of selection.
            SortCombo.SelectedIndex = -1;
        }


        /// <summary>
        /// This delegate type exists only so UpdateBindings can be passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void DelegateSetAppFilesBinding();
        private void UpdateBindings()
        {
            // This re-reads _appitem.Files rather than keeping an older reference, so the list
            // shows whatever the item holds once fetching has finished.
            listApplist.ItemsSource = _appitem.Files;
        }

        private void _appitem_OnGetFilesEvent(object sender, Intel.SmartPinLib.ProfileManager.ApplicationItemEventArgs e)
        {
            // The files are fetched once, so the item need not keep this window any longer.
            _appitem.OnGetFilesEvent -= new ApplicationItem_OnGetFilesEventDelegate(_appitem_OnGetFilesEvent);
            // The rebinding is queued on the window's dispatcher instead of being done in the
            // handler, so that ItemsSource is set on the thread that owns the list.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateSetAppFilesBinding(UpdateBindings));
        }

        void AdvancedPage_Loaded(object sender, RoutedEventArgs e)
        {
            SortCombo.SelectedIndex = 0;
        }

        private void AdvancedPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window for as long as the left button stays down, so the window
            // can be dragged from any point that a child control does not handle.
            DragMove();
        }

        private void btnDone_Click(object sender, EventArgs e)
        {
            if (Invokeapplist != null)
            {
                foreach (ApplicationFileItem afileitem in Invokeapplist)
                {
                    // The entries are added to the item's own Files collection, so they stay with
                    // the item after this window closes.
                    _appitem.Files.Add(afileitem);
                }
            }
            Close();
        }

        public void OnSortByChanged(object sender, SelectionChangedEventArgs e)
        {
            // This can run while the XAML is still loading, before listApplist exists.
            if (listApplist == null)
                return;

            // The old sort keys are cleared first, so only one sort key applies at a time.
            listApplist.Items.SortDescriptions.Clear();
            SortDescription sortDescriptor = new SortDescription();
            sortDescriptor.Direction = ListSortDirection.Ascending;

            // Index 0 sorts by ActualSize and index 1 by Name; any other index, including -1,
            // sorts by Type.
            if (SortCombo.SelectedIndex == 0)
                sortDescriptor.PropertyName = "ActualSize";
            else if (SortCombo.SelectedIndex == 1)
                sortDescriptor.PropertyName = "Name";
            else
                sortDescriptor.PropertyName = "Type";

            listApplist.Items.SortDescriptions.Add(sortDescriptor);
        }
    }
}
