using System;
using System.Collections.Generic;
using System.Threading;

namespace Intel.SmartPinLib.ProfileManager
{
    public class ProfileItemEventArgs : EventArgs
    {
    }

    public delegate void ProfileItem_OnUpdateCompleteEventDelegate(object sender, ProfileItemEventArgs e);

    public class ProfileItemPinException : Exception
    {
        public ProfileItemPinException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A profile: the applications and custom file sets pinned together. Every change is stored
    /// at once in the profile's file.
    /// </summary>
    public class ProfileItem
    {
        private volatile bool _stopUpdate;

        public ProfileItem()
        {
            ProfileInfo = new ProfileInfoItem();
            Applications = new ApplicationItemList();
        }

        public ProfileItem(string name) : this()
        {
            ProfileInfo.Name = name;
        }

        public event ProfileItem_OnUpdateCompleteEventDelegate OnUpdateCompleteEvent;

        public ProfileInfoItem ProfileInfo { get; set; }

        public ApplicationItemList Applications { get; set; }

        /// <summary>
        /// Adds and stores the item without pinning it, for an item too big for the cache.
        /// </summary>
        public ApplicationItem AddApplication(ApplicationItem item)
        {
            Applications.Add(item);
            Store();
            return item;
        }

        /// <summary>
        /// Adds, stores and pins the item's enabled files; onPinFailure hears of each file that
        /// the device refuses.
        /// </summary>
        public ApplicationItem AddApplication(ApplicationItem item, ApplicationItem_OnPinFailureEventDelegate onPinFailure)
        {
            Applications.Add(item);
            try
            {
                if (SmartPinClass.IsHardwareAvailableForPinning() == false)
                    throw new ProfileItemPinException("No cache device is available for pinning.");
                Pin(item, onPinFailure);
            }
            finally
            {
                Store();
            }
            return item;
        }

        /// <summary>
        /// Removes and stores, then on a background thread unpins the item's files and raises the
        /// item's OnUnpinEvent from that thread.
        /// </summary>
        public void RemoveApplication(ApplicationItem item)
        {
            Applications.Remove(item);
            Store();
            Thread thread = new Thread(delegate()
            {
                Unpin(item);
                item.RaiseUnpinEvent();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Pin()
        {
            foreach (ApplicationItem item in Applications)
                Pin(item, null);
            Store();
        }

        public void Unpin()
        {
            foreach (ApplicationItem item in Applications)
                Unpin(item);
        }

        /// <summary>
        /// On a background thread, gathers each item's files again, pins the new ones and
        /// unpins those gone, stores the profile, then raises OnUpdateCompleteEvent, also when
        /// StopUpdate ended it early.
        /// </summary>
        public void StartUpdate()
        {
            _stopUpdate = false;
            Thread thread = new Thread(new ThreadStart(Update));
            thread.IsBackground = true;
            thread.Start();
        }

        public void StopUpdate()
        {
            _stopUpdate = true;
        }

        private void Update()
        {
            foreach (ApplicationItem item in Applications)
            {
                ApplicationFileItemList found = item.GatherFiles();
                HashSet<ApplicationFileItem> known = new HashSet<ApplicationFileItem>(item.Files);
                foreach (ApplicationFileItem file in found)
                {
                    if (_stopUpdate)
                        break;
                    if (known.Contains(file) == false)
                    {
                        item.Files.Add(file);
                        PinFile(item, file, null);
                    }
                }
                HashSet<ApplicationFileItem> present = new HashSet<ApplicationFileItem>(found);
                foreach (ApplicationFileItem file in known)
                {
                    if (_stopUpdate)
                        break;
                    if (present.Contains(file) == false)
                    {
                        item.Files.Remove(file);
                        SmartPinClass.UnpinFile(file.Path);
                    }
                }
                if (_stopUpdate)
                    break;
            }
            Store();
            if (OnUpdateCompleteEvent != null)
                OnUpdateCompleteEvent(this, new ProfileItemEventArgs());
        }

        /// <summary>
        /// Pins an enabled file. A refused file is disabled, so it no longer counts as pinned,
        /// and onPinFailure, if any, hears of it.
        /// </summary>
        private void PinFile(ApplicationItem item, ApplicationFileItem file, ApplicationItem_OnPinFailureEventDelegate onPinFailure)
        {
            if (file.Enabled && SmartPinClass.PinFile(file.Path, file.ActualSize) == false)
            {
                file.Enabled = false;
                if (onPinFailure != null)
                    onPinFailure(this, new ApplicationItemFailureEventArgs(item, file));
            }
        }

        private void Pin(ApplicationItem item, ApplicationItem_OnPinFailureEventDelegate onPinFailure)
        {
            foreach (ApplicationFileItem file in item.Files)
                PinFile(item, file, onPinFailure);
        }

        private static void Unpin(ApplicationItem item)
        {
            foreach (ApplicationFileItem file in item.Files)
                SmartPinClass.UnpinFile(file.Path);
        }

        internal void Store()
        {
            ulong size = 0;
            foreach (ApplicationItem item in Applications)
                size += item.ActualSize;
            ProfileInfo.PinnedSize = size;
            ProfileManager.Save(this, ProfileManager.ProfilePath(ProfileInfo.Name));
        }
    }
}
