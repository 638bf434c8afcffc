using System.Collections.ObjectModel;

namespace Intel.SmartPinLib.ProfileManager
{
    /// <summary>
    /// What the lists show of a profile: its name and how much of the cache it fills.
    /// </summary>
    public class ProfileInfoItem : NamedItem
    {
        /// <summary>
        /// The bytes of the profile's pinned files, set each time the profile is stored.
        /// </summary>
        public ulong PinnedSize { get; set; }

        /// <summary>
        /// PinnedSize as a percentage of the cache size; more than 100 when the profile holds
        /// items added too big to pin.
        /// </summary>
        public double PercentFull
        {
            get { return PinnedSize * 100.0 / SmartPinClass.GetCacheSize(); }
        }

        public uint VisualizerPercentFull
        {
            get { return (uint)PercentFull; }
        }
    }

    public class ProfileInfoItemList : ObservableCollection<ProfileInfoItem>
    {
    }
}
