/*
 * Runs the service's private start, stop, timer and custom command handlers through reflection,
 * against the test registry and device. Start is checked to schedule the first update 24 hours
 * after the last one, or soon when that is overdue. A tick is checked to pin a file newly added to
 * an enabled application's folder and store it in the profile. A FINISHNOW command sent during a
 * tick is checked to cut the update short while still letting it finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using Intel.SmartPin;
using Intel.SmartPinLib.ProfileManager;
using Intel.SmartPinLib.Reg;
using Microsoft.Win32;
using Xunit;

namespace SmartPin.Tests
{
    /// <summary>
    /// Drives the service's own handlers as the Service Control Manager and its timer would.
    /// </summary>
    public class ServiceTests : SmartPinTest
    {
        private readonly SmartPinService service = new SmartPinService();

        /// <summary>
        /// Both helpers look up non-public instance members by name, so renaming them in the
        /// service breaks these tests only at run time.
        /// </summary>
        private object Call(string method, params object[] args)
        {
            return typeof(SmartPinService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        private object Field(string name)
        {
            return typeof(SmartPinService).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
        }

        /// <summary>
        /// A tick, as the timer raises it; returns once the update it started has completed.
        /// </summary>
        private void Tick(Action whileRunning)
        {
            Call("updateTimer_Elapsed", null, null);
            whileRunning();
            Stopwatch waited = Stopwatch.StartNew();
            // A null profileManager field is taken as the end of the update; it is polled every 10
            // ms, and the test fails after 30 seconds.
            while (Field("profileManager") != null)
            {
                Assert.True(waited.ElapsedMilliseconds < 30000, "the update never completed");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// With no last update the interval is a full 24 hours; 18 hours ago leaves 6 hours; 48
        /// hours ago is overdue and gives 10 minutes.
        /// </summary>
        [Theory]
        [InlineData(null, 24.0)]
        [InlineData(18.0, 6.0)]
        [InlineData(48.0, 10 / 60.0)]
        public void StartSchedulesTheFirstCheckFromTheLastUpdateTime(double? hoursAgo, double hoursToCheck)
        {
            if (hoursAgo != null)
            {
                using (RegistryKey key = SmartPinRegistry.GetSmartPinKey(true))
                    key.SetValue("LastUpdateTime", DateTime.Now.AddHours(-hoursAgo.Value).ToString());
            }

            Call("OnStart", new object[] { new string[0] });
            double interval = ((System.Timers.Timer)Field("updateTimer")).Interval;
            Call("OnStop");

            // Ten seconds of slack below the expected interval cover the time between writing the
            // value and starting, and the fractions of a second that DateTime.ToString drops.
            Assert.InRange(interval, hoursToCheck * 3600000 - 10000, hoursToCheck * 3600000);
            using (RegistryKey key = SmartPinRegistry.GetSmartPinKey(false))
                Assert.NotNull(key.GetValue("LastUpdateTime"));
        }

        [Fact]
        public void TickPinsAFileNewlyPutInTheEnabledProfilesApplication()
        {
            ApplicationItem app = NewApplication("Editor", 5000);
            NewEnabledProfile(new ProfileManager(), "Work").AddApplication(app, null);
            ulong free = FreeSize();

            NewFile(Path.Combine(Folder, "Editor", "plugins", "new.dll"), 70000);
            Tick(delegate { });

            // The new file's 70000 bytes left the free size, and the stored application now lists
            // the executable, 0.dat and new.dll.
            Assert.Equal(free - 70000, FreeSize());
            Assert.Equal(3, new ProfileManager().CurrentProfile.Applications[0].Files.Count);
        }

        [Fact]
        public void FinishNowStopsARunningUpdateAndItStillCompletes()
        {
            NewEnabledProfile(new ProfileManager(), "Work").AddApplication(NewApplication("Game"), null);
            ulong free = FreeSize();
            for (int i = 0; i < 500; i++)
                NewFile(Path.Combine(Folder, "Game", "levels", i + ".lvl"), 1000);

            Tick(delegate { Call("OnCustomCommand", SmartPinService.FINISHNOW); });

            // The 500 files total 500000 bytes; pinning fewer shows the command stopped the
            // update, and Tick returning shows the update still ended.
            Assert.True(FreeSize() > free - 500 * 1000, "the update ran to its end");
        }
    }
}
