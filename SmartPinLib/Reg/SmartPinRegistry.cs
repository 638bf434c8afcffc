using System;
using System.IO;
using Microsoft.Win32;

namespace Intel.SmartPinLib.Reg
{
    /// <summary>
    /// The values that the program, the library and the update service share under the Dashboard
    /// key of HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class SmartPinRegistry
    {
        /// <summary>
        /// The key that the service names in SMARTPINREGKEY.
        /// </summary>
        public const string SMARTPINREGKEY = "SOFTWARE\\Intel\\Turbo Memory\\Dashboard";

        public const string SMARTPIN_EULA_KEY = "AcceptedEula";

        /// <summary>
        /// The folder that holds the stored profiles and custom file sets; when it is not set, a
        /// folder under CommonApplicationData is used.
        /// </summary>
        public const string STORAGE_FOLDER_VALUE = "StorageFolder";

        private const string CURRENT_PROFILE_VALUE = "CurrentProfile";

        private static readonly string[] SizeUnits = { "bytes", "KB", "MB", "GB" };

        /// <summary>
        /// Opens the Dashboard key. A writable key is created when it is missing; without it, a
        /// key opened for reading is null.
        /// </summary>
        public static RegistryKey GetSmartPinKey(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SMARTPINREGKEY, writable);
            if (key == null && writable)
                key = Registry.LocalMachine.CreateSubKey(SMARTPINREGKEY);
            return key;
        }

        /// <summary>
        /// Leaves value as it was when the key holds no such value.
        /// </summary>
        public static void GetBoolValue(RegistryKey key, string name, ref bool value)
        {
            object stored = key.GetValue(name);
            if (stored != null)
                value = Convert.ToBoolean(stored);
        }

        public static void SetBoolValue(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public static void SetCurrentProfile(string name)
        {
            SetValue(CURRENT_PROFILE_VALUE, name, RegistryValueKind.String);
        }

        /// <summary>
        /// The name of the profile enabled last, or null when none is.
        /// </summary>
        public static string GetCurrentProfile()
        {
            return GetValue(CURRENT_PROFILE_VALUE) as string;
        }

        public static void SetVisualizerKeys(double percentFull, ulong pinnedSize, ulong cacheSize)
        {
            SetValue("VisualizerPercentFull", (int)Math.Floor(percentFull), RegistryValueKind.DWord);
            SetValue("VisualizerPinnedSize", (long)pinnedSize, RegistryValueKind.QWord);
            SetValue("VisualizerCacheSize", (long)cacheSize, RegistryValueKind.QWord);
        }

        public static void SetVisualizerStateKey(int state)
        {
            SetValue("VisualizerState", state, RegistryValueKind.DWord);
        }

        public static string GetStorageFolder()
        {
            string folder = GetValue(STORAGE_FOLDER_VALUE) as string;
            if (String.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "Turbo Memory", "Dashboard");
            return folder;
        }

        /// <summary>
        /// Gives the size in the largest unit that keeps it at 1 or more, e.g. 1536 is "1.5" KB.
        /// </summary>
        public static string ConvertProfileSizeToStr(ulong bytes, out string unit)
        {
            double size = bytes;
            int index = 0;
            while (size >= 1024 && index < SizeUnits.Length - 1)
            {
                size /= 1024;
                index++;
            }
            unit = SizeUnits[index];
            return size.ToString("0.#");
        }

        /// <summary>
        /// The value, or null when the key or the value is missing; the key is not created.
        /// </summary>
        private static object GetValue(string name)
        {
            using (RegistryKey key = GetSmartPinKey(false))
                return key == null ? null : key.GetValue(name);
        }

        private static void SetValue(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = GetSmartPinKey(true))
                key.SetValue(name, value, kind);
        }
    }
}
