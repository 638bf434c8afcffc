// Stand-in for the cache device's interface, Intel.SmartPin.HWInterface: no device is driven here.
// It keeps the pinned files and their sizes in a state file in the temp folder, so the program
// and the service see one device of 1 GiB; a file that does not fit is refused.
using System;
using System.Collections.Generic;
using System.IO;

namespace Intel.SmartPin
{
    public static class HWInterface
    {
        private const ulong CAPACITY = 1UL << 30;

        private static readonly object stateLock = new object();

        private static string StatePath
        {
            get { return Path.Combine(Path.GetTempPath(), "SmartPinDevice.txt"); }
        }

        // Each line of the state file is "size<TAB>path".
        private static Dictionary<string, ulong> Load()
        {
            Dictionary<string, ulong> pinned = new Dictionary<string, ulong>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(StatePath))
            {
                foreach (string line in File.ReadAllLines(StatePath))
                {
                    int tab = line.IndexOf('\t');
                    pinned[line.Substring(tab + 1)] = ulong.Parse(line.Substring(0, tab));
                }
            }
            return pinned;
        }

        private static void Save(Dictionary<string, ulong> pinned)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, ulong> entry in pinned)
                lines.Add(entry.Value + "\t" + entry.Key);
            File.WriteAllLines(StatePath, lines.ToArray());
        }

        private static ulong PinnedBytes(Dictionary<string, ulong> pinned)
        {
            ulong total = 0;
            foreach (ulong size in pinned.Values)
                total += size;
            return total;
        }

        public static bool IsDeviceAvailable()
        {
            return true;
        }

        public static void GetCacheSize(ref ulong size)
        {
            size = CAPACITY;
        }

        public static void GetAppPinFreeSize(ref ulong size)
        {
            lock (stateLock)
                size = CAPACITY - PinnedBytes(Load());
        }

        public static bool PinFile(string path, ulong size)
        {
            lock (stateLock)
            {
                Dictionary<string, ulong> pinned = Load();
                pinned.Remove(path);
                if (PinnedBytes(pinned) + size > CAPACITY)
                    return false;
                pinned[path] = size;
                Save(pinned);
                return true;
            }
        }

        public static void UnpinFile(string path)
        {
            lock (stateLock)
            {
                Dictionary<string, ulong> pinned = Load();
                if (pinned.Remove(path))
                    Save(pinned);
            }
        }

        public static void UnpinAll()
        {
            lock (stateLock)
                Save(new Dictionary<string, ulong>());
        }
    }
}
