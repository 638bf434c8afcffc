/*
 * Checks how a profile's applications reach the device. Adding with a failure delegate pins them
 * at once and lowers the free size the device reports, and removing unpins on another thread. A
 * profile reloaded by a fresh manager can be pinned and unpinned as a whole. A second test fills a
 * custom file set with one file larger than the device and expects only that file to be handed to
 * the delegate and left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Intel.SmartPinLib.ProfileManager;
using Xunit;

namespace SmartPin.Tests
{
    public class ProfileItemTests : SmartPinTest
    {
        [Fact]
        public void AddingPinningAndRemovingApplicationsMovesTheFreeSize()
        {
            ProfileItem profile = NewEnabledProfile(new ProfileManager(), "Work");
            ulong free = FreeSize();
            // The 1000-byte executable plus data files of 4000 and 5000 bytes make 10000 bytes,
            // and the game's make 1000 + 20000 = 21000.
            ApplicationItem editor = NewApplication("Editor", 4000, 5000);
            ApplicationItem game = NewApplication("Game", 20000);
            ManualResetEvent unpinned = new ManualResetEvent(false);
            ApplicationItem unpinnedApp = null;
            int unpinThread = Thread.CurrentThread.ManagedThreadId;
            editor.OnUnpinEvent += delegate(object sender, ApplicationItemEventArgs e)
            {
                unpinnedApp = e.App;
                unpinThread = Thread.CurrentThread.ManagedThreadId;
                unpinned.Set();
            };

            profile.AddApplication(editor, null);
            Assert.Equal(free - 10000, FreeSize());

            // Added too big to pin: stored, counted in the profile, but not on the device.
            profile.AddApplication(game);
            Assert.Equal(free - 10000, FreeSize());
            // The profile's pinned size counts both applications, 10000 + 21000 = 31000, although
            // only the editor's bytes left the free size.
            Assert.Equal(31000UL, profile.ProfileInfo.PinnedSize);

            profile.RemoveApplication(editor);
            // Unpinning ends on a background thread after RemoveApplication returns, so that
            // Window1's drag back, which subscribes afterwards, still hears of it.
            Assert.True(unpinned.WaitOne(10000));
            Assert.Same(editor, unpinnedApp);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, unpinThread);
            Assert.Equal(free, FreeSize());

            // A fresh manager reads the enabled profile back from storage, so the removal must
            // already have been saved.
            ProfileItem stored = new ProfileManager().CurrentProfile;
            Assert.Equal(new[] { game }, stored.Applications);
            Assert.Equal(21000UL, stored.ProfileInfo.PinnedSize);

            stored.Pin();
            Assert.Equal(free - 21000, FreeSize());
            stored.Unpin();
            Assert.Equal(free, FreeSize());
        }

        [Fact]
        public void AFileThatDoesNotFitIsRefusedThroughTheFailureDelegate()
        {
            ProfileManager manager = new ProfileManager();
            ProfileItem profile = NewEnabledProfile(manager, "Work");
            ApplicationItem set = manager.CreateCustomFileSet("Movies");
            ApplicationFileItem small = new ApplicationFileItem(NewFile(Path.Combine(Folder, "small.avi"), 3000));
            // 2L << 30 is 2 GiB, twice the 1 GiB the device holds, so this file can never fit.
            ApplicationFileItem huge = new ApplicationFileItem(NewFile(Path.Combine(Folder, "huge.avi"), 2L << 30));
            set.Files.Add(small);
            set.Files.Add(huge);
            ulong free = FreeSize();
            List<ApplicationFileItem> refused = new List<ApplicationFileItem>();

            profile.AddApplication(set, delegate(object sender, ApplicationItemFailureEventArgs e) { refused.Add(e.File); });

            Assert.Equal(new[] { huge }, refused);
            Assert.False(huge.Enabled);
            Assert.Equal(free - 3000, FreeSize());
            // The refused file is disabled and kept out of the pinned size, which holds only the
            // 3000-byte file, since a custom set has no executable adding to it.
            Assert.Equal(3000UL, profile.ProfileInfo.PinnedSize);
        }
    }
}
