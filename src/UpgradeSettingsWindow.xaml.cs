/*
 * Lets the user pick an earlier per-user settings file and load it into the application. The
 * constructor fills the list box LB with every user.config found under a folder three levels above
 * the current per-user config path, newest first, and selects the newest. Apply passes the
 * selected path to cHelperFiles.LoadSettingsFromFile and closes the dialog with a true result.
 * LoadPreviousSettingsItems runs the same search without any window and loads the most recent file
 * directly. cSettingsItem pairs each file path with the name of its parent folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// Lógica de interacción para UpgradeSettingsWindow.xaml
    /// </summary>
    public partial class UpgradeSettingsWindow : Window
    {
        

        public UpgradeSettingsWindow()
        {
            InitializeComponent();
            
            GetPreviuosSettings();

        }

        public static void LoadPreviousSettingsItems() {

            var currentpath = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            var parentpath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(currentpath);
            var parentpath2 = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath);
            var appdata = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath2);

            // The recursive search is ordered by LastWriteTime descending, so the first entry is
            // the most recently written file.
            var filesettings = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntryInfos<FileInfo>(appdata, "user.config", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.Recursive)
            .OrderByDescending(fi => fi.LastWriteTime);

            var count = filesettings.Count();

            // With no file found nothing is loaded and current settings stay as they are.
            if (count == 0) {
                return;
            }

            // Index 0 is the newest file because of the ordering above.
            var file = filesettings.ToList()[0];

           cHelperFiles.LoadSettingsFromFile(file.FullName);

        }

        void GetPreviuosSettings() {
            // Any exception while locating files is swallowed, leaving the list with whatever was
            // added before the failure.
            try {
                var currentpath = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

                var parentpath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(currentpath);
                var parentpath2 = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath);
                var appdata = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath2);

                var filesettings = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntryInfos<FileInfo>(appdata, "user.config", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.Recursive)
                .OrderByDescending(fi => fi.LastWriteTime);

                foreach (var file in filesettings)
                {
                    cSettingsItem itemSettings = new cSettingsItem(file.FullName);
                    LB.Items.Add(itemSettings) ;
                }

                // Preselecting the newest entry lets Apply work without the user picking one.
                if (LB.Items.Count > 0) {
                    LB.SelectedIndex = 0;
                }
            }
            catch { }
        }

        void GetPreviuosSettingsOLD()
        {
            try
            {
                var currentpath = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

                var parentpath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(currentpath);
                var parentpath2 = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath);
                var appdata = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(parentpath2);

                

                string[] allpath = Alphaleonis.Win32.Filesystem.Directory.GetFiles(appdata, "user.config", System.IO.SearchOption.AllDirectories);
                foreach (string file in allpath)
                {
                    cSettingsItem itemSettings = new cSettingsItem(file);
                    LB.Items.Add(itemSettings);
                }
                // Sorts the list view by folder name as text, descending.
                LB.Items.SortDescriptions.Add(new SortDescription("SettingsName", ListSortDirection.Descending));
            }
            catch { }
        }

        private void BTNApply_Click(object sender, RoutedEventArgs e)
        {
            cSettingsItem selecteditem = (cSettingsItem)LB.SelectedItem;
            // With nothing selected the dialog stays open and nothing is loaded.
            if (selecteditem == null) {
                return;
            }

            cHelperFiles.LoadSettingsFromFile(selecteditem.SettingsPath);

            // For a window opened with ShowDialog, setting this closes it and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, EventArgs e)
        {

        }
    }

    public class cSettingsItem {

        string settingsPath = string.Empty;
        string settingsName = string.Empty;

        public cSettingsItem(string path) {
            SettingsPath = path;
            SettingsName = Path.GetFileName(Path.GetDirectoryName(path));
        }

        public string SettingsPath
        {
            get => settingsPath;
            set => settingsPath = value;
        }

        public string SettingsName
        {
            get => settingsName;
            set => settingsName = value;
        }
    }
    /// <summary>
    /// Orders objects by casting both to Version and using Version.CompareTo, which compares major,
    /// minor, build and revision in turn.
    /// </summary>
    public class VersionComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            Version sx = x as Version;
            Version sy = y as Version;

            return sx.CompareTo(sy);
        }
    }

}
