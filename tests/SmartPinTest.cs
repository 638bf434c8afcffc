using System;
using System.IO;
using System.Threading;
using Intel.SmartPin;
using Intel.SmartPinLib;
using Intel.SmartPinLib.ProfileManager;
using Intel.SmartPinLib.Reg;
using Microsoft.Win32;
using Xunit;

// The registry and the device are one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartPin.Tests
{
    /// <summary>
    /// Gives each test an empty registry key, storage folder and device, all in the temp folder
    /// that the test command names rather than the machine's own.
    /// </summary>
    public abstract class SmartPinTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        static SmartPinTest()
        {
            // Mono reads this when the registry is first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry"));
        }

        protected SmartPinTest()
        {
            Assert.True(Environment.GetEnvironmentVariable("TMPDIR") != null,
                "Run the tests with TMPDIR set to a folder of their own, as the README says: the device keeps its state in the temp folder.");
            Directory.CreateDirectory(Folder);
            Registry.LocalMachine.DeleteSubKeyTree(SmartPinRegistry.SMARTPINREGKEY, false);
            using (RegistryKey key = SmartPinRegistry.GetSmartPinKey(true))
                key.SetValue(SmartPinRegistry.STORAGE_FOLDER_VALUE, Path.Combine(Folder, "storage"));
            SmartPinClass.UnPinAll();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        protected static ulong FreeSize()
        {
            ulong size = 0;
            HWInterface.GetAppPinFreeSize(ref size);
            return size;
        }

        protected static string NewFile(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                stream.SetLength(size);
            return path;
        }

        /// <summary>
        /// An application folder holding its executable and the other files, with its files
        /// gathered as the program gathers them.
        /// </summary>
        protected ApplicationItem NewApplication(string name, params long[] fileSizes)
        {
            string folder = Path.Combine(Folder, name);
            ApplicationItem item = new ApplicationItem(name, NewFile(Path.Combine(folder, name + ".exe"), 1000));
            for (int i = 0; i < fileSizes.Length; i++)
                NewFile(Path.Combine(folder, "data", i + ".dat"), fileSizes[i]);
            using (ManualResetEvent gathered = new ManualResetEvent(false))
            {
                item.OnGetFilesEvent += delegate { gathered.Set(); };
                item.GetFiles();
                Assert.True(gathered.WaitOne(10000));
            }
            return item;
        }

        /// <summary>
        /// A new profile, enabled as the program enables it.
        /// </summary>
        protected static ProfileItem NewEnabledProfile(ProfileManager manager, string name)
        {
            manager.EnableProfile(manager.CreateProfile(name).ProfileInfo);
            return manager.CurrentProfile;
        }
    }
}
