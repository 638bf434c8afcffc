/*
 * Moves application items and custom file sets between three lists and pins or unpins them through
 * the profile manager: applications not yet accelerated, the current profile's accelerated items,
 * and saved custom file sets. Dragging uses a mouse-down, mouse-move, drag-enter and drop handler
 * per list, and these share _startPoint, _sourceContainer, draggeditem and one pressed-button flag
 * per list; context-menu items call the same routines. Before anything is added, the free pin
 * space reported by HWInterface is compared with the item's ActualSize, and an oversized item can
 * still be added with the plain AddApplication overload if the user agrees. The accelerated list's
 * Drop handler is detached while an add runs and reattached afterwards, in some cases from an
 * asynchronous file-gathering callback. A five-second timer and the unpin callback go back through
 * the dispatcher to refresh the visualizer, and a profile change unpins the old profile before
 * pinning the new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Intel.SmartPin;
using Intel.SmartPinLib;
using Intel.SmartPinLib.ProfileManager;
using Intel.SmartPinLib.Reg;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace dorridex
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Brings the help viewer's main window to the front; btnHelp_Click calls it with
        /// ShowWindow.
        /// </summary>
        [DllImport("User32.dll")] 
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Called from btnHelp_Click with the help viewer's main window handle and a fixed show
        /// command.
        /// </summary>
        [DllImport("User32.dll")] 
        private static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Where the left button went down in the list pressed last, relative to that list.
        /// IsDragGesture measures the pointer's travel from here, and a new press in any list
        /// overwrites it.
        /// </summary>
        private static Point _startPoint;
        /// <summary>
        /// Reset from the source list's SelectedItem on every mouse move. The drag-enter handlers
        /// of AppList and listCustomSets read its Type, not the dragged data.
        /// </summary>
        private ApplicationItem draggeditem = null;
        /// <summary>
        /// Set only by a left press outside the list's scrollbar, so dragging a scrollbar thumb
        /// never starts a drag-drop. It is cleared after DoDragDrop returns and by all three Drop
        /// handlers.
        /// </summary>
        private bool AppList_mdown = false;
        private bool AccAppList_mdown = false;
        private bool listCustomSets_mdown = false;
        /// <summary>
        /// The running application object, which owns the UnAcceleratedApps, AcceleratedApps and
        /// CustomFileSets collections the lists bind to.
        /// </summary>
        private App _theApp = null;
        /// <summary>
        /// The list that last got a left press. Drag-enter and drop handlers compare against it so
        /// an item is never dropped back onto the list it came from.
        /// </summary>
        private UIElement _sourceContainer = null;
        
        /// <summary>
        /// The most recently opened modal dialog. Window1_Activated forwards activation to it so
        /// the dialog stays in front of the main window.
        /// </summary>
        public static Window _ChildWindow = null;

        /// <summary>
        /// Created in Window1_Loaded.
        /// </summary>
        private Properties.Settings settings = null;
        /// <summary>
        /// Set in Window1_Loaded's finally block, even when loading failed. selectProfile ignores
        /// selection changes until then, so setting the combo's SelectedIndex during load does not
        /// start a profile switch.
        /// </summary>
        private bool bWindowLoaded = false;

        /// <summary>
        /// Interval of 5000 ms. System.Timers.Timer raises Elapsed on a thread-pool thread, which
        /// is why visUpdateTimer_Elapsed goes through the dispatcher.
        /// </summary>
        private System.Timers.Timer visUpdateTimer = new System.Timers.Timer(5000);

        /// <summary>
        /// Binds the unaccelerated list, the custom set list and the profile combo to their
        /// collections and hooks all handlers. The accelerated list is bound later, in
        /// Window1_Loaded, and only when a current profile exists.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            _theApp = (App)System.Windows.Application.Current;
            AppList.ItemsSource = _theApp.UnAcceleratedApps;
            listCustomSets.ItemsSource = _theApp.CustomFileSets;
            ComboProfileSelector.ItemsSource = App.Profiles;

            // Keeps the last child dialog in front whenever this window is activated.
            Activated += new System.EventHandler(Window1_Activated);

            this.btnHelp.Click += new RoutedEventHandler(btnHelp_Click);

            this.AppmiCopyToFlash.Click += new RoutedEventHandler(AppmiCopyToFlash_Click);
            this.AccAppmiRemoveFromCache.Click += new RoutedEventHandler(AccAppmiRemoveFromCache_Click);
            this.miCopyToFlash.Click += new RoutedEventHandler(miCopyToFlash_Click);
            this.miDelete.Click += new RoutedEventHandler(miDelete_Click);
            this.miDuplicate.Click += new RoutedEventHandler(miDuplicate_Click);
            this.miRename.Click += new RoutedEventHandler(miRename_Click);

            this.btnCreateCustomSet1.Click += new RoutedEventHandler(btnCreateCustomSet1_Click);
            this.btnCustomNext.Click += new RoutedEventHandler(btnCustomNext_Click);
            this.btnCreateCustomSet2.Click += new RoutedEventHandler(btnCreateCustomSet2_Click);
            this.btnCustomCancel.Click += new RoutedEventHandler(btnCustomCancel_Click);

            // Each of the three lists gets the same four drag handlers. What a list accepts is
            // decided in its own drag-enter and drop handlers.
            AcceleratedAppList.AllowDrop = true;
            AcceleratedAppList.PreviewMouseDown += new MouseButtonEventHandler(AcceleratedAppList_PreviewMouseDown);
            AcceleratedAppList.PreviewMouseMove += new MouseEventHandler(AcceleratedAppList_PreviewMouseMove);
            AcceleratedAppList.PreviewDragEnter += new DragEventHandler(AcceleratedAppList_PreviewDragEnter);
            AcceleratedAppList.Drop += new DragEventHandler(AcceleratedAppList_Drop);

            AppList.AllowDrop = true;
            AppList.PreviewMouseDown += new MouseButtonEventHandler(AppList_PreviewMouseDown);
            AppList.PreviewMouseMove += new MouseEventHandler(AppList_PreviewMouseMove);
            AppList.PreviewDragEnter += new DragEventHandler(AppList_PreviewDragEnter);
            AppList.Drop += new DragEventHandler(AppList_Drop);

            this.listCustomSets.AllowDrop = true;
            this.listCustomSets.PreviewMouseDown += new MouseButtonEventHandler(listCustomSets_PreviewMouseDown);
            this.listCustomSets.PreviewMouseMove += new MouseEventHandler(listCustomSets_PreviewMouseMove);
            this.listCustomSets.PreviewDragEnter += new DragEventHandler(listCustomSets_PreviewDragEnter);
            this.listCustomSets.Drop += new DragEventHandler(listCustomSets_Drop);
            // Delete is handled on key up and the context-menu key on key down.
            this.listCustomSets.KeyUp += new KeyEventHandler(listCustomSets_KeyUp);
            this.listCustomSets.KeyDown += new KeyEventHandler(listCustomSets_KeyDown);
            this.listCustomSets.PreviewMouseRightButtonDown += new MouseButtonEventHandler(listCustomSets_PreviewMouseRightButtonDown);
            this.AcceleratedAppList.KeyDown += new KeyEventHandler(AcceleratedAppList_KeyDown);
            this.AcceleratedAppList.PreviewMouseRightButtonDown += new MouseButtonEventHandler(AcceleratedAppList_PreviewMouseRightButtonDown);

            this.KeyUp += new KeyEventHandler(Window1_KeyUp);

            // Profile-dependent setup waits for Loaded. Closing always shuts the whole application
            // down.
            this.Loaded += new RoutedEventHandler(Window1_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(Msg_Close);
         }

        /// <summary>
        /// If the user clicks the main window while a dialog is open, that dialog is activated
        /// again. A null _ChildWindow means no dialog has been opened yet.
        /// </summary>
        void Window1_Activated(object sender, EventArgs e)
        {
            if (Window1._ChildWindow != null)
            {
                Window1._ChildWindow.Activate();
            }
        }

        /// <summary>
        /// Closes the help viewer's main window if one was started, then ends the application with
        /// exit code 0. The close is never cancelled.
        /// </summary>
        void Msg_Close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (App.helpProcess != null)
            {
                App.helpProcess.CloseMainWindow();
            }
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Shows the accelerated list's context menu only when the current profile holds at least
        /// one item. With no profile manager or no current profile, the menu's visibility is left
        /// unchanged.
        /// </summary>
        void AcceleratedAppList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.profMan != null && App.profMan.CurrentProfile != null)
            {
                if (App.profMan.CurrentProfile.Applications.Count != 0)
                    this.AccAppCM.Visibility = System.Windows.Visibility.Visible;
                else
                    this.AccAppCM.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The context-menu key applies the same rule as a right click, but hides the menu (Hidden)
        /// instead of collapsing it.
        /// </summary>
        void AcceleratedAppList_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Apps:

                    if (App.profMan.CurrentProfile == null || App.profMan.CurrentProfile.Applications.Count == 0)
                        this.AccAppCM.Visibility = System.Windows.Visibility.Hidden;
                    else
                        this.AccAppCM.Visibility = System.Windows.Visibility.Visible;
                    break;

            }
        }

        /// <summary>
        /// Hops from the timer thread to the UI thread. BeginInvoke queues UpdateBindings without
        /// waiting, so the timer thread is not blocked.
        /// </summary>
        private void visUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DelegateUpdateBindings(UpdateBindings));
        }

        /// <summary>
        /// If custom sets exist, skips the two intro pages and shows the set list. With a current
        /// profile, it selects that profile in the combo, sets the visualizer, writes the registry
        /// keys, binds the accelerated list and removes already-added items from the lists that
        /// offer them. Finally it starts the timer. The flag that lets selectProfile act is set
        /// only at the end, so the combo assignment here cannot switch profiles.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // gridPage1 and gridPage2 are the first and second intro pages. With saved sets
                // both are hidden and the list with its create button is shown.
                if (App.profMan.CustomFileSetNames.Count != 0)
                {
                    this.gridPage2.Visibility = Visibility.Collapsed;
                    this.gridPage1.Visibility = Visibility.Collapsed;
                    // Fills the name box with a name generated by the profile manager.
                    this.txtNewCustomSetName.Text = App.profMan.CreateCustomFileSetName(Application.Current);

                    this.btnCreateCustomSet2.Visibility = Visibility.Visible;
                    this.listCustomSets.Visibility = Visibility.Visible;
                }


                settings = new dorridex.Properties.Settings();

                if (App.profMan.CurrentProfile != null)
                {
                    // The combo index is the position of the current profile's ProfileInfo in
                    // AvailableProfiles. A result of -1 leaves the combo with no selection.
                    ComboProfileSelector.SelectedIndex = App.profMan.AvailableProfiles.IndexOf(App.profMan.CurrentProfile.ProfileInfo);
                    // The visualizer fill is read through _theApp.ActiveProfile, while the
                    // surrounding lines use App.profMan.CurrentProfile.
                    TheVisualizer.PercentFull = _theApp.ActiveProfile.ProfileInfo.VisualizerPercentFull;

                    // Set the registry keys for monitoring by the service.
                    SmartPinRegistry.SetCurrentProfile(_theApp.ActiveProfile.ProfileInfo.Name);
                    // Stores the visualizer's DisplayStyle as its int value.
                    SmartPinRegistry.SetVisualizerStateKey((int)this.TheVisualizer.DisplayStyle);
                    // Writes the fill percentage, the profile's pinned size and the cache size
                    // reported by SmartPinClass.
                    SmartPinRegistry.SetVisualizerKeys(this.TheVisualizer.PercentFull, App.profMan.CurrentProfile.ProfileInfo.PinnedSize, SmartPinClass.GetCacheSize());

                    AcceleratedAppList.ItemsSource = _theApp.AcceleratedApps;

                    // Makes each item appear in only one list. Applications in the profile are
                    // removed from UnAcceleratedApps (an IndexOf of -1 means the item isn't listed
                    // and is skipped), and custom sets in the profile are removed from the custom
                    // set list.
                    foreach (ApplicationItem item in App.profMan.CurrentProfile.Applications)
                    {
                        if (item.Type == ApplicationItemType.Application)
                        {
                            int index = _theApp.UnAcceleratedApps.IndexOf(item);

                            if (index != -1)
                            {
                                _theApp.UnAcceleratedApps.RemoveAt(index);

                            }

                        }
                        else
                        {

                            App.profMan.RemoveCustomFileSet(item);

                        }

                    }

                    // With an empty profile, the instructions keep whatever visibility they
                    // already had.
                    if (App.profMan.CurrentProfile.Applications.Count > 0)
                        this.textInstructions.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // With no current profile, a warning is shown and the accelerated list stays
                    // unbound. The timer below still starts.
                    MessageBox.Show((string)this.FindResource("ErrorNoProfile"),
                        (string)this.FindResource("TurboMemoryMsgBoxHeader"),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Enabled starts the timer before the Elapsed handler is attached, but the first
                // tick comes 5000 ms later, after the handler is in place.
                visUpdateTimer.Enabled = true;
                visUpdateTimer.AutoReset = true;
                visUpdateTimer.Elapsed += new ElapsedEventHandler(visUpdateTimer_Elapsed);
            }
            catch (Exception ex)
            {
                // Any failure during load is reported with its message and stack trace.
                // bWindowLoaded is still set afterwards.
                MessageBox.Show(
                    string.Format("Exception caught. Message: {0}. Location: {1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                bWindowLoaded = true;
            }
        }

        /// <summary>
        /// Delete removes the selected custom set only after the user answers Yes. No, Cancel or an
        /// empty selection leave it alone, the same as miDelete_Click.
        /// </summary>
        void listCustomSets_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:

                    ApplicationItem item = (ApplicationItem)this.listCustomSets.SelectedItem;
                    if (item != null)
                    {
                        MessageBoxResult res = MessageBox.Show((string)this.FindResource("DeleteCustomSetConfirm"),
                        (string)this.FindResource("TurboMemoryMsgBoxHeader"), 
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (MessageBoxResult.Yes == res)
                        {
                            App.profMan.DeleteCustomFileSet(item);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The context-menu key shows the sets menu only when there are sets; otherwise it is
        /// hidden.
        /// </summary>
        void listCustomSets_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Apps:

                    if (App.profMan.CustomFileSets.Count == 0)
                        this.CustomSetsMenu.Visibility = System.Windows.Visibility.Hidden;
                    else
                        this.CustomSetsMenu.Visibility = System.Windows.Visibility.Visible;
                    break;

            }
        }

        /// <summary>
        /// Applies the same rule as the context-menu key, checked before the right click opens the
        /// menu.
        /// </summary>
        void listCustomSets_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.profMan.CustomFileSets.Count == 0)
                this.CustomSetsMenu.Visibility = System.Windows.Visibility.Hidden;
            else
                this.CustomSetsMenu.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Opens the rename dialog for the selected set and records it as _ChildWindow so
        /// activation is forwarded to it. Nothing happens if no set is selected.
        /// </summary>
        void miRename_Click(object sender, RoutedEventArgs e)
        {
            var item = this.listCustomSets.SelectedItem as ApplicationItem;
            if (item != null)
            {
                RenameCustomSetDialog dlg = new RenameCustomSetDialog(item);
                Window1._ChildWindow = dlg;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// F12 opens Explorer in App.strCurrDirectory. F11 opens DeviceStats modally, without
        /// recording it in _ChildWindow.
        /// </summary>
        void Window1_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                
                case Key.F12:

                    System.Diagnostics.Process.Start("explorer.exe", App.strCurrDirectory);
                    break;

              case Key.F11:

                    DeviceStats DeviceStatsDlg = new DeviceStats();
                    DeviceStatsDlg.ShowDialog();
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Acts only when the tab at index 1 is selected. If custom sets exist it shows the list
        /// and the create button; otherwise it shows the first intro page. Other tabs change
        /// nothing here.
        /// </summary>
        void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.tabControl1.SelectedIndex == 1)
            {
                if (this._theApp.CustomFileSets.Count > 0)
                {
                    this.gridPage2.Visibility = Visibility.Collapsed;
                    this.gridPage1.Visibility = Visibility.Collapsed;
                    this.btnCreateCustomSet2.Visibility = Visibility.Visible;
                    this.listCustomSets.Visibility = Visibility.Visible;
                }
                else
                {
                    this.gridPage2.Visibility = Visibility.Collapsed;
                    this.gridPage1.Visibility = Visibility.Visible;
                    this.listCustomSets.Visibility = Visibility.Collapsed;
                    this.btnCreateCustomSet2.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens ManageProfiles modally and records it as the child window.
        /// </summary>
        void btnManageProfiles_Click(object sender, RoutedEventArgs e)
        {
            ManageProfiles dlg = new ManageProfiles();
            Window1._ChildWindow = dlg;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Duplicates the selected set through the profile manager. Does nothing if no set is
        /// selected.
        /// </summary>
        void miDuplicate_Click(object sender, RoutedEventArgs e)
        {
            var item = this.listCustomSets.SelectedItem as ApplicationItem;
            if (item != null)
                App.profMan.CopyCustomFileSet(item, Application.Current);
        }

        /// <summary>
        /// Deletes the selected set after a Yes answer, the context-menu counterpart of the Delete
        /// key.
        /// </summary>
        void miDelete_Click(object sender, RoutedEventArgs e)
        {
            var item = this.listCustomSets.SelectedItem as ApplicationItem;
            if (item != null)
            {
                MessageBoxResult res = MessageBox.Show(
                    (string)this.FindResource("DeleteCustomSetConfirm"),
                     (string)this.FindResource("TurboMemoryMsgBoxHeader"),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (MessageBoxResult.Yes == res)
                {
                    App.profMan.DeleteCustomFileSet(item);
                }
            }
        }
       
        # region Drag and Drop

        /// <summary>
        /// Each press first clears the flag. Only a left press outside the scrollbar arms a drag,
        /// records the start point and marks this list as the drag source.
        /// </summary>
        void AcceleratedAppList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AccAppList_mdown = false;
            if (Helpers.IsMouseOverScrollbar(AcceleratedAppList) == false)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    AccAppList_mdown = true;
                    Window1._startPoint = Helpers.MouseUtilities.GetMousePosition(AcceleratedAppList);
                    _sourceContainer = AcceleratedAppList;
                }
            }
        }

        /// <summary>
        /// Starts a move drag of the selected item once the pointer has travelled past the system
        /// drag distance. DoDragDrop blocks until the drop ends; the handler is detached during
        /// that time so mouse moves cannot start a nested drag, and reattached afterwards. Removing
        /// a newly created delegate works because delegates are equal when they have the same
        /// target and method.
        /// </summary>
        void AcceleratedAppList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            draggeditem = AcceleratedAppList.SelectedItem as ApplicationItem;
            if (draggeditem != null && AccAppList_mdown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = Helpers.MouseUtilities.GetMousePosition(AcceleratedAppList);
                if (Window1.IsDragGesture(position))
                {
                    AcceleratedAppList.PreviewMouseMove -= new MouseEventHandler(AcceleratedAppList_PreviewMouseMove);
                    DragDrop.DoDragDrop(AcceleratedAppList, draggeditem, DragDropEffects.Move);
                    AccAppList_mdown = false;
                    AcceleratedAppList.PreviewMouseMove += new MouseEventHandler(AcceleratedAppList_PreviewMouseMove);
                }
            }
        }

        /// <summary>
        /// The instructions are hidden as soon as anything is dragged over the list. Move is
        /// allowed only for an ApplicationItem that came from another list.
        /// </summary>
        void AcceleratedAppList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            Type appType = typeof(ApplicationItem);
            textInstructions.Visibility = Visibility.Collapsed;
            if (e.Data.GetDataPresent(appType) && _sourceContainer != AcceleratedAppList)
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Accepts an item from another list that is not already in the profile. The Drop handler
        /// is detached first so a second drop cannot start while the add runs.
        /// HandleApplicationItemAcceleration reattaches it on its synchronous path, and
        /// item_OnGetFilesEvent reattaches it on the asynchronous path. All three pressed flags are
        /// cleared so no list starts a drag from an old press.
        /// </summary>
        void AcceleratedAppList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Type appType = typeof(ApplicationItem);
                ApplicationItem item = (ApplicationItem)e.Data.GetData(appType);
                if (_sourceContainer != AcceleratedAppList)
                {
                    if (item != null && (App.profMan.CurrentProfile.Applications.Contains(item) == false))
                    {
                        // disable the Drop event on the AcceleratedAppList.
                        AcceleratedAppList.Drop -= new DragEventHandler(AcceleratedAppList_Drop);

                        HandleApplicationItemAcceleration(item);
                    }
                }
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                // For failures other than a null reference, the base exception is traced and the
                // handler reattached.
                System.Diagnostics.Trace.WriteLine(ex.GetBaseException().ToString());
                // the add failed before the Drop event was re-enabled, so re-enable it here
                AcceleratedAppList.Drop += new DragEventHandler(AcceleratedAppList_Drop);
            }

            AppList_mdown = false;
            AccAppList_mdown = false;
            listCustomSets_mdown = false;
        }

        /// <summary>
        /// An application with no files yet is handled asynchronously: a wait cursor is shown,
        /// OnGetFilesEvent is subscribed and GetFiles is called, and the size check happens later
        /// in item_OnGetFilesEvent. Otherwise the size is checked now. The item leaves its source
        /// list and is added to the profile unless the user refused. For example, with ActualSize
        /// 600 and 500 free, the warning appears: Yes adds it with the plain AddApplication
        /// overload, No adds nothing.
        /// </summary>
        private void HandleApplicationItemAcceleration(ApplicationItem item)
        {
            bool CacheBigEnough = true;
            bool OkayToPin = true;

            if (item != null && (App.profMan.CurrentProfile.Applications.Contains(item) == false))
            {
                if (item.Files.Count == 0 && item.Type == ApplicationItemType.Application)
                {
                    this.Cursor = Cursors.Wait; // set the hourglass
                    item.OnGetFilesEvent += new ApplicationItem_OnGetFilesEventDelegate(item_OnGetFilesEvent);
                    // item_OnGetFilesEvent changes the cursor through Dispatcher.Invoke, so the
                    // event is handled as though it may arrive off the UI thread.
                    item.GetFiles(); // get the files we need to calculate the sizes
                }
                else
                {

                    // GetAppPinFreeSize fills size through its ref parameter.
                    ulong size = 0;
                    HWInterface.GetAppPinFreeSize(ref size);


                    // Check to see that we have enough cache.
                    if (item.ActualSize > size)
                    {
                        string ErrorMessage = null;
                        // Applications get their name formatted into the message; custom sets get
                        // a fixed message.
                        if (item.Type == ApplicationItemType.Application)
                            ErrorMessage = string.Format((string)this.FindResource("ErrorAppTooBig"), item.Name);
                        else
                            ErrorMessage = (string)this.FindResource("ErrorCSTooBig");

                        MessageBoxResult res = MessageBox.Show(ErrorMessage, (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        // Only No stops the add. Yes goes on without the pin-failure callback.
                        if (res == MessageBoxResult.No)
                        {
                            CacheBigEnough = false;
                        }

                        // Set whenever the item is too big. On a No answer it has no effect,
                        // because nothing is added.
                        OkayToPin = false;
                    }


                    // Removing the item from its source list before adding it keeps it from
                    // showing in two lists.
                    if (CacheBigEnough)
                    {
                        if (item.Type == ApplicationItemType.Application)
                        {
                            // remove the item from the unaccelerated list.
                            _theApp.UnAcceleratedApps.Remove(item);
                        }
                        else
                        {
                            // remove the item from the custom fileset list.
                            App.profMan.RemoveCustomFileSet(item);
                        }

                        // Add and pin the item.
                        if (OkayToPin)
                            App.profMan.CurrentProfile.AddApplication(item, new ApplicationItem_OnPinFailureEventDelegate(OnPinFailureEvent));
                        else
                            App.profMan.CurrentProfile.AddApplication(item);

                    }

                    // re-enable the Drop event on the AcceleratedAppList
                    AcceleratedAppList.Drop += new DragEventHandler(AcceleratedAppList_Drop);
                }
            }
        }

        /// <summary>
        /// Second half of the asynchronous add. It restores the arrow cursor (Invoke waits for it),
        /// reattaches Drop, and repeats the size warning with a Yes/No choice. If the user doesn't
        /// refuse, it queues AddAcceleratedApp, which reads the free space again and picks the
        /// AddApplication overload itself.
        /// </summary>
        private void item_OnGetFilesEvent(object sender, ApplicationItemEventArgs e)
        {
            bool CacheBigEnough = true;

            // remove the wait cursor
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new DelegateResetCursor(SetCursor) ,Cursors.Arrow);

            // re-enable the Drop event on the AcceleratedAppList
            AcceleratedAppList.Drop += new DragEventHandler(AcceleratedAppList_Drop);

            ulong size = 0;
            HWInterface.GetAppPinFreeSize(ref size);

            // Check to see that we have enough cache.
            if (e.App.ActualSize > size)
            {
                string ErrorMessage = null;
                if (e.App.Type == ApplicationItemType.Application)
                    ErrorMessage = string.Format((string)this.FindResource("ErrorAppTooBig"), e.App.Name);

                MessageBoxResult res = MessageBox.Show(ErrorMessage, (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res == MessageBoxResult.No)
                {
                    CacheBigEnough = false;
                }

            }

            // ApplicationIdle priority runs the add after pending input and rendering work.
            if (CacheBigEnough)
            {
                // Dispatch a delegate to add and pin the application
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new DelegateAddApplication(AddAcceleratedApp), e.App);
            }
        }

        /// <summary>
        /// Takes an Object to match DelegateResetCursor. An argument that is not a Cursor yields
        /// null, which clears the window's cursor override.
        /// </summary>
        private void SetCursor(Object cursorType)
        {
            this.Cursor = cursorType as Cursor;
        }

        /// <summary>
        /// Runs on the dispatcher after the file gathering. It reads the free space at the moment
        /// of adding: an item larger than it, for example 600 against 500, is added with the plain
        /// overload, and one that fits is added with the pin-failure callback. The item leaves
        /// UnAcceleratedApps first, and the instructions are hidden.
        /// </summary>
        public void AddAcceleratedApp(Object obj)
        {

            var item = obj as ApplicationItem;

            ulong size = 0;
            HWInterface.GetAppPinFreeSize(ref size);

            _theApp.UnAcceleratedApps.Remove(item);
            this.textInstructions.Visibility = Visibility.Collapsed;

            if (item.ActualSize > size)
                App.profMan.CurrentProfile.AddApplication(item);
            else
                App.profMan.CurrentProfile.AddApplication(item,
                    new ApplicationItem_OnPinFailureEventDelegate(OnPinFailureEvent));
        }

        /// <summary>
        /// Same arming rule as the accelerated list: clear the flag, then arm only on a left press
        /// outside the scrollbar.
        /// </summary>
        void AppList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppList_mdown = false;
            if (Helpers.IsMouseOverScrollbar(AppList) == false)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    AppList_mdown = true;
                    Window1._startPoint = Helpers.MouseUtilities.GetMousePosition(AppList);
                    _sourceContainer = AppList;
                }
            }
        }

        /// <summary>
        /// Unlike the accelerated list, this handler stays attached while DoDragDrop runs.
        /// </summary>
        void AppList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            draggeditem = AppList.SelectedItem as ApplicationItem;
            if (draggeditem != null && AppList_mdown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = Helpers.MouseUtilities.GetMousePosition(AppList);
                if (Window1.IsDragGesture(position))
                {
                    DragDrop.DoDragDrop(AppList, draggeditem, DragDropEffects.Move);
                    AppList_mdown = false;
                }
            }
        }

        /// <summary>
        /// Allows Move only for applications from another list. The type check reads draggeditem,
        /// the field set by the mouse-move handler that started the drag.
        /// </summary>
        void AppList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            Type appType = typeof(ApplicationItem);
            if (e.Data.GetDataPresent(appType) && draggeditem.Type == ApplicationItemType.Application && _sourceContainer != AppList)
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// An application from another list that isn't already unaccelerated is removed from the
        /// current profile, subscribed to OnUnpinEvent so its files are re-enabled, and inserted at
        /// the top of the unaccelerated list. A dropped custom set only shows CannotDropCustomSet.
        /// </summary>
        void AppList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Type appType = typeof(ApplicationItem);
                ApplicationItem item = (ApplicationItem)e.Data.GetData(appType);
                if (item.Type == ApplicationItemType.Application)
                {
                    if (_sourceContainer != null && _sourceContainer != AppList)
                    {
                        if (item != null && _theApp.UnAcceleratedApps.Contains(item) == false)
                        {
                            // remove the item from the accelerated list.
                            if (item.Type == ApplicationItemType.Application)
                            {
                                App.profMan.CurrentProfile.RemoveApplication(item);
                                item.OnUnpinEvent += new ApplicationItem_OnUnpinEventDelegate(OnUnpinEvent);
                            }

                            // insert the item into the unaccelerated list.
                            _theApp.UnAcceleratedApps.Insert(0, item);
                        }
                    }
                }
                else
                {
                    // Custom sets cannot be returned to the application list.
                    MessageBox.Show((string)this.FindResource("CannotDropCustomSet"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.GetBaseException().ToString());
            }

            // All three pressed flags are cleared whatever the outcome.
            AppList_mdown = false;
            AccAppList_mdown = false;
            listCustomSets_mdown = false;
        }



        /// <summary>
        /// Same arming rule as the other two lists.
        /// </summary>
        void listCustomSets_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            listCustomSets_mdown = false;
            if (Helpers.IsMouseOverScrollbar(listCustomSets) == false)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    listCustomSets_mdown = true;
                    Window1._startPoint = Helpers.MouseUtilities.GetMousePosition(listCustomSets);
                    _sourceContainer = listCustomSets;
                }
            }
        }

        /// <summary>
        /// Starts a move drag of the selected set once the pointer passes the drag threshold.
        /// </summary>
        void listCustomSets_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            draggeditem = listCustomSets.SelectedItem as ApplicationItem;
            if (draggeditem != null && listCustomSets_mdown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = Helpers.MouseUtilities.GetMousePosition(listCustomSets);
                if (Window1.IsDragGesture(position))
                {
                    DragDrop.DoDragDrop(listCustomSets, draggeditem, DragDropEffects.Move);
                    listCustomSets_mdown = false;
                }
            }
        }

        /// <summary>
        /// Allows Move only for custom sets that come from another list.
        /// </summary>
        void listCustomSets_PreviewDragEnter(object sender, DragEventArgs e)
        {
            Type appType = typeof(ApplicationItem);
            if (e.Data.GetDataPresent(appType) && draggeditem.Type == ApplicationItemType.CustomFileSet && _sourceContainer != listCustomSets)
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// A custom set from another list that isn't already among CustomFileSets goes through
        /// HandleCustomSetDeceleration, which unpins it and puts back the stored version. An
        /// application dropped here only shows CannotDropApplicationItem.
        /// </summary>
        void listCustomSets_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Type appType = typeof(ApplicationItem);
                ApplicationItem item = (ApplicationItem)e.Data.GetData(appType);
                if (item.Type == ApplicationItemType.CustomFileSet)
                {
                    if (_sourceContainer != listCustomSets)
                    {
                        if (item != null && App.profMan.CustomFileSets.Contains(item) == false)
                        {
                            if (item.Type == ApplicationItemType.CustomFileSet)
                            {
                                HandleCustomSetDeceleration(item);
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show((string)this.FindResource("CannotDropApplicationItem"), (string)this.FindResource("TurboMemoryMsgBoxHeader"));
                }
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.GetBaseException().ToString());
            }

            AppList_mdown = false;
            AccAppList_mdown = false;
            listCustomSets_mdown = false;
        }


        /// <summary>
        /// Returns true when the pointer has moved past the system minimum on either axis. With a
        /// 4-pixel minimum, a move of 3 in X and 5 in Y counts by Y; a move of exactly 4 on both
        /// axes does not. The non-short-circuit | evaluates both tests but gives the same result as
        /// ||.
        /// </summary>
        static bool IsDragGesture(Point point)
        {
            bool hGesture = Math.Abs(point.X - Window1._startPoint.X) > SystemParameters.MinimumHorizontalDragDistance;

            bool vGesture = Math.Abs(point.Y - Window1._startPoint.Y) > SystemParameters.MinimumVerticalDragDistance;

            return (hGesture | vGesture);
        }
        # endregion

        /// <summary>
        /// Leaves the naming page. With no saved set names it returns to the first intro page;
        /// otherwise it returns to the list view.
        /// </summary>
        void btnCustomCancel_Click(object sender, RoutedEventArgs e)
        {
            gridPage2.Visibility = Visibility.Collapsed;
            if (App.profMan.CustomFileSetNames.Count == 0)
                gridPage1.Visibility = Visibility.Visible;
            else
            {
                gridPage2.Visibility = Visibility.Collapsed;
                gridPage1.Visibility = Visibility.Collapsed;
                this.btnCreateCustomSet2.Visibility = Visibility.Visible;
                this.listCustomSets.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switches from the list view to the naming page with a freshly generated name.
        /// </summary>
        void btnCreateCustomSet2_Click(object sender, RoutedEventArgs e)
        {
            string newname = App.profMan.CreateCustomFileSetName(Application.Current);
            txtNewCustomSetName.Text = newname;
            gridPage2.Visibility = Visibility.Visible;
            this.listCustomSets.Visibility = Visibility.Collapsed;
            this.btnCreateCustomSet2.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates a set with the typed name. PathTooLongException and ArgumentException show a
        /// message and keep the naming page open. Only on success does the list view return. Other
        /// exceptions are not caught here.
        /// </summary>
        void btnCustomNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.profMan.CreateCustomFileSet(txtNewCustomSetName.Text);

            }
            catch (System.IO.PathTooLongException)
            {
                MessageBox.Show((string)this.FindResource("PathTooLong"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK,MessageBoxImage.Stop);
                return;
            }
            catch (System.ArgumentException)
            {
                MessageBox.Show((string)this.FindResource("InvalidCustomSetName"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
                
            gridPage2.Visibility = Visibility.Collapsed;
            gridPage1.Visibility = Visibility.Collapsed;
            this.btnCreateCustomSet2.Visibility = Visibility.Visible;
            this.listCustomSets.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves from the first intro page to the naming page and focuses the name box so the
        /// suggested name can be typed over at once.
        /// </summary>
        void btnCreateCustomSet1_Click(object sender, RoutedEventArgs e)
        {
            string newname = App.profMan.CreateCustomFileSetName(Application.Current);
            txtNewCustomSetName.Text = newname;
            gridPage1.Visibility = Visibility.Collapsed;
            gridPage2.Visibility = Visibility.Visible;
            txtNewCustomSetName.Focus();
        }

        /// <summary>
        /// Context-menu counterpart of dropping onto the accelerated list. Drop is detached here
        /// because HandleApplicationItemAcceleration, or item_OnGetFilesEvent, reattaches it. A
        /// ProfileItemPinException shows its message and reattaches it. With nothing selected, only
        /// a console line is written.
        /// </summary>
        void AppmiCopyToFlash_Click(object sender, RoutedEventArgs e)
        {
            if (AppList.SelectedIndex >= 0)
            {
                try
                {
                    var item = (ApplicationItem)AppList.SelectedItem;
                    if (item != null)
                    {
                        // disable the Drop event on the AcceleratedAppList.
                        AcceleratedAppList.Drop -= new DragEventHandler(AcceleratedAppList_Drop);

                        this.textInstructions.Visibility = Visibility.Collapsed;
                        HandleApplicationItemAcceleration(item);
                    }
                }
                catch (ProfileItemPinException ex)
                {
                    MessageBox.Show(ex.Message);
                    // re-enable the Drop event on the AcceleratedAppList
                    AcceleratedAppList.Drop += new DragEventHandler(AcceleratedAppList_Drop);
                }
            }
            else
            {
                Console.WriteLine("Window1.AppmiCopyToFlash_Click: Selected index out of range...");
            }
        }

        /// <summary>
        /// Shows PinFailedMessage when pinning an item fails.
        /// </summary>
        void OnPinFailureEvent(object sender, ApplicationItemFailureEventArgs e)
        {
            MessageBox.Show(
            (string)this.FindResource("PinFailedMessage"),
            (string)this.FindResource("TurboMemoryMsgBoxHeader"));
        }

        /// <summary>
        /// Queues UpdateBindings on the dispatcher without waiting.
        /// </summary>
        void OnPinEvent(object sender, ApplicationItemEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DelegateUpdateBindings(UpdateBindings));
        }

        /// <summary>
        /// Guards against a missing visualizer, manager or profile, because the timer keeps calling
        /// this even when no profile was loaded. It reads VisualizerPercentFull, while
        /// selectProfile and btnAccAppAdvanced_Click read ProfileInfo.PercentFull.
        /// </summary>
        void UpdateBindings()
        {
            if (this.TheVisualizer != null && App.profMan != null && App.profMan.CurrentProfile != null)
                TheVisualizer.PercentFull = App.profMan.CurrentProfile.ProfileInfo.VisualizerPercentFull;
        }

        /// <summary>
        /// Adds the selected custom set to the current profile, with the same size warning and
        /// overload choice as HandleApplicationItemAcceleration. Here the set is removed from the
        /// set list after the add rather than before. Any exception is traced and shown. Drop
        /// handling is not touched.
        /// </summary>
        void miCopyToFlash_Click(object sender, RoutedEventArgs e)
        {
            var item = (ApplicationItem)this.listCustomSets.SelectedItem;
            bool CacheBigEnough = true;
            bool OkayToPin = true;

            try
            {
                if (item != null)
                {
                    ulong size = 0;
                    HWInterface.GetAppPinFreeSize(ref size);

                    // Check to see that we have enough cache.
                    if (item.ActualSize > size)
                    {
                        MessageBoxResult res = MessageBox.Show((string)this.FindResource("ErrorCSTooBig"), (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (res == MessageBoxResult.No)
                        {
                            CacheBigEnough = false;
                        }

                        OkayToPin = false;
                    }

                    if (CacheBigEnough)
                    {
                        textInstructions.Visibility = Visibility.Collapsed;

                        // Add and pin the item.
                        if (OkayToPin)
                            App.profMan.CurrentProfile.AddApplication(item, new ApplicationItem_OnPinFailureEventDelegate(OnPinFailureEvent));
                        else
                            App.profMan.CurrentProfile.AddApplication(item);

                        // Runs only after AddApplication returns; if it throws, the set stays in
                        // the set list.
                        App.profMan.RemoveCustomFileSet(item);
                    }
                }
                else
                {
                    Trace.WriteLine("Window1.miCopyToFlash_ClickSelected: item was null.");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message); 
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// OnUnpinEvent is subscribed before the removal so the item's files are re-enabled once it
        /// is unpinned. Applications go back to the top of the unaccelerated list, and custom sets
        /// go through HandleCustomSetDeceleration.
        /// </summary>
        void AccAppmiRemoveFromCache_Click(object sender, RoutedEventArgs e)
        {
            var item = (ApplicationItem)AcceleratedAppList.SelectedItem;
            if (item != null)
            {
                // wire up an event handler for when the item is unpinned.
                item.OnUnpinEvent += new ApplicationItem_OnUnpinEventDelegate(OnUnpinEvent);

                if (item.Type == ApplicationItemType.Application)
                {
                    _theApp.ActiveProfile.RemoveApplication(item);
                    _theApp.UnAcceleratedApps.Insert(0, item);
                }
                else
                {
                    HandleCustomSetDeceleration(item);
                }
            }
        }

        /// <summary>
        /// Unpins the set, then reloads the stored set by name and compares the file lists. If they
        /// differ and the user answers Yes, the in-memory set gets a new name, is saved as a new
        /// set and offered for renaming. In every non-throwing case the reloaded set is inserted at
        /// the top of the set list. For example, a stored set with 3 files against an in-memory set
        /// with 4 triggers the prompt.
        /// </summary>
        private void HandleCustomSetDeceleration(ApplicationItem item)
        {
            ApplicationItem newitem;
            MessageBoxResult res;

            try
            {
                // Unpin the item
                _theApp.ActiveProfile.RemoveApplication(item);

                // Reload the custom set as it is currently stored.
                 newitem = App.profMan.ReloadCustomFileSet(item.Name);

                 // FileSetsEqual ignores order, so a reordered but otherwise identical set counts
                 // as unchanged.
                 if (FileSetsEqual(newitem.Files, item.Files) == false)
                 {
                     res = MessageBox.Show((string)this.FindResource("CustomSetChanged"),
                 (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                     if (res == MessageBoxResult.Yes)
                     {
                         // this will be the one in memory right now, but it's the same
                         // thing used in the pinning process. This effectivly makes a copy
                         item.Name = App.profMan.CreateCustomFileSetName(Application.Current);
                         ApplicationItem cset = App.profMan.CreateCustomFileSet(item);

                         // The rename dialog works on the newly created copy, not on the reloaded
                         // set.
                         RenameCustomSetDialog dlg =  new RenameCustomSetDialog(cset);
                         Window1._ChildWindow = dlg;
                         dlg.ShowDialog();
                         App.profMan.CustomFileSets.Insert(0, newitem); // put in the item from memory.
                     }
                     else
                     {
                         App.profMan.CustomFileSets.Insert(0, newitem); // put in the item from memory.
                     }

                    
                }
                else
                {
                    App.profMan.CustomFileSets.Insert(0, newitem); // put in the item from memory.
                }
             }
            catch (System.ArgumentException)
            {
                // On ArgumentException from any step, and only if the set still has a name, the
                // user is asked whether to recreate it from the in-memory item. No or Cancel
                // leaves it gone.
                if (item.Name != null)
                {
                    res = MessageBox.Show((string)this.FindResource("CustomSetDeletedorRenamed"),
                (string)this.FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Re-create the file set.
                        App.profMan.CreateCustomFileSet(item);
                    }
                }
            }
        }

        /// <summary>
        /// Equal counts plus every element of list1 found in list2, using Contains equality; order
        /// is ignored. Duplicates are checked only one way: [a, a] against [a, b] has equal counts,
        /// and every element of list1 is in list2, so it returns true.
        /// </summary>
        private bool FileSetsEqual(ApplicationFileItemList list1,
            ApplicationFileItemList list2)
        {
            if (list1.Count != list2.Count)
                return false;

            foreach (ApplicationFileItem a in list1)
            {
                if (list2.Contains(a) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Re-enables every file of the unpinned item, then queues a visualizer refresh through the
        /// dispatcher without waiting.
        /// </summary>
        void OnUnpinEvent(object sender, ApplicationItemEventArgs e)
        {
            foreach (ApplicationFileItem afi in e.App.Files)
            {
                afi.Enabled = true;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DelegateUpdateBindings(UpdateBindings));
        }

        void btnHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Builds the help file path from App.strCurrDirectory.
            string path = App.strCurrDirectory + "\\Resources\\en-US\\Robson.chm";

            // Starts the help file only when there is no viewer process yet or the previous one
            // has exited; otherwise the running viewer is reused.
            if (App.helpProcess == null || App.helpProcess.HasExited == true)
            {    
                    App.helpProcess = System.Diagnostics.Process.Start(path);                
            }
            // Brings the viewer's main window to the front and shows it.
            SetForegroundWindow(App.helpProcess.MainWindowHandle);
            ShowWindow(App.helpProcess.MainWindowHandle, 9);

        }

        /// <summary>
        /// Same shutdown sequence as Msg_Close: close the help viewer, then end the application
        /// with code 0.
        /// </summary>
        void closeWin(object sender, System.EventArgs e)
        {



            if (App.helpProcess != null)
            {
                App.helpProcess.CloseMainWindow();
            }

            Application.Current.Shutdown(0);
        }

        void dragger(object sender, System.EventArgs e)
        {
            
                // DragMove moves the window while the left button is held and requires that button
                // to be down.
                this.DragMove();
      
        }

        /// <summary>
        /// Toggles between maximized and normal.
        /// </summary>
        void maxWin(object sender, System.EventArgs e)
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
        /// Selects the row whose button the pointer enters, so the list's SelectedItem, which the
        /// context menus and drag handlers read, matches that row.
        /// </summary>
        void btnAppAdvanced_MouseEnter(object sender, MouseEventArgs e)
        {
            Button b = sender as Button;
            ListBoxItem lbi = (ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem));

            lbi.IsSelected = true;
        }

        /// <summary>
        /// Same row selection for the accelerated list's button.
        /// </summary>
        void btnAccAppAdvanced_MouseEnter(object sender, MouseEventArgs e)
        {
            Button b = sender as Button;
            ListBoxItem lbi = (ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem));

            lbi.IsSelected = true;
        }

        /// <summary>
        /// The combo's template parts exist only after the content has rendered, so the presenter
        /// named ContentSite is searched for here and made visible. If it is not found, nothing
        /// changes.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {

            base.OnContentRendered(e);


            // make the content site of the profile selector combobox visible.
            FrameworkElement cp = Helpers.SingleFindInTree(ComboProfileSelector, new Helpers.FinderMatchName("ContentSite"));

            if (cp != null)
            {
                ContentPresenter cp2 = (ContentPresenter)cp;
                cp2.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Minimizes the window.
        /// </summary>
        void minWin(object sender, System.EventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Takes the item from the containing ListBoxItem, selects that row, and opens AdvancedPage
        /// modally at the pointer position relative to the main window. The third argument is false
        /// here and true in btnAccAppAdvanced_Click.
        /// </summary>
        void btnAppAdvanced_Click(object sender, System.EventArgs e)
        {
            Button b = sender as Button;
            ListBoxItem lbi = ((ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem)));
            ApplicationItem item = (ApplicationItem)lbi.Content;

            lbi.IsSelected = true;

            Point thePoint = Mouse.GetPosition(Application.Current.MainWindow);
            AdvancedPage page = new AdvancedPage(item, thePoint, false);
            Window1._ChildWindow = page;
            page.ShowDialog();

          }

        /// <summary>
        /// Selects the row on button press, before any click handler runs.
        /// </summary>
        void btnAdvanced_PreviewMouseDown(object sender, System.EventArgs e)
        {
            Button b = sender as Button;
            ListBoxItem lbi = ((ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem)));

            lbi.IsSelected = true;

        }

        /// <summary>
        /// Same as btnAppAdvanced_Click with the third argument true. After the dialog closes, the
        /// visualizer is refreshed from the profile's PercentFull.
        /// </summary>
        void btnAccAppAdvanced_Click(object sender, System.EventArgs e)
        {
            Button b = sender as Button;
            ListBoxItem lbi = ((ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem)));
            ApplicationItem item = (ApplicationItem)lbi.Content;

            lbi.IsSelected = true;

            Point thePoint = Mouse.GetPosition(Application.Current.MainWindow);
            AdvancedPage page = new AdvancedPage(item, thePoint, true);
            Window1._ChildWindow = page;
            page.ShowDialog();

            TheVisualizer.PercentFull = App.profMan.CurrentProfile.ProfileInfo.PercentFull;
         }

        /// <summary>
        /// The row's item is marked CustomFileSet before being passed by ref to
        /// CustomAdvancedWindow, which opens at the pointer position. Any exception is shown as a
        /// message.
        /// </summary>
        void btnCustomAdvanced_Click(object sender, System.EventArgs e)
        {
            try
            {
                Button b = sender as Button;
                ListBoxItem lbi = ((ListBoxItem)Helpers.getAncestor(b, typeof(ListBoxItem)));
                ApplicationItem item = (ApplicationItem)lbi.Content;
                item.Type = ApplicationItemType.CustomFileSet;

                lbi.IsSelected = true;

                Point thePoint = Mouse.GetPosition(Application.Current.MainWindow);
                CustomAdvancedWindow page = new CustomAdvancedWindow(ref item, thePoint);
                Window1._ChildWindow = page;
                page.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Switches profiles only after load, with a valid selection and a current profile, and
        /// when the selected index differs from the current profile's; re-selecting the active
        /// profile does nothing. The order is: return the old profile's applications, reload the
        /// sets, unpin and disable the old profile, enable the new one, remove its items from the
        /// other lists, pin, then update the visualizer, registry and binding. For example, leaving
        /// {app A, set S} for {app B} puts A on top of the unaccelerated list, restores S, and
        /// takes B off the unaccelerated list.
        /// </summary>
        void selectProfile(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.ComboProfileSelector.SelectedIndex >= 0 && this.bWindowLoaded == true &&
                    App.profMan.CurrentProfile != null &&
                    this.ComboProfileSelector.SelectedIndex != App.profMan.AvailableProfiles.IndexOf(App.profMan.CurrentProfile.ProfileInfo))
                {
                    // Since the profile is changing, need to unpin and remove apps in the current
                    // profile and add them to the UnaccelerataedApp collection. Reload CustomFileSets as well.
                    foreach (ApplicationItem item in App.profMan.CurrentProfile.Applications)
                    {
                        // The Contains check keeps an application from being listed twice.
                        if (item.Type == ApplicationItemType.Application && _theApp.UnAcceleratedApps.Contains(item) == false)
                            _theApp.UnAcceleratedApps.Insert(0, item);

                    }

                    // Reloading before the switch restores the sets the old profile held; the new
                    // profile's sets are removed again below.
                    App.profMan.ReloadCustomFileSets();
                    // Unpin and DisableProfile act on the old profile because CurrentProfile is
                    // read before EnableProfile.
                    App.profMan.CurrentProfile.Unpin();
                    App.profMan.DisableProfile(App.profMan.CurrentProfile.ProfileInfo);
                    App.profMan.EnableProfile(App.profMan.AvailableProfiles[ComboProfileSelector.SelectedIndex]);
                    // From here on, CurrentProfile is the newly enabled profile.
                    foreach (ApplicationItem item in App.profMan.CurrentProfile.Applications)
                    {
                        if (item.Type == ApplicationItemType.CustomFileSet)
                            App.profMan.RemoveCustomFileSet(item);

                        if (item.Type == ApplicationItemType.Application)
                            _theApp.UnAcceleratedApps.Remove(item); // remove them also from the unaccelerated app list.
                    }

                    // The instructions show only when the new profile is empty.
                    if (App.profMan.CurrentProfile.Applications.Count > 0)
                        this.textInstructions.Visibility = Visibility.Collapsed;
                    if (App.profMan.CurrentProfile.Applications.Count == 0)
                        this.textInstructions.Visibility = Visibility.Visible;

                    App.profMan.CurrentProfile.Pin();
                    this.TheVisualizer.PercentFull = App.profMan.CurrentProfile.ProfileInfo.PercentFull;

                    // Set the registry key for monitoring by the service.
                    SmartPinRegistry.SetCurrentProfile(_theApp.ActiveProfile.ProfileInfo.Name);

                    // Rebinds to CurrentProfile.Applications, while Window1_Loaded bound
                    // _theApp.AcceleratedApps.
                    AcceleratedAppList.ItemsSource = App.profMan.CurrentProfile.Applications;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the switch is shown with its stack trace.
                MessageBox.Show(string.Format("Error: {0}\n\nStackTrace:\n{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Signatures for the dispatcher calls: DelegateAddApplication targets AddAcceleratedApp,
        /// DelegateResetCursor targets SetCursor, and DelegateUpdateBindings targets
        /// UpdateBindings.
        /// </summary>
        private delegate void DelegateAddApplication(Object appitem); 
        private delegate void DelegateResetCursor(Object cursor);
        private delegate void DelegateUpdateBindings();

    }
}
