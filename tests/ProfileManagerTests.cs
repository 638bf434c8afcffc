/*
 * Exercises the profile manager's storage through export and import, rename, delete and custom
 * file sets, checking each change against a fresh manager that reads the stored state back. Import
 * is expected to take a free name built from the copy format and to return false for a file that
 * is no profile. It also reports the applications and files this machine lacks through its out
 * lists while still importing the rest. Names that are empty, blank, hold a path separator, clash
 * with another name regardless of case, or are too long are refused with exceptions, and nothing
 * refused is stored.
 */
using System;
using System.IO;
using System.Linq;
using Intel.SmartPinLib.ProfileManager;
using Xunit;

namespace SmartPin.Tests
{
    public class ProfileManagerTests : SmartPinTest
    {
        // The words that App.xaml gives a copy's name.
        private const string CopyNameFormat = "Copy of {0}";

        /// <summary>
        /// Enables the named profile, which changes the manager's current profile, and returns the
        /// files of its application at the given position; callers that need the previous profile's
        /// files must read them first.
        /// </summary>
        private static ApplicationFileItemList ImportedFiles(ProfileManager manager, string name, int index)
        {
            manager.EnableProfile(manager.AvailableProfiles.Single(info => info.Name == name));
            return manager.CurrentProfile.Applications[index].Files;
        }

        [Fact]
        public void AnExportedProfileImportsWithTheSameItemsUnderAFreeName()
        {
            ProfileManager manager = new ProfileManager();
            ProfileItem profile = NewEnabledProfile(manager, "Work");
            profile.AddApplication(NewApplication("Editor", 4000, 5000));
            ApplicationItem set = manager.CreateCustomFileSet("Docs");
            set.Files.Add(new ApplicationFileItem(NewFile(Path.Combine(Folder, "docs", "a.txt"), 10)));
            profile.AddApplication(set);
            string exported = Path.Combine(Folder, "exported");
            Directory.CreateDirectory(exported);

            // Export writes the profile as Work.xml in the given folder, and importing it while
            // Work exists gives the copy the name Copy of Work.
            manager.Export(profile.ProfileInfo, exported);
            ApplicationItemList missingApplications;
            ApplicationFileItemList missingFiles;
            Assert.True(manager.ImportProfile(Path.Combine(exported, "Work.xml"), out missingApplications, out missingFiles, CopyNameFormat));

            Assert.Empty(missingApplications);
            Assert.Empty(missingFiles);
            Assert.Equal(new[] { "Work", "Copy of Work" }, manager.AvailableProfiles.Select(info => info.Name));
            Assert.Equal(profile.Applications, manager.CurrentProfile.Applications);
            // Read before ImportedFiles enables the copy, since these must come from the profile
            // that is current at this point.
            ApplicationFileItemList editorFiles = manager.CurrentProfile.Applications[0].Files;
            ApplicationFileItemList docsFiles = manager.CurrentProfile.Applications[1].Files;
            Assert.Equal(editorFiles, ImportedFiles(manager, "Copy of Work", 0));
            Assert.Equal(docsFiles, ImportedFiles(manager, "Copy of Work", 1));
        }

        [Fact]
        public void ImportLeavesOutTheApplicationsAndFilesThisMachineLacks()
        {
            ProfileManager manager = new ProfileManager();
            ProfileItem profile = NewEnabledProfile(manager, "Work");
            ApplicationItem editor = profile.AddApplication(NewApplication("Editor", 4000));
            ApplicationItem game = profile.AddApplication(NewApplication("Game", 1, 2));
            manager.Export(profile.ProfileInfo, Folder);
            // The game holds Game.exe, 0.dat of 1 byte and 1.dat of 2 bytes; losing 1.dat makes
            // one file missing, while deleting the editor's executable makes the whole editor
            // missing.
            ApplicationFileItem lost = game.Files.Single(file => file.Name == "1.dat");
            File.Delete(editor.Path);
            File.Delete(lost.Path);
            ApplicationItemList missingApplications;
            ApplicationFileItemList missingFiles;

            Assert.True(manager.ImportProfile(Path.Combine(Folder, "Work.xml"), out missingApplications, out missingFiles, CopyNameFormat));

            Assert.Equal(new[] { editor }, missingApplications);
            Assert.Equal(new[] { lost }, missingFiles);
            // The editor is left out, so the game sits at position 0 of the copy, without the lost
            // file.
            Assert.Equal(game.Files.Where(file => file != lost), ImportedFiles(manager, "Copy of Work", 0));
        }

        [Fact]
        public void AFileThatIsNoProfileDoesNotImport()
        {
            // NewFile only creates the empty file; its text is then replaced with XML that is no
            // profile.
            string file = NewFile(Path.Combine(Folder, "notes.xml"), 0);
            File.WriteAllText(file, "<notes>not a profile</notes>");
            ApplicationItemList missingApplications;
            ApplicationFileItemList missingFiles;

            Assert.False(new ProfileManager().ImportProfile(file, out missingApplications, out missingFiles, CopyNameFormat));
            // When import fails, the out lists are still set to empty lists, not null.
            Assert.Empty(missingApplications);
            Assert.Empty(missingFiles);
        }

        [Fact]
        public void ProfilesAreRenamedAndDeletedAndTheEnabledOneStays()
        {
            ProfileManager manager = new ProfileManager();
            ProfileItem work = NewEnabledProfile(manager, "Work");
            work.AddApplication(NewApplication("Editor", 10));
            ProfileInfoItem games = manager.CreateProfile("Games").ProfileInfo;
            ProfileInfoItem old = manager.CreateProfile("Old").ProfileInfo;

            manager.RenameProfile(games, "Play");
            manager.DeleteProfile(old);
            manager.RenameProfile(work.ProfileInfo, "Office");

            ProfileManager restarted = new ProfileManager();
            // The order of the available profiles is not relied on, so the names are sorted before
            // comparing; Old is gone from storage.
            Assert.Equal(new[] { "Office", "Play" }, restarted.AvailableProfiles.Select(info => info.Name).OrderBy(name => name));
            Assert.Equal("Office", restarted.CurrentProfile.ProfileInfo.Name);
            // Renaming the enabled profile keeps it enabled and keeps its applications.
            Assert.Equal(work.Applications, restarted.CurrentProfile.Applications);
        }

        [Fact]
        public void CustomSetsAreCreatedRenamedRemovedReloadedAndDeleted()
        {
            ProfileManager manager = new ProfileManager();
            ApplicationItem docs = manager.CreateCustomFileSet("Docs");
            docs.Files.Add(new ApplicationFileItem(NewFile(Path.Combine(Folder, "a.txt"), 10)));
            docs.Files.Add(new ApplicationFileItem(NewFile(Path.Combine(Folder, "b.txt"), 20)));
            manager.SaveCustomFileSet(docs);
            ApplicationItem music = manager.CreateCustomFileSet("Music");

            manager.RenameCustomFileSet(docs, "Papers");
            // Removing only drops the set from the manager's list; its stored copy under the new
            // name can still be reloaded.
            manager.RemoveCustomFileSet(docs);
            Assert.Equal(new[] { music }, manager.CustomFileSets);
            ApplicationItem reloaded = manager.ReloadCustomFileSet("Papers");
            Assert.Equal(docs.Files, reloaded.Files);
            // Sizes of 10 + 20 = 30 bytes come back from storage.
            Assert.Equal(30UL, reloaded.ActualSize);

            // Deleting, unlike removing, also drops the stored set, so reloading all sets brings
            // back Papers only.
            manager.DeleteCustomFileSet(music);
            manager.ReloadCustomFileSets();
            Assert.Equal(new[] { reloaded }, manager.CustomFileSets);
            Assert.Equal(new[] { "Papers" }, new ProfileManager().CustomFileSetNames);
        }

        [Fact]
        public void EmptyInvalidUsedAndTooLongNamesAreRefused()
        {
            ProfileManager manager = new ProfileManager();
            ProfileInfoItem work = manager.CreateProfile("Work").ProfileInfo;
            ApplicationItem docs = manager.CreateCustomFileSet("Docs");
            string tooLong = new string('x', 300);

            foreach (string name in new[] { "", " ", "a/b" })
            {
                Assert.Throws<ArgumentException>(() => manager.CreateProfile(name));
                Assert.Throws<ArgumentException>(() => manager.CreateCustomFileSet(name));
            }
            Assert.Throws<ArgumentException>(() => manager.RenameProfile(work, "Work"));
            // Names compare regardless of case, so DOCS clashes with Docs.
            Assert.Throws<ArgumentException>(() => manager.RenameCustomFileSet(docs, "DOCS"));
            // A 300-character name makes a storage path longer than allowed, which surfaces as
            // PathTooLongException rather than ArgumentException.
            Assert.Throws<PathTooLongException>(() => manager.CreateProfile(tooLong));
            Assert.Throws<PathTooLongException>(() => manager.RenameCustomFileSet(docs, tooLong));
            Assert.Throws<ArgumentException>(() => manager.ReloadCustomFileSet("Missing"));

            // A restarted manager shows that none of the refused calls stored or renamed anything.
            ProfileManager restarted = new ProfileManager();
            Assert.Equal(new[] { "Work" }, restarted.AvailableProfiles.Select(info => info.Name));
            Assert.Equal(new[] { "Docs" }, restarted.CustomFileSetNames);
        }
    }
}
