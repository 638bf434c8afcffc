using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Intel.SmartPinLib.ProfileManager
{
    /// <summary>
    /// One file of an application or custom file set. Only enabled files are pinned.
    /// </summary>
    public class ApplicationFileItem
    {
        public ApplicationFileItem()
        {
            Enabled = true;
        }

        public ApplicationFileItem(string path) : this()
        {
            Path = path;
            ActualSize = (ulong)new FileInfo(path).Length;
        }

        public string Path { get; set; }

        public ulong ActualSize { get; set; }

        public bool Enabled { get; set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string Type
        {
            get { return System.IO.Path.GetExtension(Path); }
        }

        /// <summary>
        /// Two items are the same file when their paths are, case aside.
        /// </summary>
        public override bool Equals(object obj)
        {
            ApplicationFileItem other = obj as ApplicationFileItem;
            return other != null && String.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Path ?? String.Empty);
        }
    }

    public class ApplicationFileItemList : ObservableCollection<ApplicationFileItem>
    {
    }
}
