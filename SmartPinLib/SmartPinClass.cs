using System;
using Intel.SmartPin;

namespace Intel.SmartPinLib
{
    /// <summary>
    /// The order is the gauge's click cycle: each click moves to the next value and SpaceUsed
    /// wraps to PercentFree. The values are also what the registry stores.
    /// </summary>
    public enum VisualizerState
    {
        PercentFree,
        PercentFull,
        SpaceFree,
        SpaceUsed
    }

    /// <summary>
    /// Everything the library asks of the cache device goes through here.
    /// </summary>
    public static class SmartPinClass
    {
        public static bool IsHardwareAvailableForPinning()
        {
            return HWInterface.IsDeviceAvailable();
        }

        public static ulong GetCacheSize()
        {
            ulong size = 0;
            HWInterface.GetCacheSize(ref size);
            return size;
        }

        public static void UnPinAll()
        {
            HWInterface.UnpinAll();
        }

        /// <summary>
        /// The drive of the system folder, e.g. "C:".
        /// </summary>
        public static string GetBootDrive()
        {
            return Environment.SystemDirectory.Substring(0, 2);
        }

        internal static bool PinFile(string path, ulong size)
        {
            return HWInterface.PinFile(path, size);
        }

        internal static void UnpinFile(string path)
        {
            HWInterface.UnpinFile(path);
        }
    }
}
