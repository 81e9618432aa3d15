/*
 * Runs a WPF window that edits a FileViewDesign and previews it live in the fileslist control,
 * working on the object returned by GetClone. Once the preview has loaded, InitFWD fills
 * ParamEditor from the design's FileLine1 and fills the icon, thumbnail and item-height boxes.
 * UpdateView then writes every control back into fvd and hands fvd to the preview again so it
 * re-renders. Save writes fvd as indented JSON named after the target file. The static helpers
 * list saved design files and load them, falling back from the user folder to the program's
 * Resources folder and then to a default design.
 */
using Newtonsoft.Json;
using Melratra.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FileViewDesigner.xaml
    /// </summary>
    public partial class FileViewDesigner : Window
    {
        /// <summary>
        /// Set by the Update button and reset at the end of Save, even after a failed save, but not
        /// when the Save As dialog is cancelled, because that path returns early.
        /// </summary>
        private bool isSomethingChanged = false;
        /// <summary>
        /// Public so the opener can read it after the window closes; Save sets it when the saved
        /// path contains "efault".
        /// </summary>
        public bool shouldReloadAllPanels = false;
        /// <summary>
        /// Static, so it is shared by every window in the process; it limits the upload of a bad
        /// design file's contents to the first attempt that runs without throwing.
        /// </summary>
        private static bool sentBadFVD;

        /// <summary>
        /// Replaced by a clone in the main constructor and by a loaded design in LoadButton_Click.
        /// </summary>
        FileViewDesign fvd = new FileViewDesign();

        /// <summary>
        /// InitializeComponent is not called here, so none of the XAML controls exist for a window
        /// built this way.
        /// </summary>
        public FileViewDesigner()
        {
            
        }

        public FileViewDesign GetCurrentFVD() => fvd;

        public FileViewDesigner(FileViewDesign _fvd, string currentPath)
        {
            InitializeComponent();

            fvd = _fvd.GetClone();

            var anItemStyle = this.FindResource("FFItemStyle") as Style;
            fileslist.ItemContainerStyle = anItemStyle;
            

            try
            {
                // If SharedPath throws for currentPath, two telemetry events are sent and the
                // executable's folder is used as the preview path instead.
                fileslist.pPath = new SharedPath(currentPath, false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Telemetry.TrackException(new Exception("when setting up path " + currentPath));
                fileslist.pPath = new SharedPath(SettingsManager.ExeFolder(), false);
            }
            // The rest of the setup waits for Fileslist_Loaded, which unsubscribes itself so it
            // runs only once.
            fileslist.Loaded += Fileslist_Loaded;
            fileslist.SetAsDummyView();
        }



        /// <summary>
        /// An ItemHeight of -1 is the marker for "fit", so only that value ticks ItemHeightFitChk.
        /// </summary>
        private void PopulateIconAndThumbData()
        {
            IconPositionX.Text = fvd.IconParams.ImgPos.X.ToString();
            IconPositionY.Text = fvd.IconParams.ImgPos.Y.ToString();
            IconSizeX.Text = fvd.IconParams.ImgSize.Width.ToString();
            IconSizeY.Text = fvd.IconParams.ImgSize.Height.ToString();
            IconEnabled.IsChecked = fvd.IconParams.IsON;

            ThumbnailPositionX.Text = fvd.ThumbParams.ImgPos.X.ToString();
            ThumbnailPositionY.Text = fvd.ThumbParams.ImgPos.Y.ToString();
            ThumbnailSizeX.Text = fvd.ThumbParams.ImgSize.Width.ToString();
            ThumbnailSizeY.Text = fvd.ThumbParams.ImgSize.Height.ToString();
            ThumbnailEnabled.IsChecked = fvd.ThumbParams.IsON;

            ItemHeightTxt.Text = fvd.ItemHeight.ToString();
            ItemHeightFitChk.IsChecked = fvd.ItemHeight ==-1;

        }
        /// <summary>
        /// Reverses PopulateIconAndThumbData. Text that fails TryParse becomes 0, and sizes are
        /// clamped to at least 0 while positions may stay negative: "abc" gives 0, and "-5" gives
        /// -5 as a position but 0 as a size. A null IsChecked throws when .Value is read, and the
        /// catch shows the message; any fields assigned before that point stay changed.
        /// </summary>
        private void ApplyIconAndThumbData()
        {
            try
            {
                double.TryParse(IconPositionX.Text, out var left);
                double.TryParse(IconPositionY.Text, out var top);
                fvd.IconParams.ImgPos = new Point(left, top);
                double.TryParse(IconSizeX.Text, out var width);
                double.TryParse(IconSizeY.Text, out var height);
                width = Math.Max(0, width);
                height = Math.Max(0, height);
                fvd.IconParams.ImgSize = new Size(width, height);

                double.TryParse(ThumbnailPositionX.Text, out var tumbleft);
                double.TryParse(ThumbnailPositionY.Text, out var tumbtop);
                fvd.ThumbParams.ImgPos = new Point(tumbleft, tumbtop);
                double.TryParse(ThumbnailSizeX.Text, out var tumbwidth);
                double.TryParse(ThumbnailSizeY.Text, out var tumbheight);
                tumbwidth = Math.Max(0, tumbwidth);
                tumbheight = Math.Max(0, tumbheight);
                fvd.ThumbParams.ImgSize = new Size(tumbwidth, tumbheight);

                fvd.IconParams.IsON = IconEnabled.IsChecked.Value;
                fvd.ThumbParams.IsON = ThumbnailEnabled.IsChecked.Value;


                // A ticked fit box replaces whatever height was typed with -1, the same marker
                // PopulateIconAndThumbData reads back.
                double.TryParse(ItemHeightTxt.Text, out var itemh);
                if (ItemHeightFitChk.IsChecked == true)
                {
                    itemh = -1;
                }
                fvd.ItemHeight = itemh;
            }
            catch (Exception e)
            {
                SimpleMessageBox newdiag = new SimpleMessageBox((e.Message), MessageBoxButton.OK, null);
                newdiag.ShowDialog();
            }
        }

        private void Fileslist_Loaded(object sender, RoutedEventArgs e)
        {
            fileslist.Loaded -= Fileslist_Loaded;
            // NaN means automatic size in WPF; with Stretch alignment, the preview fills the
            // designer instead of keeping a fixed width.
            fileslist.FilesScrollViewer.Width = double.NaN;
            fileslist.Width = double.NaN;
            fileslist.FilesScrollViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
            fileslist.ListBoxFileViewDesignSource = fvd;

            InitFWD();


            // Runs after InitFWD, so for a grid view the window is fully set up before it is
            // closed.
            CheckForGridAndClose(fvd.ViewName);
        }

        /// <summary>
        /// Matches "grid" anywhere in the string, ignoring case. LoadButton_Click passes the full
        /// file path, so a folder name can also match. After closing, the method returns normally
        /// and the caller goes on with its remaining statements.
        /// </summary>
        void CheckForGridAndClose(string partialstring)
        {
            if (partialstring.ToLower().Contains("grid"))
            {
                MessageBox.Show("At this time the editor doesn't support editing Grid views!"+ Environment.NewLine + "Please switch to another non-grid view before opening this File View Designer" + Environment.NewLine + "You can use Ctrl+MouseWheel to change thumbnail size");
                this.Close();
                return;
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateView();
            isSomethingChanged = true;
        }

        /// <summary>
        /// ToList copies the editor rows into a new list for FileLine1. Setting the preview source
        /// to null and then back to the same fvd makes the value change twice, so a setter that
        /// ignores an unchanged reference still rebuilds the preview.
        /// </summary>
        private void UpdateView()
        {
            fvd.FileLine1 = ParamEditor.RenderParamsCollection.ToList();
            ApplyIconAndThumbData();
            fvd.isDesignView = true;
            fileslist.ListBoxFileViewDesignSource = null;
            fileslist.ListBoxFileViewDesignSource = fvd;
            UpdateClippingWarning();
        }

        /// <summary>
        /// Returns full paths of *.json files in the designs folder, skipping any path that
        /// contains DefaultPath, DefaultTab or Search (a case-sensitive check). On any exception it
        /// shows a message and returns null. configsDir keeps "Empty" in the message if reading
        /// FileDesignsDir itself throws.
        /// </summary>
        public static List<string> GetSavedDesignsList()
        {
            string configsDir = "Empty";
            try
            {
                configsDir = ResourcesHelper.FileDesignsDir;
                
                var d = Directory.GetFiles(configsDir, "*.json").ToList();
                return d.Where(i => !i.Contains("DefaultPath") && !i.Contains("DefaultTab") && !i.Contains("Search")).ToList();
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not load list of views from " + configsDir + Environment.NewLine + e.Message);

            }
            return null;
        }

        /// <summary>
        /// Uses the same filter as GetSavedDesignsList but returns bare names and has no catch, so
        /// directory errors reach the caller.
        /// </summary>
        internal static List<string> GetSavedFileViewDesignsListOfNames()
        {
            var d = Directory.GetFiles(ResourcesHelper.FileDesignsDir, "*.json").ToList();
            List<string> nameList = new List<string>();
            foreach (var name in d)
            {
                if (name.Contains("DefaultPath") || name.Contains("DefaultTab") || name.Contains("Search")) continue;
                nameList.Add(Path.GetFileNameWithoutExtension(name));
            }
            return nameList;
        }

        /// <summary>
        /// The filter here checks the file name without its extension rather than the whole path.
        /// Because the projection runs while the loop enumerates it, a thumbnail is built for each
        /// file, including the ones that are then skipped. The .png path is made by replacing every
        /// ".json" in the path.
        /// </summary>
        internal static List<FileViewDesignData> GetSavedFileViewDesignDataList()
        {
            var d = Directory.GetFiles(ResourcesHelper.FileDesignsDir, "*.json").ToList();
            var dataList = d.Select(f => new FileViewDesignData()
            {
                ViewName = Path.GetFileNameWithoutExtension(f),
                Thumbnail = ImageHelper.GetThumbnailFromPath(f.Replace(".json", ".png"))
            });
            List<FileViewDesignData> result = new List<FileViewDesignData>();
            foreach (var name in dataList)
            {
                if (name.ViewName.Contains("DefaultPath") || name.ViewName.Contains("DefaultTab") || name.ViewName.Contains("Search")) continue;
                result.Add(name);
            }
            return result;
        }

        /// <summary>
        /// Passes on the null that GetSavedDesignsList returns on failure.
        /// </summary>
        public static List<string> GetSavedDesignNames()
        {
            var files = GetSavedDesignsList();
            if (files != null)
            {
                return files.Select(i => Path.GetFileNameWithoutExtension(i)).ToList();
            }
            return null;
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            string configsDir = ResourcesHelper.FileDesignsDir;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = configsDir;
            openFileDialog.DefaultExt = "json";
            openFileDialog.Filter = "Configuration files (*.json)|*.json";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // A path containing "search" only triggers a notice; loading still goes ahead.
                    if (openFileDialog.FileName.ToLower().Contains("search")) MessageBox.Show("Search view cannot be edited");
                    CheckForGridAndClose(openFileDialog.FileName);

                    // Returns null on failure instead of throwing; the current design is then kept
                    // and a message is shown.
                    var loadedFvd = FileViewDesigner.LoadFileViewDesignFromFile(openFileDialog.FileName);
                    if (loadedFvd == null)
                    {
                        MessageBox.Show("Error loading File View Design from this file. These files should not be edited manually. Try loading another file");
                        return;
                    }
                    // The loaded object is used directly, not cloned; InitFWD then rebuilds the
                    // editor and the preview from it.
                    fvd = loadedFvd;
                    InitFWD();
                }
                catch (NullReferenceException ex)
                {
                    MessageBox.Show("Error loading File View Design from this file. These files should not be edited manually. Try loading another file");
                    Telemetry.TrackException(ex);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error loading File View Design from this file. These files should not be edited manually. Try loading another file" + Environment.NewLine + ex.Message);
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// The order matters: the editor rows come from FileLine1, missing elements are added and
        /// Parent is removed, the boxes are filled, and then UpdateView writes all of it back. As a
        /// result, fvd.FileLine1 ends up with the added defaults and without Parent.
        /// </summary>
        private void InitFWD()
        {
            ParamEditor.RenderParamsCollection.Clear();
            ParamEditor.RenderParamsCollection.AddRange(fvd.FileLine1);
            AddAdditionalRenderParamsToList();
            PopulateIconAndThumbData();
            UpdateView();
            FileViewEditedName.Text = fvd.ViewName;
            SaveButton.Content = "Save ("+fvd.ViewName+")";
        }

        /// <summary>
        /// Every RenderElements value missing from the editor gets a default RenderParams row, then
        /// the first Parent row is removed. For example, rows [Name, Parent] become every other
        /// element with Name kept and Parent gone. If two Parent rows were present, one stays.
        /// </summary>
        private void AddAdditionalRenderParamsToList()
        {
            foreach (var element in Enum.GetValues(typeof(RenderElements)))
            {
                var elementthere = ParamEditor.RenderParamsCollection.FirstOrDefault(x => x.RenderElement == (RenderElements)element);
                if (elementthere == null)
                {
                    //add default of this element
                    ParamEditor.RenderParamsCollection.Add(new RenderParams
                    {
                        RenderElement = (RenderElements)element,
                    });
                }
            }
            var currDirBarParams = ParamEditor.RenderParamsCollection.FirstOrDefault(x => x.RenderElement == RenderElements.Parent);
            if (currDirBarParams != null)
            {
                ParamEditor.RenderParamsCollection.Remove(currDirBarParams);
            }
        }
        

        /// <summary>
        /// The design's ViewName is always overwritten with the file name, so any name stored in
        /// the JSON is ignored. An empty file deserializes to null and fails on that assignment,
        /// which the catch handles. Every failure is logged and returns null.
        /// </summary>
        public static FileViewDesign LoadFileViewDesignFromFile(string path)
        {
            try
            {
                using (StreamReader file = File.OpenText(path))
                {
                    var serializer = new JsonSerializer();
                    var fvd = (FileViewDesign)serializer.Deserialize(file, typeof(FileViewDesign));
                    fvd.ViewName = Path.GetFileNameWithoutExtension(path);
                    return fvd;
                }
            } 
            catch (Exception e)
            {
                // The log text depends on the failure: exceptions whose text mentions DivideByZero
                // get a short message, StandAlone releases get a hint about extracting the
                // Resources folders, and all others go to LogException.
                if (e.ToString().Contains("DivideByZero"))
                    MyEventAggregator.LogError2("Error loading .json file for this view.", "");
                else if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandAlone)
                    MyEventAggregator.LogError2("Could not load File View Design from a file. " + Environment.NewLine + Extensions.TrimException(e) + Environment.NewLine + "Make sure to extract all files WITH the required \\Resources and other folders", "");
                else
                    MyEventAggregator.LogException("Could not load File View Design from a file. ");
                
                Serilog.Log.Error(e, "Could not load File View Design from File.");
                if (!sentBadFVD)
                {
                    try
                    {
                        if (cHelperFiles.FileExists(path))
                        {
                            using (StreamReader file = File.OpenText(path))
                            {
                                string contents = file.ReadToEnd();
                                Telemetry.TrackException(new Exception("LoadFileViewDesignFromFile"+ Environment.NewLine + e.ToString()+ Environment.NewLine + contents));
                            }
                        }
                            sentBadFVD = true;
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the user designs folder first, then the program's Resources\FileDesigns. If the
        /// name is the configured default but not "Default", it retries with "Default"; otherwise
        /// it uses a dummy design (for "Default") or a clone of FileViewDesignDefault, named
        /// "DefaultTemp". For example, a missing configured "Details" recurses once to "Default",
        /// which cannot recurse again.
        /// </summary>
        public static FileViewDesign LoadFileViewDesignByName(string name)
        {
            string filename = (Path.Combine(ResourcesHelper.FileDesignsDir, name + ".json"));
            FileViewDesign fvd = LoadFileViewDesignFromFile(filename);
            if (fvd == null)
            {
                fvd = LoadFileViewDesignFromFile(Path.Combine(ResourcesHelper.ProgramDir, "Resources", "FileDesigns", name + ".json"));
            }

            if (fvd == null)
            {
                if (Settings.Default.FileViewDefaultName == name && name != "Default")
                {
                    fvd = LoadFileViewDesignByName("Default");
                }
                else
                {
                    // When "Default" itself failed, FileViewDesignDefault would load it again.
                    fvd = name == "Default" ? FileRendererHelper.CreateDummyFileViewDesign2() : MainSettings.Instance.FileViewDesignDefault.GetClone();
                    fvd.ViewName = "DefaultTemp";
                }
            }
            return fvd;
        }

        /// <summary>
        /// UpdateView runs first so unapplied edits in the controls are included in the save.
        /// Without the dialog, the target is ViewName.json in the designs folder.
        /// </summary>
        private void Save(bool showDialog)
        {
            try
            {
                this.UpdateView();
                string configsDir = ResourcesHelper.FileDesignsDir;
                string filename;
                if (showDialog)
                {
                    Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();
                    openFileDialog.InitialDirectory = configsDir;
                    openFileDialog.DefaultExt = "json";
                    openFileDialog.Filter = "Configuration files (*.json)|*.json";

                    // A cancelled dialog returns from inside the try, so isSomethingChanged keeps
                    // its value.
                    if (openFileDialog.ShowDialog() == false)
                    {
                        return;
                    }
                    filename = openFileDialog.FileName;
                } else
                {
                    filename = (Path.Combine(configsDir, fvd.ViewName+".json"));
                }
                var onlyFilename = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(filename);
                JsonSerializer serializer = new JsonSerializer();
                // Null properties are left out of the JSON entirely instead of being written as
                // null.
                serializer.NullValueHandling = NullValueHandling.Ignore;
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;

                using (StreamWriter sw = new StreamWriter(filename))
                {
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        // ViewName takes the chosen file's name, so later plain saves and the Save
                        // button caption follow the Save As target.
                        fvd.ViewName = onlyFilename;
                        serializer.Serialize(writer, fvd);
                    }
                }
                // "efault" matches both "Default" and "default"; such a save reloads the default
                // views and asks the opener to reload all panels.
                if (filename.Contains("efault"))
                {
                    MainSettings.Instance.ReloadAllDefaultViews();
                    this.shouldReloadAllPanels = true;
                }
                InitFWD();
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not save Configuration. " + e.Message);
                Serilog.Log.Error(e, "Could not save File View Design to File.");
            }
            isSomethingChanged = false;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Save(false);
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            Save(true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clears the design-view flag that UpdateView sets. Closing a design named "Default"
            // reports DialogResult true even without the Apply button.
            if (fvd != null)
            {
                fvd.isDesignView = false;
                if (fvd.ViewName == "Default")
                {
                    DialogResult = true;
                }
            }

            // Any exception from unregistering the two names, such as a name not being registered,
            // is ignored so closing continues.
            try {
                NameScope.GetNameScope(this).UnregisterName("ParamEditor");
                NameScope.GetNameScope(this).UnregisterName("fileslist");
            }
            catch
            {
            }
        }

        private void Fileslist_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClippingWarning();
        }

        /// <summary>
        /// Shows the warning when the preview's current design reports clipping. With no design
        /// set, the warning keeps its last visibility.
        /// </summary>
        private void UpdateClippingWarning()
        {
            if (this.fileslist.ListBoxFileViewDesignSource != null)
            {
                ClippingWarningText.Visibility = this.fileslist.ListBoxFileViewDesignSource.isClipping ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
} 
