/*
 * Fills three labels once, when the window is built: the cache size from the device, the free pin
 * space read straight from the hardware interface, and the pinned size stored with the current
 * profile.
 */
using System.Windows;
using Intel.SmartPinLib;
using Intel.SmartPinLib.Reg;

namespace dorridex
{
    /// <summary>
    /// Shows the cache size, the free pin space and what the current profile pins.
    /// </summary>
    public partial class DeviceStats : Window
    {
        public DeviceStats()
        {
            InitializeComponent();

            ulong freeSize = 0;
            Intel.SmartPin.HWInterface.GetAppPinFreeSize(ref freeSize);
            ulong pinnedSize = 0;
            // With no profile enabled, the pinned size stays 0 and shows as "0 bytes".
            if (App.profMan.CurrentProfile != null)
                pinnedSize = App.profMan.CurrentProfile.ProfileInfo.PinnedSize;

            textCacheSize.Text = "Cache size: " + SizeText(SmartPinClass.GetCacheSize());
            textFreeSize.Text = "Free pin space: " + SizeText(freeSize);
            textPinnedSize.Text = "Pinned by the current profile: " + SizeText(pinnedSize);
        }

        private static string SizeText(ulong bytes)
        {
            string unit;
            // E.g. 3221225472 bytes is divided by 1024 three times, giving "3" and "GB", joined as
            // "3 GB".
            string size = SmartPinRegistry.ConvertProfileSizeToStr(bytes, out unit);
            return size + " " + unit;
        }
    }
}
