using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Intel.SmartPinLib.Reg;

namespace Intel.SmartPinLib.ProfileManager
{
    /// <summary>
    /// Keeps the stored profiles and custom file sets, one XML file each in the storage folder,
    /// and the profile that is enabled.
    /// </summary>
    public class ProfileManager
    {
        /// <summary>
        /// The longest path Windows takes, counting its terminating null.
        /// </summary>
        private const int MAX_PATH = 260;

        private ProfileItem _currentProfile;

        private ProfileInfoItemList _availableProfiles = new ProfileInfoItemList();

        private ApplicationItemList _customFileSets = new ApplicationItemList();

        /// <summary>
        /// Reads the stored profiles and custom file sets and enables the profile enabled last.
        /// </summary>
        public ProfileManager()
        {
            string current = SmartPinRegistry.GetCurrentProfile();
            foreach (string file in Directory.GetFiles(ProfileFolder, "*.xml"))
            {
                ProfileItem profile = Load<ProfileItem>(file);
                _availableProfiles.Add(profile.ProfileInfo);
                if (profile.ProfileInfo.Name == current)
                    _currentProfile = profile;
            }
            ReloadCustomFileSets();
        }

        public ProfileItem CurrentProfile
        {
            get { return _currentProfile; }
        }

        public ProfileInfoItemList AvailableProfiles
        {
            get { return _availableProfiles; }
        }

        /// <summary>
        /// The custom file sets to show: the stored ones that no profile has taken out of the list.
        /// </summary>
        public ApplicationItemList CustomFileSets
        {
            get { return _customFileSets; }
        }

        public List<string> CustomFileSetNames
        {
            get
            {
                return Directory.GetFiles(CustomSetFolder, "*.xml").Select(file => Path.GetFileNameWithoutExtension(file)).ToList();
            }
        }

        #region Profiles

        public ProfileItem CreateProfile(string name)
        {
            return AddProfile(new ProfileItem(), name);
        }

        /// <summary>
        /// Makes the profile current and records it for the next start and the service; it pins
        /// nothing.
        /// </summary>
        public void EnableProfile(ProfileInfoItem info)
        {
            _currentProfile = Load<ProfileItem>(ProfilePath(info.Name));
            _currentProfile.ProfileInfo = info;
            SmartPinRegistry.SetCurrentProfile(info.Name);
        }

        public void DisableProfile(ProfileInfoItem info)
        {
            if (_currentProfile != null && _currentProfile.ProfileInfo == info)
            {
                _currentProfile = null;
                SmartPinRegistry.SetCurrentProfile(String.Empty);
            }
        }

        public void RenameProfile(ProfileInfoItem info, string newName)
        {
            CheckName(newName, ProfileFolder, ProfileNames);
            ProfileItem profile = Load<ProfileItem>(ProfilePath(info.Name));
            File.Delete(ProfilePath(info.Name));
            info.Name = newName;
            profile.ProfileInfo = info;
            profile.Store();
            if (_currentProfile != null && _currentProfile.ProfileInfo == info)
                SmartPinRegistry.SetCurrentProfile(newName);
        }

        public void DeleteProfile(ProfileInfoItem info)
        {
            File.Delete(ProfilePath(info.Name));
            _availableProfiles.Remove(info);
        }

        public void CopyProfile(ProfileInfoItem info, Application application)
        {
            AddProfile(Load<ProfileItem>(ProfilePath(info.Name)), FreeName(String.Format(CopyNameFormat(application), info.Name), ProfileNames));
        }

        /// <summary>
        /// Copies the profile's file into the folder.
        /// </summary>
        public void Export(ProfileInfoItem info, string folder)
        {
            File.Copy(ProfilePath(info.Name), Path.Combine(folder, info.Name + ".xml"), true);
        }

        public bool Import(string file, out ApplicationItemList missingApplications, out ApplicationFileItemList missingFiles, Application application)
        {
            return ImportProfile(file, out missingApplications, out missingFiles, CopyNameFormat(application));
        }

        /// <summary>
        /// False when the file is no profile. The applications and files not found on this
        /// machine are left out and listed; an imported name in use is formed as a copy's is.
        /// Named apart from Import, so that Mono finds it without reading Import's WPF parameter.
        /// </summary>
        internal bool ImportProfile(string file, out ApplicationItemList missingApplications, out ApplicationFileItemList missingFiles, string copyNameFormat)
        {
            missingApplications = new ApplicationItemList();
            missingFiles = new ApplicationFileItemList();
            ProfileItem profile;
            try
            {
                profile = Load<ProfileItem>(file);
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            foreach (ApplicationItem item in profile.Applications.ToList())
            {
                if (item.Type == ApplicationItemType.Application && File.Exists(item.Path) == false)
                {
                    missingApplications.Add(item);
                    profile.Applications.Remove(item);
                    continue;
                }
                foreach (ApplicationFileItem fileItem in item.Files.ToList())
                {
                    if (File.Exists(fileItem.Path) == false)
                    {
                        missingFiles.Add(fileItem);
                        item.Files.Remove(fileItem);
                    }
                }
            }

            string name = profile.ProfileInfo.Name;
            if (IsUsed(name, ProfileNames))
                name = FreeName(String.Format(copyNameFormat, name), ProfileNames);
            AddProfile(profile, name);
            return true;
        }

        private List<string> ProfileNames
        {
            get { return _availableProfiles.Select(info => info.Name).ToList(); }
        }

        private ProfileItem AddProfile(ProfileItem profile, string name)
        {
            CheckName(name, ProfileFolder, ProfileNames);
            profile.ProfileInfo.Name = name;
            profile.Store();
            _availableProfiles.Add(profile.ProfileInfo);
            return profile;
        }

        #endregion

        #region Custom file sets

        /// <summary>
        /// A name that no stored custom file set has.
        /// </summary>
        public string CreateCustomFileSetName(Application application)
        {
            return FreeName((string)application.FindResource("NewCustomSetName"), CustomFileSetNames);
        }

        public ApplicationItem CreateCustomFileSet(string name)
        {
            return CreateCustomFileSet(new ApplicationItem(name, null));
        }

        /// <summary>
        /// Stores the item as a custom file set under its name and lists it.
        /// </summary>
        public ApplicationItem CreateCustomFileSet(ApplicationItem item)
        {
            CheckName(item.Name, CustomSetFolder, CustomFileSetNames);
            item.Type = ApplicationItemType.CustomFileSet;
            SaveCustomFileSet(item);
            _customFileSets.Add(item);
            return item;
        }

        /// <summary>
        /// Stores the set's files as they are now.
        /// </summary>
        public void SaveCustomFileSet(ApplicationItem item)
        {
            Save(item, CustomSetPath(item.Name));
        }

        public void RenameCustomFileSet(ApplicationItem item, string newName)
        {
            CheckName(newName, CustomSetFolder, CustomFileSetNames);
            File.Delete(CustomSetPath(item.Name));
            item.Name = newName;
            SaveCustomFileSet(item);
        }

        /// <summary>
        /// Deletes the set from storage and from the list.
        /// </summary>
        public void DeleteCustomFileSet(ApplicationItem item)
        {
            File.Delete(CustomSetPath(item.Name));
            _customFileSets.Remove(item);
        }

        public void CopyCustomFileSet(ApplicationItem item, Application application)
        {
            ApplicationItem copy = ReloadCustomFileSet(item.Name);
            copy.Name = FreeName(String.Format(CopyNameFormat(application), item.Name), CustomFileSetNames);
            CreateCustomFileSet(copy);
        }

        /// <summary>
        /// Takes the set out of the list only; it stays stored.
        /// </summary>
        public void RemoveCustomFileSet(ApplicationItem item)
        {
            _customFileSets.Remove(item);
        }

        /// <summary>
        /// The set as stored now; ArgumentException when no set of that name is stored.
        /// </summary>
        public ApplicationItem ReloadCustomFileSet(string name)
        {
            string path = CustomSetPath(name);
            if (File.Exists(path) == false)
                throw new ArgumentException("No custom file set of that name is stored.", "name");
            return Load<ApplicationItem>(path);
        }

        /// <summary>
        /// Lists every stored set again, in the same list object the views are bound to.
        /// </summary>
        public void ReloadCustomFileSets()
        {
            _customFileSets.Clear();
            foreach (string name in CustomFileSetNames)
                _customFileSets.Add(ReloadCustomFileSet(name));
        }

        #endregion

        #region Storage and names

        private static string ProfileFolder
        {
            get { return StorageFolder("Profiles"); }
        }

        private static string CustomSetFolder
        {
            get { return StorageFolder("CustomFileSets"); }
        }

        private static string StorageFolder(string name)
        {
            string folder = Path.Combine(SmartPinRegistry.GetStorageFolder(), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string ProfilePath(string name)
        {
            return Path.Combine(ProfileFolder, name + ".xml");
        }

        private static string CustomSetPath(string name)
        {
            return Path.Combine(CustomSetFolder, name + ".xml");
        }

        internal static void Save(object item, string path)
        {
            using (FileStream stream = File.Create(path))
                new XmlSerializer(item.GetType()).Serialize(stream, item);
        }

        private static T Load<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// The words a copy's name is formed with, e.g. "Copy of {0}".
        /// </summary>
        private static string CopyNameFormat(Application application)
        {
            return (string)application.FindResource("CopyNameFormat");
        }

        /// <summary>
        /// An empty, invalid or used name throws ArgumentException, so renaming to the same name
        /// does too; a name whose file path would be too long throws PathTooLongException.
        /// </summary>
        private static void CheckName(string name, string folder, List<string> usedNames)
        {
            if (String.IsNullOrEmpty(name) || name.Trim().Length == 0 ||
                name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || IsUsed(name, usedNames))
                throw new ArgumentException("The name is empty, invalid or already used.", "name");
            if (Path.Combine(folder, name + ".xml").Length >= MAX_PATH)
                throw new PathTooLongException();
        }

        private static bool IsUsed(string name, List<string> usedNames)
        {
            return usedNames.Exists(used => String.Equals(used, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The name itself when it is free, else the first free of "name (2)", "name (3)" and on.
        /// </summary>
        private static string FreeName(string name, List<string> usedNames)
        {
            string free = name;
            for (int i = 2; IsUsed(free, usedNames); i++)
                free = String.Format("{0} ({1})", name, i);
            return free;
        }

        #endregion
    }
}
