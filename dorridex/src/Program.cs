/*
 * Starts the application by making a series of checks in order: administrator rights, a single
 * running instance held by a named mutex, and pinning hardware. If any check fails, the user is
 * told and the application shuts down, except that when the hardware is missing the user may still
 * go on. It then builds the list of unaccelerated applications by scanning .lnk shortcuts and
 * resolving installer shortcuts to real executables. Next it runs the EULA and profile dialogs as
 * needed and shows the main window. The properties pass the shared static ProfileManager's data
 * through to the rest of the GUI.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml.Serialization;
using System.Security.Principal;
using Intel.SmartPin;
using Microsoft.Win32;
using Intel.SmartPinLib;
using Intel.SmartPinLib.Reg;
using Intel.SmartPinLib.ProfileManager;
using IWshRuntimeLibrary;


using SysInftLib;

using System.Collections.Specialized;


namespace dorridex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Keeping the mutex in a field keeps it referenced for the life of the App, so the
        /// single-instance hold lasts while the program runs.
        /// </summary>
        private Mutex m_SingleAppInstanceMutex;
        /// <summary>
        /// This is set only in OnAppStartup, and only when no pinning hardware is found.
        /// </summary>
        public static ulong _cachesize = 0;
        public Window m_AppWindow;
        public static Process helpProcess = null;
        public static string strCurrDirectory;

        public App() 
        { 
        }

        [XmlIgnore]
        public static ProfileManager profMan = new ProfileManager();

        [XmlArray]
        private ApplicationItemList _unacceleratedapps = new ApplicationItemList();

        #region App Events

        // Run at application startup
        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // strCurrDirectory is used all over the GUI for various static resources.
                strCurrDirectory = Assembly.GetExecutingAssembly().Location;
                strCurrDirectory = System.IO.Path.GetDirectoryName(strCurrDirectory);

                #region is admin
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                WindowsPrincipal wp = new WindowsPrincipal(wi);
                // Current.Shutdown does not stop this method, so each failed check returns right
                // after calling it.
                if (wp.IsInRole(WindowsBuiltInRole.Administrator) == false)
                {
                    MessageBox.Show((string)FindResource("RequiresAdministrator"), (string)FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Current.Shutdown();
                    return;
                }
                #endregion
                #region 2nd instance
                //make sure this is the first instance
                bool createdNew;
                // The call asks for initial ownership, and createdNew is false when another
                // process already created a mutex with this name; the Global prefix makes the name
                // shared across sessions.
                m_SingleAppInstanceMutex = new Mutex(true, "Global\\DorriDex_Application_Pinning_1.0", out createdNew);
                if (createdNew == false)
                {
                    MessageBox.Show((string)FindResource("ApplicationSingleInstance"), (string)FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Current.Shutdown();
                    return;
                }
                #endregion

                #region is Pinable
                if (SmartPinClass.IsHardwareAvailableForPinning() == false)
                {
                    // Only No exits; both Yes and Cancel carry on, with _cachesize set to 2^30,
                    // that is 1073741824.
                    MessageBoxResult result = MessageBox.Show((string)FindResource("HardwareNotFound"), (string)FindResource("TurboMemoryMsgBoxHeader"), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.No)
                    {
                        Current.Shutdown();
                        return;
                    }
                    App._cachesize = (uint)Math.Pow(2, 30);
                }
                #endregion

                //get System download contents
                InitAppListItems();

                m_AppWindow = new Window1();

                // Show the Eula, new profile screen if needed
                if (!EulaAccepted())
                {
                    var intro = new Introduction();
                    intro.ShowDialog();
                    // Only the EULA's Accept records acceptance; declining or closing ends the
                    // program, and the next start shows the introduction again.
                    if (!EulaAccepted())
                    {
                        Current.Shutdown();
                        return;
                    }

                    // If profiles weren't read successfully, then create a blank slate
                    if (profMan.AvailableProfiles.Count == 0)
                    {
                        NewProfile newProfile = new NewProfile();
                        newProfile.ShowDialog();
                    }
                    // On this path the window opens with Show, while the path for an accepted EULA
                    // below builds a new Window1 and opens it with ShowDialog.
                    m_AppWindow.Show();

                } 
                else
                {
                    // After the EULA has been accepted, a missing current profile is replaced by
                    // the first available profile, which is enabled and pinned; if there are no
                    // profiles, the user is asked to create one.
                    if (profMan.CurrentProfile == null)
                    {
                        if (profMan.AvailableProfiles.Count > 0)
                        {
                            SmartPinClass.UnPinAll();   // Wherever the profile is, move it to the first cache
                            profMan.EnableProfile(profMan.AvailableProfiles[0]);
                            profMan.CurrentProfile.Pin();
                        }
                        else
                        {
                            NewProfile newProfile = new NewProfile();
                            newProfile.ShowDialog();
                        }
                    }
                    m_AppWindow = new Window1();
                    m_AppWindow.ShowDialog();
                }     
            }
            catch(Exception ex)
            {
                // Any failure in the startup steps is only reported here, with its message and
                // stack trace; this handler does not call Shutdown.
                MessageBox.Show(String.Format("Error: {0}\n\nStackTrace:\n{1}", ex.Message, ex.StackTrace));
            }
        }

        private bool EulaAccepted()
        {
            // If reading the registry throws, the exception is traced and false is returned, so
            // the introduction is shown.
            bool accepted = false;
            try
            {
                RegistryKey key = SmartPinRegistry.GetSmartPinKey(true);
                SmartPinRegistry.GetBoolValue(key, SmartPinRegistry.SMARTPIN_EULA_KEY, ref accepted);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Exception message: {0}, source: {1}", ex.Message, ex.Source));
            }
            return accepted;
        }

        /// <summary>
        /// Builds UnAcceleratedApps from .lnk shortcuts, keeping only targets that exist, are valid
        /// PE files, end in .exe and lie on the boot drive.
        /// </summary>
        private void InitAppListItems()
        {   
            try
            {
                //try to decipher the MSI infrastructure to populate Application List as tabbed List
                WshShell _shell = new WshShellClass();
                StringCollection shortcutfiles = new StringCollection();
                SearchOption usesubdirs = SearchOption.AllDirectories;
                // Both installer folders are lowercased, because they are compared with lowercased
                // target paths using the case-sensitive Contains.
                string msidir = Environment.GetEnvironmentVariable("SystemRoot") + "\\installer";
                msidir = msidir.ToLower();
                string msidirshared = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Installer";
                msidirshared = msidirshared.ToLower();

                string bootdrive = SmartPinClass.GetBootDrive();

                // For major version 6 the user and public folders are under Users; for any other
                // major version the older Documents and Settings layout is used.
                if (Environment.OSVersion.Version.Major == 6)
                {
                    string publicdesktopdirectory = bootdrive + "\\Users\\Public\\Desktop";
                    string quicklaunchdir = Environment.GetEnvironmentVariable("APPDATA") + "\\Microsoft\\Internet Explorer\\Quick Launch";
                    string desktopdir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string startmenudir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs";
                    string allusersstartmenudir = bootdrive + "\\Users\\All Users\\Microsoft\\Windows\\Start Menu\\Programs";

                    // If a folder is missing, GetFiles throws, and the outer catch then shows a
                    // message before any shortcut is examined.
                    shortcutfiles.AddRange(Directory.GetFiles(quicklaunchdir, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(desktopdir, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(publicdesktopdirectory, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(startmenudir, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(allusersstartmenudir, "*.lnk", usesubdirs));
                }
                else
                {
                    string publicdesktopdirectory = bootdrive + "\\Documents and Settings\\All Users\\Start Menu";              
                    string startmenudir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs";   
                    string desktopdir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);                      
                    shortcutfiles.AddRange(Directory.GetFiles(desktopdir, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(startmenudir, "*.lnk", usesubdirs));
                    shortcutfiles.AddRange(Directory.GetFiles(publicdesktopdirectory, "*.lnk", usesubdirs));
                } 

                // go through the list of links, find the target, and filter for the appropriate extenstion type, i.e. *.exe
                foreach (string s in shortcutfiles)
                {
                    var _shortcut = (IWshShortcut)_shell.CreateShortcut(s);
                    string targetpath = _shortcut.TargetPath.ToLower();

                    // determine if the target path refers to an installer component
                    if (targetpath.Contains(msidir) || targetpath.Contains(msidirshared))
                    {
                        // if so - get the target GUID and decipher it to a valid img-file path
                        try
                        {
                            Guid ProductGUID;
                            string FeatureID;
                            Guid ComponentGUID;
                            // A shortcut that points into an installer folder is resolved through
                            // its product and component GUIDs, which are formatted with braces. On
                            // a FormatException, the lowercased original target is kept.
                            MSIInterop.GetShortcutTarget(s, out ProductGUID, out FeatureID, out ComponentGUID);
                            targetpath = MSIInterop.GetComponentPath(ProductGUID.ToString("B"), ComponentGUID.ToString("B"));
                            targetpath = targetpath.ToLower();
                        }
                        catch(FormatException)
                        {
                            Trace.WriteLine(String.Format("Format exception on link: {0}", s));
                        }

                    }

                    // filter for executables
                    if (targetpath.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) == true
                        && targetpath.StartsWith(bootdrive, StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        // filter for files that exist (i.e. valid)
                        FileInfo targetfile = new FileInfo(targetpath);
                        if (targetfile.Exists == false)
                        {
                            // For example, "c:\program files (x86)\app\app.exe" contains the
                            // lowercased Program Files path "c:\program files", so it is rewritten
                            // to "c:\program files\app\app.exe" and checked again below.
                            if (targetpath.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower()))
                            {
                                targetpath = targetpath.Replace(" (x86)", "");
                            }                            
                        }
                        targetfile = new FileInfo(targetpath);
                        if (targetfile.Exists == true)
                        {
                            AppProfiler ap = new AppProfiler(targetpath);
                            if (ap.IsValidPE() == true)
                            {
                                System.Windows.Media.Imaging.BitmapSource bs = Helpers.GetImageSourceFromIcon(targetpath);
                                // The display name comes from the shortcut file, not the
                                // executable, so "My Game.lnk" gives "My Game".
                                string friendlyname = System.IO.Path.GetFileNameWithoutExtension(s);

                                // populate the unaccelerated apps list
                                ApplicationItem UnAcceleratedApp = new ApplicationItem(friendlyname, targetpath);
                                UnAcceleratedApp.ApplicationIcon = bs;
                                // Duplicates are judged by ApplicationItem's equality, so a target
                                // reached from several shortcuts is added only when no equal item
                                // is present.
                                if (UnAcceleratedApps.Contains(UnAcceleratedApp) == false)
                                    UnAcceleratedApps.Add(UnAcceleratedApp);
                            }
                            else
                            {
                                Console.WriteLine(String.Format("{0} is not a valid Portable Executable", targetpath));
                            }
                        }
                    }                 
                }  
            }
            catch(Exception)
            {
                // Any failure ends the scan, and items added before the failure stay in the list.
                MessageBox.Show("A generic exception was thrown while finding applications");
                return;
            }
        }

        #endregion
        
        #region App Properties

        /// <summary>
        /// These properties pass straight through to the static profMan. AcceleratedApps,
        /// ActiveProfile's users and PercentFull read CurrentProfile, so AcceleratedApps and
        /// PercentFull throw NullReferenceException when no profile is current.
        /// </summary>
        public ApplicationItemList CustomFileSets
        {
            get { return profMan.CustomFileSets; }
        }

        public ApplicationItemList UnAcceleratedApps
        {
            set { _unacceleratedapps = value; }
            get { return _unacceleratedapps; }
        }

        public ApplicationItemList AcceleratedApps
        {
            get
            {
                return profMan.CurrentProfile.Applications;
            }
        }

        public ProfileItem ActiveProfile
        {
            get
            {
                return profMan.CurrentProfile;
            }
        }

        public static ProfileInfoItemList Profiles
        {
            get
            {
                return profMan.AvailableProfiles;
            }
        }

        public static uint PercentFull
        {
            get
            {
                return profMan.CurrentProfile.ProfileInfo.VisualizerPercentFull;
            }
        }

        #endregion
    }
}
