using System.Windows;
using Intel.SmartPinLib.ProfileManager;

namespace dorridex
{
    /// <summary>
    /// Lists the applications and files that an import left out.
    /// </summary>
    public partial class ImportErrors : Window
    {
        public ImportErrors(ApplicationItemList missingApplications, ApplicationFileItemList missingFiles)
        {
            InitializeComponent();
            listApplications.ItemsSource = missingApplications;
            listFiles.ItemsSource = missingFiles;
        }
    }
}
