using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Intel.SmartPinLib.ProfileManager
{
    public enum ApplicationItemType
    {
        Application,
        CustomFileSet
    }

    public class ApplicationItemEventArgs : EventArgs
    {
        public ApplicationItemEventArgs(ApplicationItem app)
        {
            App = app;
        }

        public ApplicationItem App { get; private set; }
    }

    /// <summary>
    /// Names the file that the device refused.
    /// </summary>
    public class ApplicationItemFailureEventArgs : ApplicationItemEventArgs
    {
        public ApplicationItemFailureEventArgs(ApplicationItem app, ApplicationFileItem file) : base(app)
        {
            File = file;
        }

        public ApplicationFileItem File { get; private set; }
    }

    public delegate void ApplicationItem_OnGetFilesEventDelegate(object sender, ApplicationItemEventArgs e);
    public delegate void ApplicationItem_OnUnpinEventDelegate(object sender, ApplicationItemEventArgs e);
    public delegate void ApplicationItem_OnPinFailureEventDelegate(object sender, ApplicationItemFailureEventArgs e);

    /// <summary>
    /// An application (its executable's folder and below) or a custom file set, as listed,
    /// pinned and stored.
    /// </summary>
    public class ApplicationItem : NamedItem
    {
        // Typed object so that nothing but the property itself needs WPF.
        private object _applicationIcon;

        public ApplicationItem()
        {
            Files = new ApplicationFileItemList();
        }

        public ApplicationItem(string name, string path) : this()
        {
            Name = name;
            Path = path;
        }

        public event ApplicationItem_OnGetFilesEventDelegate OnGetFilesEvent;

        public event ApplicationItem_OnUnpinEventDelegate OnUnpinEvent;

        /// <summary>
        /// The executable of an application; a custom file set has none.
        /// </summary>
        public string Path { get; set; }

        public ApplicationItemType Type { get; set; }

        public ApplicationFileItemList Files { get; set; }

        /// <summary>
        /// The bytes of the enabled files.
        /// </summary>
        public ulong ActualSize
        {
            get
            {
                ulong size = 0;
                foreach (ApplicationFileItem file in Files)
                {
                    if (file.Enabled)
                        size += file.ActualSize;
                }
                return size;
            }
        }

        [XmlIgnore]
        public BitmapSource ApplicationIcon
        {
            get { return (BitmapSource)_applicationIcon; }
            set { _applicationIcon = value; }
        }

        /// <summary>
        /// Gathers the application's files on a background thread, then raises OnGetFilesEvent
        /// from that thread.
        /// </summary>
        public void GetFiles()
        {
            Thread thread = new Thread(delegate()
            {
                Files = GatherFiles();
                if (OnGetFilesEvent != null)
                    OnGetFilesEvent(this, new ApplicationItemEventArgs(this));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The files now on disk: for an application every file in its executable's folder and
        /// below, for a custom file set those of its files that still exist.
        /// </summary>
        internal ApplicationFileItemList GatherFiles()
        {
            ApplicationFileItemList files = new ApplicationFileItemList();
            if (Type == ApplicationItemType.Application)
                AddFolderFiles(System.IO.Path.GetDirectoryName(Path), files);
            else
            {
                foreach (ApplicationFileItem file in Files)
                {
                    if (File.Exists(file.Path))
                        files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// Adds the files of the folder and the folders below it, skipping a folder that can't be
        /// read.
        /// </summary>
        private static void AddFolderFiles(string folder, ApplicationFileItemList files)
        {
            try
            {
                foreach (string file in Directory.GetFiles(folder))
                    files.Add(new ApplicationFileItem(file));
                foreach (string subfolder in Directory.GetDirectories(folder))
                    AddFolderFiles(subfolder, files);
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        internal void RaiseUnpinEvent()
        {
            if (OnUnpinEvent != null)
                OnUnpinEvent(this, new ApplicationItemEventArgs(this));
        }

        /// <summary>
        /// The same application (path, case aside) or the same custom file set (name).
        /// </summary>
        public override bool Equals(object obj)
        {
            ApplicationItem other = obj as ApplicationItem;
            if (other == null || other.Type != Type)
                return false;
            if (Type == ApplicationItemType.CustomFileSet)
                return Name == other.Name;
            return String.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            if (Type == ApplicationItemType.CustomFileSet)
                return (Name ?? String.Empty).GetHashCode();
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Path ?? String.Empty);
        }
    }

    public class ApplicationItemList : ObservableCollection<ApplicationItem>
    {
    }
}
