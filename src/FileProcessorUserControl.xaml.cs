/*
 * Builds a batch job over a list of files and runs it: each entry is renamed, converted to another
 * image format through ImageMagick, or passed to a command line. AddFiles fills FileCollection and
 * binds it to the grid. Preview runs the active folder rules and then the file rules through
 * ProcessRule, computes each entry's new name and operation settings, and CheckEntries then marks
 * entries not ready when a name is invalid, conflicting or duplicated. ProcessBtn validates the
 * size fields, previews again and starts the BackgroundWorker, whose DoWork sends each entry to a
 * rename, an image conversion or a script run. Job settings are saved as JSON presets, and a
 * "lastused" preset written after each successful run is reloaded when the control is constructed.
 * Editing any rule disables the Process button until Preview runs again.
 */
using AutoGrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ImageMagick;
using Drawing = System.Drawing;
using Newtonsoft.Json;
using Serilog;
using Alphaleonis.Win32.Filesystem;
using Melratra.Properties;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DriveInfo = Alphaleonis.Win32.Filesystem.DriveInfo;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Application = System.Windows.Forms.Application; // Use AF versions, no need for .Replace("path", @"\\?\path") when using long folder paths

namespace Melratra
{
    public partial class FileProcessorUserControl : UserControl
    {
        public delegate void PopupResponse(ObservableCollection<cListEntry> collection);

        /// <summary>
        /// Lock shared with WPF collection synchronization, so the worker thread's removals from
        /// FileCollection and the grid's reads of it never overlap; being static, it is shared by
        /// every instance of the control.
        /// </summary>
        public static object FLock = new object();

        /// <summary>
        /// Set by InitialCheck, and true only when Magick.NET could list its formats; AddFiles
        /// ignores new files while it is false.
        /// </summary>
        public bool isInitalized;

        /// <summary>
        /// Default collection view over FileCollection, fetched again on every AddFiles call.
        /// </summary>
        public ICollectionView ItemCollectionView;

        /// <summary>
        /// Single worker created by bw_Init; AddFiles refuses new files while it is busy, because
        /// DoWork walks FileCollection by index.
        /// </summary>
        private BackgroundWorker bw;

        /// <summary>
        /// Items shown in the grid; each entry carries its source path, the computed new name, the
        /// operation, the per-entry settings and the result status.
        /// </summary>
        public ObservableCollection<cListEntry> FileCollection = new ObservableCollection<cListEntry>();

        public event PopupResponse response;

        /// <summary>
        /// Item1 is the operation key ("rename", "script" or an ImageMagick format name) and Item2
        /// is the label shown to the user; JobType always holds one of these tuples.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> FileOperationsCollection { get; set; } =
            new ObservableCollection<Tuple<string, string>>();

        /// <summary>
        /// Presets found in the resource folder, listed by last write time; files whose name
        /// contains "lastused" are left out.
        /// </summary>
        public ObservableCollection<PresetItem> PresetsCollection { get; set; } = new ObservableCollection<PresetItem>();

        /// <summary>
        /// Next ID to hand out. It keeps counting across AddFiles calls and is not reset by
        /// ClearBtn.
        /// </summary>
        private int _addNumber = 1;

        // Resize settings
        public List<FilterType> ResizeFilterTypeList = new List<FilterType>();
        /// <summary>
        /// Filled from the Magick.NET enums in the constructor and bound to their combo boxes.
        /// </summary>
        public List<PixelInterpolateMethod> PixelInterpolateMethodList = new List<PixelInterpolateMethod>();

        // Color profile list
        public List<Tuple<ColorProfile, string>> ColorProfileList = new List<Tuple<ColorProfile, string>>();

        public bool CMDRedirect { get; set; }

        /// <summary>
        /// Path of the cache folder under the temp directory; it stays empty unless the folder
        /// could be found or created.
        /// </summary>
        public string CacheDir = "";

        /// <summary>
        /// Name last used or selected for a preset, offered as the default text in the save dialog.
        /// </summary>
        private string lastname = "";

        /// <summary>
        /// Setup order matters: the cache folder has to exist before Magick.NET is pointed at it,
        /// and InitialCheck has to succeed before PopulateFileOperationsCollection reads the
        /// supported formats. Each early return skips the rest of setup, so the worker, the job
        /// objects and the lists stay unset.
        /// </summary>
        public FileProcessorUserControl()
        {
            InitializeComponent();
            // Hides the button that toggles between the two pane layouts in test_Click.
            this.test.Visibility = Visibility.Collapsed;
            try
            {
                // Builds the path of a "Cache" folder under the user's temp directory.
                var cacheDir = Alphaleonis.Win32.Filesystem.Path.Combine(new[]
                {
                    Alphaleonis.Win32.Filesystem.Path.GetTempPath("Cache")
                });

                try
                {
                    if (!cHelperFiles.DirectoryExists(cacheDir))
                    {
                        Directory.CreateDirectory(cacheDir);
                    }

                    // Assigned only after the folder is known to exist, so CacheDir is either
                    // usable or empty.
                    this.CacheDir = cacheDir;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "System does not allow access to " + cacheDir +
                        ". The File Automator part of the program will not work. If you need the File Processor component try installing portable version of this program from vendor.example" +
                        Environment.NewLine + "The exact error is:" + Environment.NewLine +
                        ex.Message.ToString().TrimEnd('\r', '\n'));
                    Telemetry.TrackException(ex);
                    return;
                }

                // InitialCheck loads the native ImageMagick library by querying its formats; when
                // that fails, the grid is disabled and the user is offered a download page in the
                // browser.
                if (!InitialCheck())
                {
                    this.FileProcessorGrid.IsEnabled = false;
                    var message =
                        "This module offers additional features like image conversions and resizing but it requires Visual Studio 2015 C++ Redistributables for it to function. Please install them directly from microsoft site if you need this functionality, otherwise disregard this message. Open Microsoft.com site now?";
                    MessageBoxResult m = MessageBox.Show(message, "Component needed", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (m == MessageBoxResult.Yes)
                    {
                        try
                        {
                            Process.Start("https://www.microsoft.com/en-us/download/details.aspx?id=48145");
                        }
                        catch
                        {
                            MessageBox.Show("Could not launch web browser. Please search manually for \"vs2015 redistributables\"");
                        }
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an issue initializing this. Please send the screenshot of error message and what were you trying to do when this happened. support@vendor.example" + Environment.NewLine + ex.Message.ToString());
                Telemetry.TrackException(ex);
                return;
            }

            try
            {
                // ImageMagick writes its own temporary files into the cache folder; if that is
                // refused, the whole control is disabled.
                MagickNET.SetTempDirectory(this.CacheDir);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "System does not allow access to " + this.CacheDir +
                    ". The File Automator part of the program will now work. Make sure there is no security software not blocking this program." +
                    Environment.NewLine + "The exact error is:" + Environment.NewLine +
                    ex.Message.ToString().TrimEnd('\r', '\n'));
                Telemetry.TrackException(ex);
                this.IsEnabled = false;
                return;
            }

            // Pre-Initial stuff

            this.PanelMoreImageOptions.Visibility = Visibility.Collapsed;
            // Fresh job objects, so preview and preset loading have instances to work on even when
            // no preset exists yet.
            this.FPJobImageProc = new FPJobImageProc();
            this.FPJobRename = new FPJobRename();
            this.FPJobScript = new FPJobScript();

            // Initialize file operations list
            this.PopulateFileOperationsCollection();

            // Initialize resize mode
            this.ResizeModeCombo.SelectedIndex = 0;

            // Initialize resize filter type list
            this.PopulateResizeFilterTypeList();
            // The combo sources are bound in code, because the lists are plain fields filled just
            // above.
            this.ResizeFilterTypeCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = this.ResizeFilterTypeList });
            this.ResizeFilterTypeCombo.SelectedIndex = 0;

            // Initialize pixel interpolate method list
            this.PopulatePixelInterpolateMethodList();
            this.PixelInterpolateMethodCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = this.PixelInterpolateMethodList });
            this.PixelInterpolateMethodCombo.SelectedIndex = 0;

            // Initialize color profile list
            this.PopulateColorProfileList();
            this.ColorProfileCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = this.ColorProfileList });
            this.ColorProfileCombo.SelectedIndex = 0;

            // Initialize the background worker for tasks
            this.bw_Init();

            // Reset here and cleared before each check pass; it holds the full destination paths
            // claimed during one preview.
            FileProcessorUserControl.NewNameCollection = new Dictionary<string, bool>();

            // Default command line; $SourceFile and $DestinationFile are filled per entry by
            // ParseRuleScript.
            this.FPJobScript.script =
                "ffmpeg -i \"$SourceFile\" -acodec libfaac -b:a 128k -vcodec mpeg4 -b:v 1200k -flags +aic+mv4 \"$DestinationFile\"";
            // The tooltip lists the placeholders that ParseRuleScript understands.
            this.RunScriptTXT.ToolTip = "$SourceFile - " + ResourcesFileAutomator.SourceFile + " \n$SourceDir - " +
                                        ResourcesFileAutomator.SourceDir + " \n$DestinationFile - " +
                                        ResourcesFileAutomator.DestinationFile + " \n$DestinationDir - " +
                                        ResourcesFileAutomator.DestinationDir +
                                        "\n$SourceFileName, $SourceFileExt, $DestinationFileName";

            // Default file rule: "~" is the current name and "##" becomes a two-digit sequence
            // number when AddNumbers is on, so "photo" with starting number 1 becomes "photo
            // (01)".
            this.FPJobRename.RulesFileName.Add(new RenameRuleData(true, RuleTypes.Simple, "~ (##)"));

            // Load the last used preset and pick a default job type
            PopulatePresetCollection(true);
            // No last-used preset was loaded, or loading it failed, so the rename job is picked;
            // setting JobType fires OnJobTypeChanged, which runs Preview.
            if (JobType == null)
            {
                var op = FileOperationsCollection.Where(a => a.Item1 == "rename").FirstOrDefault();
                if (op != null)
                {
                    JobType = op;
                }
            }
        }

        /// <summary>
        /// Appends one entry per path with an increasing ID, optionally switches the job type,
        /// rebinds the grid and, on request, previews. The operation stored on each entry is
        /// replaced by the job type on the next preview.
        /// </summary>
        public void AddFiles(List<string> list, string operation = "", bool preview = false)
        {
            // Nothing is added when the ImageMagick check failed in the constructor.
            if (!isInitalized)
            {
                return;
            }
            // Adding items while the worker runs would shift the indexes that DoWork walks
            // through.
            if (this.bw.IsBusy)
            {
                MessageBox.Show(ResourcesFileAutomator.DLG_Busy);
                return;
            }

            if (!string.IsNullOrEmpty(operation))
            {
                // Changing JobType here already runs Preview, but before the new files are added;
                // the preview flag covers them.
                var op = FileOperationsCollection.Where(a => a.Item1 == operation).FirstOrDefault();
                if (op != null)
                {
                    JobType = op;
                }
            }

            // IDs continue from the previous call: adding three files and then two gives IDs 1 to
            // 3 and then 4 and 5.
            foreach (string item in list)
            {
                cListEntry entry = new cListEntry(item);
                entry.Operation = operation;
                this.FileCollection.Add(entry);
                entry.ID = this._addNumber;
                this._addNumber++;
            }

            // Lets the grid read FileCollection while DoWork removes finished items under the same
            // FLock.
            BindingOperations.EnableCollectionSynchronization(FileCollection, FLock);
            DG.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = FileCollection });
            ItemCollectionView = CollectionViewSource.GetDefaultView(FileCollection);
            if (preview)
            {
                Preview();
            }
        }

        private void BatchFileName_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BatchFolderBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BatchFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Reorders file-name rules by drag and drop; a rule dragged in from the folder list is
        /// rejected. The target index is taken before the source is removed, so for [A,B,C],
        /// dropping A on C gives [B,C,A] and dropping C on A gives [C,A,B].
        /// </summary>
        private void LBRules_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(RenameRuleData)))
            {
                return;
            }

            ListBox listBox = sender as ListBox;
            RenameRuleData source = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;
            if (!source.FileRule)
            {
                return;
            }

            RenameRuleData target = GetObjectDataFromPoint(listBox, e.GetPosition(listBox)) as RenameRuleData;
            if (source != null && target != null)
            {
                int targetIndex = this.FPJobRename.RulesFileName.IndexOf(target);
                this.FPJobRename.RulesFileName.Remove(source);

                this.FPJobRename.RulesFileName.Insert(targetIndex, source);

                LBRules.SelectedItem = source;
            }

            // The rule order changed, so the user must preview again before processing.
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Same reordering as LBRules_Drop, but for folder-name rules; file-name rules are rejected
        /// here.
        /// </summary>
        private void LBRulesFolder_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(RenameRuleData)))
            {
                return;
            }

            ListBox listBox = sender as ListBox;
            RenameRuleData source = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;
            if (source.FileRule)
            {
                return;
            }

            RenameRuleData target = GetObjectDataFromPoint(listBox, e.GetPosition(listBox)) as RenameRuleData;
            if (source != null && target != null)
            {
                int targetIndex = this.FPJobRename.RulesFolderName.IndexOf(target);
                this.FPJobRename.RulesFolderName.Remove(source);

                this.FPJobRename.RulesFolderName.Insert(targetIndex, source);

                LBRulesFolder.SelectedItem = source;
            }

            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Starts a drag only when the press lands within 25 pixels of the item's left edge and not
        /// on a button, so the text boxes and buttons inside a rule still receive normal clicks.
        /// </summary>
        private void LBRules_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
            {
                return;
            }

            if (Mouse.GetPosition(item).X > 25)
            {
                return;
            }

            Button b = cHelper.FindAncestor<Button>((DependencyObject)e.OriginalSource);
            if (b != null)
            {
                return;
            }

            ListBox listBox = sender as ListBox;
            try
            {
                RenameRuleData data = GetObjectDataFromPoint(listBox, e.GetPosition(listBox)) as RenameRuleData;
                if (data != null)
                {
                    DragDrop.DoDragDrop(listBox, data, DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message.ToString().TrimEnd('\r', '\n');
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Hit-tests the point and walks up the visual tree until an element is recognised as an
        /// item container, then returns that item's data; it returns null when the walk reaches the
        /// list box itself or nothing is hit.
        /// </summary>
        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    // ItemFromContainer returns UnsetValue for any element that is not an item
                    // container, which keeps the loop climbing.
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = System.Windows.Media.VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    if (element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }

            return null;
        }

        private void RulesAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new Simple rule "~" returns the current name unchanged until the user edits it.
            this.FPJobRename.RulesFileName.Add(new RenameRuleData(true, RuleTypes.Simple, "~"));
            ProcessBtn.IsEnabled = false;
        }

        private void RulesFolderAdd_Click(object sender, RoutedEventArgs e)
        {
            this.FPJobRename.RulesFolderName.Add(new RenameRuleData(false, RuleTypes.Simple, "~"));
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// The button's DataContext is the rule it belongs to; FileRule decides which of the two
        /// lists the rule is removed from.
        /// </summary>
        private void RuleDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button.DataContext.GetType() != typeof(RenameRuleData))
            {
                return;
            }

            RenameRuleData data = (RenameRuleData)button.DataContext;
            if (data == null)
            {
                return;
            }

            if (data.FileRule)
            {
                this.FPJobRename.RulesFileName.Remove(data);
            }
            else
            {
                this.FPJobRename.RulesFolderName.Remove(data);
            }

            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Checks only that the counts of [ and ], and of ( and ), are equal, not their order:
        /// "a(b" fails and "][" passes. It only chooses which hint a regex error shows.
        /// </summary>
        private bool AreAllBracketsClosed(string str)
        {
            return str.Count(f => f == '[') == str.Count(f => f == ']') && str.Count(f => f == '(') == str.Count(f => f == ')');
        }

        /// <summary>
        /// Trimmed text of the last rule error. ProcessRule compares against it so that the same
        /// failure, repeated for every file in one preview, shows one dialog and sends one
        /// telemetry report; Preview empties it at the start.
        /// </summary>
        private string lastExceptionMessage = string.Empty;

        /// <summary>
        /// Applies one rule to name1 and returns the new name. Any failure returns the input name
        /// unchanged and appends the error to the entry's Message, so the remaining rules still run
        /// on the last good name.
        /// </summary>
        private string ProcessRule(cListEntry entry, RenameRuleData rule, string name1)
        {
            try
            {
                if (rule.RuleType == RuleTypes.ReplaceRegex)
                {
                    RegexOptions regexOptions = RegexOptions.None;
                    if (rule.IgnoreCase)
                    {
                        regexOptions = RegexOptions.IgnoreCase;
                    }

                    try
                    {
                        // Regex.Replace with the user's pattern; an invalid pattern throws and
                        // ends in the general catch below.
                        name1 = Regex.Replace(name1, rule.Pattern, rule.Replacement, regexOptions);
                        return name1;
                    }
                    catch (NullReferenceException nre)
                    {
                        // A null pattern or replacement leaves the name unchanged and records a
                        // marker, without any dialog or entry message.
                        this.lastExceptionMessage = "NRE";
                        return name1;
                    }
                    catch (ArgumentNullException ane)
                    {
                        this.lastExceptionMessage = "NRE";
                        return name1;
                    }
                    catch (Exception ex)
                    {
                        string name2 = ex.TrimException();
                        if (this.lastExceptionMessage != name2)
                        {
                            // Unbalanced brackets are the usual cause, so the hint explains
                            // escaping; SimpleMessageBox renders the <b> and <br/> markup in the
                            // text.
                            if (!string.IsNullOrEmpty(rule.Pattern) && !AreAllBracketsClosed(rule.Pattern))
                            {
                                string message =
                                    "Invalid RegEx expression!<br/>In RegEx, brackets <b>() []</b> and <b>*-.</b> are part of syntax. You have to escape them by adding \\ symbol in front of each if you intend to match them as filename characters.<br/>Maybe the other <b>" +
                                    ResourcesFileAutomator.RuleReplace +
                                    "</b> rule is more suitable than RegEx in this situation?<br/>The RegEx reported error is:<br/>" +
                                    ex.Message;
                                SimpleMessageBox dlg = new SimpleMessageBox(message, MessageBoxButton.OK, null);
                                dlg.ShowDialog();
                            }
                            else if (name2.Contains("x,y"))
                            {
                                string message =
                                    "This doesn't look like a RegEx pattern<br/>Maybe the other <b>" +
                                    ResourcesFileAutomator.RuleReplace + "</b> rule is more suitable than RegEx in this situation?";
                                SimpleMessageBox dlg = new SimpleMessageBox(message, MessageBoxButton.OK, null);
                                dlg.ShowDialog();
                            }

                            // An error whose text contains "x,y" gets its own hint and is not
                            // reported to telemetry.
                            if (!name2.Contains("x,y"))
                            {
                                Telemetry.TrackException(ex);
                            }
                        }

                        this.lastExceptionMessage = name2;
                        // Line breaks are flattened so the error shows on one line in the grid.
                        entry.Message += ex.Message.Replace("\n", " ").Replace("\r", " ");
                        return name1;
                    }
                }
                
                if (rule.RuleType == RuleTypes.Replace)
                {
                    // An empty pattern is skipped because string.Replace throws on an empty old
                    // value.
                    if (!string.IsNullOrEmpty(rule.Pattern))
                    {
                        name1 = name1.Replace(rule.Pattern, rule.Replacement);
                    }
                }
                else if (rule.RuleType == RuleTypes.Simple)
                {
                    name1 = ParseRuleSimple(entry, name1, rule);
                }
                else if (rule.RuleType == RuleTypes.MP3)
                {
                    name1 = ParseRuleMP3(entry, name1, rule);
                }
                else if (rule.RuleType == RuleTypes.Image)
                {
                    name1 = ParseRuleImage(entry, name1, rule);
                }
                else if (rule.RuleType == RuleTypes.Video)
                {
                    name1 = ParseRuleVideo(entry, name1, rule);
                }
                else if (rule.RuleType == RuleTypes.Document)
                {
                    name1 = ParseRuleDocument(entry, name1, rule);
                }
            }
            catch (Exception ex)
            {
                // Failures in the metadata-based rules end here; telemetry is sent only when the
                // message differs from the previous one.
                string exMessage = ex.TrimException();
                if (this.lastExceptionMessage != exMessage)
                {
                    Telemetry.TrackException(ex);
                }
                this.lastExceptionMessage = exMessage;
                entry.Message += ex.TrimException();
            }
            return name1;
        }

        private void FileOperationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Preview();
        }

        private void PreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
            Keyboard.Focus(this.dummytextbox);
            Preview();
        }

        /// <summary>
        /// Recomputes every entry's new name, folder and operation from the current rules, then
        /// validates all entries. It runs on the UI thread because it reads and writes bound
        /// controls and the grid's items.
        /// </summary>
        internal void Preview()
        {
            DispatcherHelper.RunOnMainThread(
                () =>
                {
                    #region pro

                    // Script jobs require the pro version
                    if (!Settings.Default.IsPro)
                    {
                        // Without a job type there is nothing to preview.
                        if (JobType == null)
                        {
                            return;
                        }
                        string type = JobType.Item1.ToLower();
                        if (type == "script")
                        {
                            SimpleMessageBox dlg = new SimpleMessageBox(Properties.Resources.DLG_YN_FeatureRequiresProVersion, MessageBoxButton.YesNo, "");
                            var res = dlg.ShowDialog();
                            if (res == true)
                            {
                                // Store releases open the store window, other releases the license
                                // window.
                                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree ||
                                    MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
                                {
                                    WindowStore dlgx = new WindowStore();
                                    dlgx.ShowDialog();
                                }
                                else
                                {
                                    WindowLicense buy = new WindowLicense();
                                    buy.Show();
                                }
                            }
                            return;
                        }
                    }

                    #endregion

                    try
                    {
                        lastExceptionMessage = "";
                        PreviewFolderOperations();
                        PreviewFileOperations();
                        // Cleared before CheckEntries, because CheckName records each destination
                        // path in it to find duplicates within this one pass.
                        NewNameCollection.Clear();
                        CheckEntries();
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                        MessageBox.Show(
                            "There was an error processing this operation. Please report what was the combination of rules that resulted in this issue. support@vendor.example");
                    }

                    // Re-enabled after every preview, even a failed one, because rule edits
                    // disable it.
                    ProcessBtn.IsEnabled = true;
                });
        }

        /// <summary>
        /// Folder rules start from an empty string, so FolderTo is whatever the active folder rules
        /// build, for example a Simple rule "$CurrentPath" gives the source folder. With no active
        /// folder rule it stays "". Entries are taken in the grid's displayed order.
        /// </summary>
        private void PreviewFolderOperations()
        {
            foreach (var center in DG.Items)
            {
                var entry = center as cListEntry;
                if (entry == null)
                {
                    continue;
                }

                entry.Message = string.Empty;
                string name0 = "";
                foreach (RenameRuleData rule in this.FPJobRename.RulesFolderName)
                {
                    if (rule.IsActive)
                    {
                        name0 = this.ProcessRule(entry, rule, name0);
                    }
                }
                entry.FolderTo = name0;
            }
        }

        /// <summary>
        /// Builds the new file name for each entry from its name without extension, through the
        /// active file rules, numbering and casing, and then the extension or format required by
        /// the job type. It also stores the per-entry settings that the worker uses later.
        /// </summary>
        private void PreviewFileOperations()
        {
            if (this.FPJobRename == null)
            {
                var count = DG.Items.Count;
                string a = count.ToString();
                Telemetry.TrackException(new Exception(a + " items, FPJobRename is null"));
                MessageBox.Show("Rename job is empty. Please report how this happened. If possible, please save this as a preset and set that preset file from Settings\\Resources\\FileAutomator\\");
                return;
            }


            // Local counter, so the stored starting number is not changed; it keeps counting
            // across entries in grid order.
            int startingNumber = this.FPJobRename.StartingNumber;
            foreach (var center in DG.Items)
            {
                var entry = center as cListEntry;
                if (entry == null)
                {
                    continue;
                }

                entry.Message = string.Empty;
                string name0 = entry.FileNameWithoutExtension;
                foreach (RenameRuleData rule in this.FPJobRename.RulesFileName)
                {
                    if (rule.IsActive)
                    {
                        name0 = this.ProcessRule(entry, rule, name0);
                    }
                }
                // Each run of # is formatted with as many digits as the run is long: "IMG_###"
                // with starting number 7 gives "IMG_007", and the next entry gets "IMG_008". The
                // format pads but never truncates, so "#" with 123 gives "123".
                if (this.FPJobRename.AddNumbers)
                {
                    int num = name0.IndexOf("#");
                    if (num != -1)
                    {
                        foreach (Match match in new Regex("#+").Matches(name0))
                        {
                            if (match.Length > 0)
                            {
                                string input = name0;
                                string pattern = "#+";
                                string format = "D" + match.Length;
                                name0 = Regex.Replace(input, pattern, startingNumber.ToString(format));
                                ++startingNumber;
                            }
                        }
                    }
                }
                // Casing applies to the name body only; the extension is handled separately below.
                switch (this.FPJobRename.FileNameCase)
                {
                    case Casings.Uppercase:
                        name0 = name0.ToUpperInvariant();
                        break;

                    case Casings.Lowercase:
                        name0 = name0.ToLowerInvariant();
                        break;
                }
                // Rename keeps the original extension, with its own casing option, unless an
                // extension is forced; a forced "txt" gets a leading dot and becomes ".txt".
                if (JobType.Item1 == "rename")
                {
                    string name1 = entry.Extension;
                    if (!string.IsNullOrEmpty(this.FPJobRename.ForcedExtension))
                    {
                        name1 = this.FPJobRename.ForcedExtension;
                        if (!name1.StartsWith("."))
                        {
                            name1 = "." + name1;
                        }
                    }
                    else
                    {
                        switch (this.FPJobRename.ExtensionCase)
                        {
                            case Casings.Uppercase:
                                name1 = name1.ToUpperInvariant();
                                break;

                            case Casings.Lowercase:
                                name1 = name1.ToLowerInvariant();
                                break;
                        }
                    }
                    entry.FileNameNew = name0 + name1;
                }
                else if (JobType.Item1 == "script")
                {
                    // For scripts the new name gets no extension unless one is forced; the script
                    // is then filled for this entry and shown as its message.
                    if (!string.IsNullOrEmpty(this.FPJobRename.ForcedExtension))
                    {
                        if (this.FPJobRename.ForcedExtension.StartsWith("."))
                        {
                            entry.FileNameNew = name0 + this.FPJobRename.ForcedExtension;
                        }
                        else
                        {
                            entry.FileNameNew = name0 + "." + this.FPJobRename.ForcedExtension;
                        }
                    }
                    else
                    {
                        entry.FileNameNew = name0;
                    }

                    var script = ParseRuleScript(entry, this.FPJobScript.script);
                    entry.OperationSettings = script;
                    entry.Message = ResourcesFileAutomator.MSG_RunScript + ": " + script;
                }
                else
                {
                    // Image conversion: the format key goes into the image job, and every entry's
                    // OperationSettings points to that one FPJobImageProc instance returned by
                    // UpdateFPJobImageProc.
                    this.FPJobImageProc.Format = JobType.Item1;

                    entry.OperationSettings = this.UpdateFPJobImageProc(this.FPJobImageProc);

                    if (!string.IsNullOrEmpty(this.FPJobRename.ForcedExtension))
                    {
                        if (this.FPJobRename.ForcedExtension.StartsWith("."))
                        {
                            entry.FileNameNew = name0 + this.FPJobRename.ForcedExtension;
                        }
                        else
                        {
                            entry.FileNameNew = name0 + "." + this.FPJobRename.ForcedExtension;
                        }
                    }
                    else
                    {
                        // Without a forced extension the format key becomes the extension, upper
                        // case only when the file-name case is Uppercase: "photo" converted with
                        // Jpg gives "photo.jpg".
                        switch (this.FPJobRename.FileNameCase)
                        {
                            case Casings.Uppercase:
                                entry.FileNameNew = name0 + "." + JobType.Item1.ToUpperInvariant();
                                break;
                            default:
                                entry.FileNameNew = name0 + "." + JobType.Item1.ToLowerInvariant();
                                break;
                        }
                    }
                }
                // Every previewed entry takes the job type as its operation; IsOK returns to null,
                // meaning not processed yet.
                entry.Operation = JobType.Item1;
                entry.OperationText = JobType.Item2;
                entry.IsOK = null;
            }
        }

        /// <summary>
        /// Marks each entry ready or not and shows the number of entries that are not ready.
        /// CheckOperation runs only when CheckName passes, and it walks FileCollection rather than
        /// the grid view.
        /// </summary>
        private void CheckEntries()
        {
            int badItemsCount = 0;
            foreach (cListEntry entry in this.FileCollection)
            {
                entry.IsReady = this.CheckName(entry) && this.CheckOperation(entry);
                if (!entry.IsReady)
                {
                    badItemsCount++;
                }
            }

            // Show the number of entries that are not ready
            HeaderReady.Text =
                badItemsCount.ToString();
        }

        /// <summary>
        /// Destination paths already claimed in the current check pass; static, so it is shared by
        /// every instance.
        /// </summary>
        public static Dictionary<string, bool> NewNameCollection { get; set; }

        /// <summary>
        /// Decides whether an entry's new name can be used and sets a message when it cannot. The
        /// checks run in order: a regex error marker, invalid folder characters, invalid file
        /// characters (replaced when that option is on), an existing target, and finally a
        /// duplicate within the batch. Only names that pass are recorded in NewNameCollection.
        /// </summary>
        private bool CheckName(cListEntry entry)
        {
            if (entry.FileNameNew.Contains("REGEX Error"))
            {
                return false;
            }

            if (!entry.IsFolderToValid())
            {
                entry.Message = ResourcesFileAutomator.MSG_FolderNameInvalidCharacters;
                return false;
            }

            if (!entry.IsFileNameNewValid())
            {
                if (ReplaceInvalidCharactersActiveCheckbox.IsChecked.Value)
                {
                    foreach (char ch in System.IO.Path.GetInvalidFileNameChars())
                    {
                        try
                        {
                            // Each invalid character is swapped for the user's replacement text,
                            // and the name is then checked again.
                            entry.FileNameNew = entry.FileNameNew.Replace(ch.ToString(), this.FPJobRename.ReplacementChar);
                        }
                        catch
                        {
                        }
                    }

                    if (!entry.IsFileNameNewValid())
                    {
                        entry.Message = ResourcesFileAutomator.MSG_FileNameInvalidCharacters;
                        return false;
                    }
                }
                else
                {
                    entry.Message = ResourcesFileAutomator.MSG_FileNameInvalidCharacters;
                    return false;
                }
            }

            if (entry.FileNameNewExists)
            {
                if (entry.Operation == "rename")
                {
                    // Renaming a file to its own name counts as not ready and shows the same-name
                    // message.
                    if (entry.FileName == entry.FileNameNew)
                    {
                        entry.Message = ResourcesFileAutomator.MSG_SameName;
                    }
                    else
                    {
                        if (entry.FileName.Equals(entry.FileNameNew, StringComparison.InvariantCultureIgnoreCase))
                        {
                            //firstcopystep.exe -> FIRSTCOPYSTEP.EXE
                            return true;
                        }

                        entry.Message = ResourcesFileAutomator.MSG_FileNameConflict;
                    }
                    return false;
                }
                entry.Message = ResourcesFileAutomator.MSG_FileNameConflict;
                return false;
            }
            // Another entry in this pass already targets the same full path.
            if (NewNameCollection.ContainsKey(entry.FullPathNew))
            {
                entry.Message = ResourcesFileAutomator.MSG_FileNameConflict2;
                return false;
            }
            NewNameCollection.Add(entry.FullPathNew, true);

            return true;
        }

        /// <summary>
        /// Rename and script accept any file; image jobs need a source that ImageMagick can read.
        /// Otherwise the new name is cleared, which makes bw_ProcessImage skip the entry.
        /// </summary>
        private bool CheckOperation(cListEntry entry)
        {
            if (JobType.Item1 == "rename")
            {
                return true;
            }
            if (JobType.Item1 == "script")
            {
                return true;
            }
            if (FileProcessorUserControl.IsMagickSupportedFormat(entry.Extension))
            {
                return true;
            }
            entry.FileNameNew = "";
            entry.Message = ResourcesFileAutomator.MSG_NotImage;
            return false;
        }

        /// <summary>
        /// Fills a Simple rule expression: "*" is the original name without extension, "~" the name
        /// produced by earlier rules, $CurrentPath the source folder, and $Y $M $D $H $m $s the
        /// entry's date parts. Month, day, minute and second are padded to two digits, hour is not:
        /// month 3 gives "03", hour 7 gives "7".
        /// </summary>
        private string ParseRuleSimple(cListEntry entry, string currentName, RenameRuleData rule)
        {
            if (string.IsNullOrEmpty(rule.Expression))
            {
                return currentName;
            }

            string result = rule.Expression.Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName).Replace(@"$CurrentPath", entry.FolderFrom)
                .Replace("$M", entry.dateTime.Month.ToString("D2")).Replace("$D", entry.dateTime.Day.ToString("D2"))
                .Replace("$Y", entry.dateTime.Year.ToString()).Replace("$H", entry.dateTime.Hour.ToString())
                .Replace("$m", entry.dateTime.Minute.ToString("D2")).Replace("$s", entry.dateTime.Second.ToString("D2"));

            // Numbered tokens are replaced from $P4 down to $P0, and the bare $P last, so "$P1" is
            // not consumed as "$P" followed by "1".
            if (result.Contains("$P"))
            {
                if (result.Contains("$P4"))
                {
                    result = result.Replace("$P4", GetParentXName(entry.FullPath, 4));
                }
                if (result.Contains("$P3"))
                {
                    result = result.Replace("$P3", GetParentXName(entry.FullPath, 3));
                }
                if (result.Contains("$P2"))
                {
                    result = result.Replace("$P2", GetParentXName(entry.FullPath, 2));
                }
                if (result.Contains("$P1"))
                {
                    result = result.Replace("$P1", GetParentXName(entry.FullPath, 1));
                }
                if (result.Contains("$P0"))
                {
                    result = result.Replace("$P0", GetParentXName(entry.FullPath, 0));
                }
                if (result.Contains("$P"))
                {
                    result = result.Replace("$P", GetParentXName(entry.FullPath, 0));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the folder name the given number of levels above the file: for
        /// C:\a\b\c\file.jpg, 0 gives "c" and 1 gives "b". The loop takes parent+1 directory steps;
        /// going past the root gives a null path and an empty result.
        /// </summary>
        private string GetParentXName(string path, int parent)
        {
            int count = parent;
            while (count >= 0 && !string.IsNullOrEmpty(path))
            {
                path = Path.GetDirectoryName(path);
                count--;
            }
            if (!string.IsNullOrEmpty(path))
            {
                return Path.GetFileName(path);
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills MP3 tag tokens. A file without a readable song title keeps the current name, or
        /// its original name when the current name is blank, as it is when folder rules start from
        /// "".
        /// </summary>
        private string ParseRuleMP3(cListEntry entry, string currentName, RenameRuleData rule)
        {
            if (string.IsNullOrEmpty(rule.Expression))
            {
                return currentName;
            }

            cMetadataMP3 meta = UtilMetadataMP3.GetMeta(entry.FullPath);
            if (meta == null || string.IsNullOrWhiteSpace(meta.Song))
            {
                if (string.IsNullOrWhiteSpace(currentName))
                {
                    return entry.FileNameWithoutExtension;
                }
                return currentName;
            }

            string result = rule.Expression.Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName).Replace(@"$CurrentPath", entry.FolderFrom)
                .Replace("$Artist", meta.Artist).Replace("$Album", meta.Album).Replace("$Song", meta.Song).Replace(
                    "$Year", meta.Year).Replace("$Bitrate", meta.Bitrate).Replace("$Length", meta.Length)
                .Replace("$Track", meta.Number);

            return result;
        }

        /// <summary>
        /// Fills image metadata tokens, falling back like the MP3 rule when no valid metadata is
        /// found. $H is the 24-hour hour and $h the 12-hour one. $DateTaken is replaced before $D
        /// and $mm before $m, so the shorter tokens do not split the longer ones.
        /// </summary>
        private string ParseRuleImage(cListEntry entry, string currentName, RenameRuleData rule)
        {
            if (string.IsNullOrEmpty(rule.Expression))
            {
                return currentName;
            }

            cMetadataImage meta = UtilMetadata.GetMeta(entry.FullPath);
            if (meta == null || !meta.isValid)
            {
                if (string.IsNullOrWhiteSpace(currentName))
                {
                    return entry.FileNameWithoutExtension;
                }

                return currentName;
            }

            string hr12 = meta.DateTaken.ToString("hh");
            string hr24 = meta.DateTaken.ToString("HH");
            string min = meta.DateTaken.ToString("mm");
            string sec = meta.DateTaken.ToString("ss");

            string result = rule.Expression.Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName).Replace(@"$CurrentPath", entry.FolderFrom)
                .Replace("$Resolution", meta.resolution).Replace("$Color", meta.colorSpace).Replace("$DPI", meta.DPI)
                .Replace("$mm", meta.mm).Replace("$Shutter", meta.Shutter).Replace("$F", meta.F)
                .Replace("$ISO", meta.ISO)
                .Replace("$DateTaken", meta.DateTaken.ToShortDateString().Replace('/', '-')).Replace("$M",
                    meta.DateTaken.Month.ToString("D2")).Replace("$D", meta.DateTaken.Day.ToString("D2"))
                .Replace("$Y", meta.DateTaken.Year.ToString()).Replace("$H", hr24).Replace("$h", hr12)
                .Replace("$m", min).Replace("$s", sec);

            return result;
        }

        /// <summary>
        /// Fills video metadata tokens; a file with no length value is treated as having no
        /// metadata.
        /// </summary>
        private string ParseRuleVideo(cListEntry entry, string currentName, RenameRuleData rule)
        {
            if (string.IsNullOrEmpty(rule.Expression))
            {
                return currentName;
            }

            cMetadataVideo meta = UtilMetadataVideo.GetMeta(entry.FullPath);
            if (meta == null || string.IsNullOrWhiteSpace(meta.Length))
            {
                if (string.IsNullOrWhiteSpace(currentName))
                {
                    return entry.FileNameWithoutExtension;
                }
                return currentName;
            }

            string result = rule.Expression.Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName).Replace(@"$CurrentPath", entry.FolderFrom)
                .Replace("$Resolution", meta.Resolution).Replace("$Bitrate", meta.Bitrate)
                .Replace("$FourCC", meta.FourCC).Replace("$Framerate", meta.Framerate)
                .Replace("$Length", meta.Length);

            return result;
        }

        /// <summary>
        /// Fills document metadata tokens; a file with no page count is treated as having no
        /// metadata.
        /// </summary>
        private string ParseRuleDocument(cListEntry entry, string currentName, RenameRuleData rule)
        {
            if (string.IsNullOrEmpty(rule.Expression))
            {
                return currentName;
            }

            cMetadataDocument meta = UtilMetadataDocument.GetMeta(entry.FullPath);
            if (meta == null || string.IsNullOrWhiteSpace(meta.Pages))
            {
                if (string.IsNullOrWhiteSpace(currentName))
                {
                    return entry.FileNameWithoutExtension;
                }
                return currentName;
            }

            string result = rule.Expression.Replace("*", entry.FileNameWithoutExtension)
                .Replace("~", currentName).Replace(@"$CurrentPath", entry.FolderFrom)
                .Replace("$Author", meta.Author).Replace("$Characters", meta.Characters).Replace("$Pages", meta.Pages);

            return result;
        }

        /// <summary>
        /// Fills the script's placeholders for one entry. Longer tokens are replaced before their
        /// prefixes ($SourceFileName and $SourceFileExt before $SourceFile, $DestinationFileName
        /// before $DestinationFile, the Dir and Folder Name tokens before the plain ones), so
        /// "$SourceFileName" is not read as $SourceFile followed by "Name".
        /// </summary>
        private string ParseRuleScript(cListEntry entry, string script)
        {
            var result = script
                .Replace("$SourceFileName", entry.FileName)
                .Replace("$SourceFileExt", entry.Extension)
                .Replace("$SourceFile", entry.FullPath)
                .Replace("$SourceDir", entry.FolderFrom)
                .Replace("$SourceFolder", entry.FolderFrom)
                .Replace("$DestinationFileName", Path.GetFileName(entry.FullPathNew))
                .Replace("$DestinationFile", entry.FullPathNew)
                .Replace("$DestinationDirName", Path.GetFileName(entry.FolderTo))
                .Replace("$DestinationDir", entry.FolderTo)
                .Replace("$DestinationFolderName", Path.GetFileName(entry.FolderTo))
                .Replace("$DestinationFolder", entry.FolderTo)
                ;

            return result;
        }

        /// <summary>
        /// Takes an extension with or without its dot, lower-cases it, rules out txt and pdf, and
        /// accepts it when any readable ImageMagick format name contains it; this is a containment
        /// test, not equality, so ".jpg" matches Jpg.
        /// </summary>
        private static bool IsMagickSupportedFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return false;
            }
            if (format.Substring(0, 1) == ".")
            {
                format = format.Substring(1);
            }
            format = format.ToLowerInvariant();

            if (format == "txt" || format == "pdf")
            {
                return false;
            }

            return MagickNET.SupportedFormats.Any(x => x.Format.ToString().ToLowerInvariant().Contains(format) && x.SupportsReading);
        }

        private void ApplySettingsDEL()
        {
            this.FPJobRename.AddNumbers = this.SequenceNumberActiveCheckbox.IsChecked.Value;
            int startingNumber;
            _ = int.TryParse(this.SequenceNumberStartTXT.Text, out startingNumber);
            this.FPJobRename.StartingNumber = startingNumber;

            this.FPJobImageProc.ChangeDPI = this.DPIActiveCheckbox.IsChecked.Value;
            if (!this.FPJobImageProc.ChangeDPI)
            {
                this.FPJobImageProc.DPIX = 0d;
                this.FPJobImageProc.DPIY = 0d;
            }

            this.FPJobImageProc.Resize = this.ResizeActiveCheckbox.IsChecked.Value;
            this.FPJobImageProc.PixelInterpolateMethod =
                (PixelInterpolateMethod)PixelInterpolateMethodCombo.SelectedItem;
            this.FPJobImageProc.FilterType = (FilterType)this.ResizeFilterTypeCombo.SelectedItem;
            this.FPJobImageProc.ResizeMode = (ResizeModes)this.ResizeModeCombo.SelectedItem;
            this.FPJobImageProc.ResizeLargerOnly = this.ResizeShrinkOnlyCheckbox.IsChecked.Value;

            this.FPJobImageProc.ChangeColorProfile = this.ColorProfileActiveCheckbox.IsChecked.Value;
            this.FPJobImageProc.ColorProfile = ((Tuple<ColorProfile, string>)this.ColorProfileCombo.SelectedItem).Item1;

            if (QualityActiveCheckbox.IsChecked.Value && QualityStackPanel.Visibility == Visibility.Visible)
            {
                this.FPJobImageProc.ChangeImageQuality = true;
            }
            else
            {
                this.FPJobImageProc.ChangeImageQuality = false;
            }
            this.FPJobImageProc.ImageQuality = (uint)this.QualitySlider.Value;

            this.FPJobImageProc.AddWatermark = this.WatermarkActiveCheckbox.IsChecked.Value;
            if (this.FPJobImageProc.AddWatermark)
            {
                this.FPJobImageProc.WatermarkText = this.WatermarkTXT.Text;
                this.FPJobImageProc.WatermarkGravity = Gravity.Southwest;
            }
            else
            {
                this.FPJobImageProc.WatermarkText = "";
            }

            try
            {
                this.FPJobRename.ReplacementChar = this.ReplaceInvalidCharactersTXT.Text;
            }
            catch
            {
                this.FPJobRename.ReplacementChar = string.Empty;
            }
        }

        /// <summary>
        /// Normalises the job before it is attached to entries: the DPI values are zeroed when DPI
        /// is not being changed, and the watermark text is taken from the text box or blanked. It
        /// returns the same instance.
        /// </summary>
        private FPJobImageProc UpdateFPJobImageProc(FPJobImageProc proc)
        {
            if (!proc.ChangeDPI)
            {
                proc.DPIX = 0d;
                proc.DPIY = 0d;
            }

            if (proc.AddWatermark)
            {
                proc.WatermarkText = this.WatermarkTXT.Text;
                proc.WatermarkGravity = Gravity.Southwest;
            }
            else
            {
                proc.WatermarkText = "";
            }
            return proc;
        }

        /// <summary>
        /// Parses the size and DPI fields into the image job and shows which field is wrong. Width
        /// and height must parse even when resizing is off. A blank DPI X sets both DPI values to
        /// 0, which bw_ProcessImage reads as keeping the image's own density; a blank DPI Y copies
        /// X, so "300" gives 300 by 300 and also fills the Y box.
        /// </summary>
        private bool ValidateResizeTXT()
        {
            if (!uint.TryParse(this.ResizeWidthTXT.Text, out uint resizeWidth))
            {
                MessageBox.Show("Error in Width");
                return false;
            }
            this.FPJobImageProc.Width = resizeWidth;

            if (!uint.TryParse(this.ResizeHeightTXT.Text, out uint resizeHeight))
            {
                MessageBox.Show("Error in Height");
                return false;
            }
            this.FPJobImageProc.Height = resizeHeight;

            if (string.IsNullOrWhiteSpace(this.ResizeDpiXTXT.Text))
            {
                this.FPJobImageProc.DPIX = 0d;
                this.FPJobImageProc.DPIY = 0d;
                return true;
            }

            if (string.IsNullOrWhiteSpace(this.ResizeDpiYTXT.Text))
            {
                if (!double.TryParse(this.ResizeDpiXTXT.Text, out double resizedpox))
                {
                    MessageBox.Show("Error in DPI X");
                    return false;
                }
                this.FPJobImageProc.DPIX = resizedpox;
                this.FPJobImageProc.DPIY = this.FPJobImageProc.DPIX;
                this.ResizeDpiYTXT.Text = this.ResizeDpiXTXT.Text;
                return true;
            }

            if (!double.TryParse(this.ResizeDpiXTXT.Text, out double resizedpix))
            {
                MessageBox.Show("Error in DPI X");
                return false;
            }
            this.FPJobImageProc.DPIX = resizedpix;

            if (!double.TryParse(this.ResizeDpiYTXT.Text, out double resizedpiy))
            {
                MessageBox.Show("Error in DPI Y");
                return false;
            }
            this.FPJobImageProc.DPIY = resizedpiy;
            return true;
        }

        /// <summary>
        /// Preview runs again before starting, so names and per-entry settings reflect the current
        /// fields.
        /// </summary>
        private void ProcessBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateResizeTXT())
            {
                return;
            }

            // Make sure everything is updated in FPJobImageProc etc
            Preview();

            bw_Start();
        }

        /// <summary>
        /// Requests cancellation and detaches the handlers; it does not wait for the worker to
        /// stop.
        /// </summary>
        internal void Terminate()
        {
            if (this.bw == null)
            {
                return;
            }
            if (this.bw != null && this.bw.IsBusy)
            {
                this.bw.CancelAsync();
            }
            this.bw.DoWork -= new DoWorkEventHandler(this.bw_DoWork);
            this.bw.ProgressChanged -= new ProgressChangedEventHandler(this.bw_ProgressChanged);
            this.bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
        }

        /// <summary>
        /// The worker reports progress and can be cancelled; its events are raised back on the UI
        /// thread that created it.
        /// </summary>
        public void bw_Init()
        {
            this.bw = new BackgroundWorker();
            this.bw.DoWork += new DoWorkEventHandler(this.bw_DoWork);
            this.bw.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChanged);
            this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
            this.bw.WorkerReportsProgress = true;
            this.bw.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Restores the controls that bw_Start disabled. Only a run that finished without
        /// cancellation or error saves the current settings as the last-used preset.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.bwStatusTXT.Text = ResourcesFileAutomator.Result_TaskCancelled;
            }
            else if (e.Error != null)
            {
                this.bwStatusTXT.Text = ResourcesFileAutomator.Result_OperationError;
            }
            else
            {
                this.bwStatusTXT.Text = ResourcesFileAutomator.Result_Done;
                this.SavePreset(true);
            }
            this.ProcessBtn.IsEnabled = true;
            this.CancelBtn.IsEnabled = false;
            this.ClearBtn.IsEnabled = true;
            this.SettingsStackPanel0.IsEnabled = true;
            this.SettingsStackPanel1.IsEnabled = true;
            this.SettingsStackPanel2.IsEnabled = true;
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.bwProgressBar.Value = e.ProgressPercentage;
            this.bwStatusTXT.Text = ResourcesFileAutomator.MSG_Processing + this.bwProgressBar.Value + "%";
        }

        /// <summary>
        /// Runs each entry's operation in list order on the worker thread. When FPClearItemOnDone
        /// is set, successful entries are removed and the index stays put, because the next entry
        /// moves into the same slot. Cancellation is checked after each entry, so the current entry
        /// always finishes.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.bw.ReportProgress(0);

            int i = 0;

            var origCount = this.FileCollection.Count();

            while (i < this.FileCollection.Count())
            {
                var file = this.FileCollection[i];
                // The operation was set by Preview; anything other than rename or script is an
                // image format key.
                if (file.Operation == "rename")
                {
                    file.ProcessRename();
                }
                else if (file.Operation == "script")
                {
                    this.bw_RunScript(file);
                }
                else
                {
                    this.bw_ProcessImage(file);
                }

                if (Settings.Default.FPClearItemOnDone)
                {
                    if (file.IsOK == "true")
                    {
                        lock (FLock)
                        {
                            this.FileCollection.Remove(file);
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }


                // Progress is (i+1)*100/(count+1): with 4 entries and none removed, after the
                // first entry i is 1, giving 200/5 = 40.
                this.bw.ReportProgress(((i + 1) * 100) / (this.FileCollection.Count() + 1));
                if (this.bw.CancellationPending)
                {
                    e.Cancel = true;
                    this.bw.ReportProgress(0);
                    return;
                }
            }
            this.bw.ReportProgress(100);
        }

        /// <summary>
        /// Locks the settings panels and the Clear and Process buttons for the run;
        /// bw_RunWorkerCompleted restores them.
        /// </summary>
        private void bw_Start()
        {
            this.ProcessBtn.IsEnabled = false;
            this.CancelBtn.IsEnabled = true;
            this.ClearBtn.IsEnabled = false;
            this.SettingsStackPanel1.IsEnabled = false;
            this.SettingsStackPanel2.IsEnabled = false;
            object[] arguments = new object[]
            {
                this.FPJobImageProc,
            };
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync(arguments);
            }
        }

        private void bw_Cancel()
        {
            if (this.bw.IsBusy)
            {
                this.bw.CancelAsync();
            }
        }

        /// <summary>
        /// Converts one entry with ImageMagick using its FPJobImageProc: read, rotate, set density,
        /// resize, change colour profile, set quality, add watermark, then write to FolderTo and
        /// FileNameNew. Entries whose new name was cleared by CheckOperation are skipped. Success
        /// or failure is stored in IsOK as "true" or "false".
        /// </summary>
        private void bw_ProcessImage(cListEntry entry)
        {
            if (string.IsNullOrWhiteSpace(entry.FileNameNew))
            {
                return;
            }
            entry.Message = ResourcesFileAutomator.MSG_Processing;

            // Destination path of the converted image: the target folder combined with the new
            // name.
            string fullPathTo = Path.Combine(new[] { entry.FolderTo, entry.FileNameNew });

            FPJobImageProc proc = entry.OperationSettings as FPJobImageProc;

            MagickImage image = new MagickImage();
            try
            {
                // The target folder built by folder rules may not exist yet.
                if (!cHelperFiles.DirectoryExists(entry.FolderTo))
                {
                    Directory.CreateDirectory(entry.FolderTo);
                }

                image.BackgroundColor = MagickColors.Transparent;
                image.Read(entry.FullPath);

                image.Rotate((int)proc.RotateMode);

                if (proc.ChangeDPI)
                {
                    // A DPI of 0 means no value was given, so the image keeps its own density.
                    if (proc.DPIX != 0d)
                    {
                        image.Density = new Density(proc.DPIX, proc.DPIY);
                    }
                    else
                    {
                        image.Density = new Density(image.Density.X, image.Density.Y);
                    }
                }

                if (proc.Resize)
                {
                    image.Interpolate = proc.PixelInterpolateMethod;
                    image.FilterType = proc.FilterType;

                    // Each mode passes 30000 for the side it does not fix, so ImageMagick's
                    // aspect-preserving resize is governed by the other side: FixedWidth 800 on a
                    // 4000x3000 image gives 800x600. ResizeLargerOnly only ever shrinks; FitWithin
                    // then requires both sides to be larger than the target.
                    switch (proc.ResizeMode)
                    {
                        case ResizeModes.FitWithin:
                            if (proc.ResizeLargerOnly)
                            {
                                if (proc.Width < image.Width && proc.Height < image.Height)
                                {
                                    image.Resize(proc.Width, proc.Height);
                                }
                            }
                            else
                            {
                                image.Resize(proc.Width, proc.Height);
                            }
                            break;

                        case ResizeModes.FixedWidth:
                            if (proc.ResizeLargerOnly)
                            {
                                if (proc.Width < image.Width)
                                {
                                    image.Resize(proc.Width, 30000);
                                }
                            }
                            else
                            {
                                image.Resize(proc.Width, 30000);
                            }
                            break;

                        case ResizeModes.FixedHeight:
                            if (proc.ResizeLargerOnly)
                            {
                                if (proc.Height < image.Height)
                                {
                                    image.Resize(30000, proc.Height);
                                }
                            }
                            else
                            {
                                image.Resize(30000, proc.Height);
                            }
                            break;

                        // Scales so that both sides reach at least the target: 4000x3000 (ratio
                        // 1.33) against 1000x1000 (ratio 1) is fitted by height to 1333x1000,
                        // while 3000x4000 (ratio 0.75) is fitted by width to 1000x1333.
                        case ResizeModes.MinimumSize:
                            double originalMinSizeRatio = (double)image.Width / (double)image.Height;
                            double cropMinSizeRatio = (double)proc.Width / (double)proc.Height;
                            if (originalMinSizeRatio <= cropMinSizeRatio)
                            {
                                if (proc.ResizeLargerOnly)
                                {
                                    if (proc.Width < image.Width)
                                    {
                                        image.Resize(proc.Width, 30000);
                                    }
                                }
                                else
                                {
                                    image.Resize(proc.Width, 30000);
                                }
                            }
                            else
                            {
                                if (proc.ResizeLargerOnly)
                                {
                                    if (proc.Height < image.Height)
                                    {
                                        image.Resize(30000, proc.Height);
                                    }
                                }
                                else
                                {
                                    image.Resize(30000, proc.Height);
                                }
                            }
                            break;
                    }
                }

                if (proc.ChangeColorProfile)
                {
                    try
                    {
                        // An image with no embedded profile is first tagged as sRGB, so the chosen
                        // profile is applied relative to a known one.
                        ColorProfile profile = (ColorProfile)image.GetColorProfile();
                        if (profile == null)
                        {
                            image.SetProfile(ColorProfile.SRGB);
                        }
                        image.SetProfile(proc.ColorProfile);
                    }
                    catch
                    {
                        // Color profile is not supported for output format, exception
                    }
                }

                if (proc.ChangeImageQuality)
                {
                    image.Quality = proc.ImageQuality;
                }

                if (proc.AddWatermark && !string.IsNullOrEmpty(proc.WatermarkText))
                {
                    // The watermark text is drawn inside a 1000x20 box anchored at the gravity set
                    // in UpdateFPJobImageProc.
                    image.Annotate(proc.WatermarkText, new MagickGeometry(1000, 20), proc.WatermarkGravity);
                }

                image.BackgroundColor = MagickColors.Transparent;
                image.Transparent(MagickColors.Transparent);

                // The target is checked again at write time, so an existing file is never
                // overwritten.
                if (!(entry.FileNameNewExists))
                {
                    image.Write(fullPathTo);
                    entry.Message = ResourcesFileAutomator.Result_Done;
                    entry.IsOK = "true";
                }
                else
                {
                    entry.Message = ResourcesFileAutomator.MSG_FileAlreadyExists;
                    entry.IsOK = "false";
                }
            }
            catch (Exception ex)
            {
                entry.Message = ex.Message;
                entry.IsOK = "false";
            }
            finally
            {
                image.Dispose();
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            bw_Cancel();
        }

        private void MoreImageOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            this.MoreImageOptionsButton.Visibility = Visibility.Collapsed;
            this.PanelMoreImageOptions.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Typing a DPI X value mirrors it into DPI Y; the user can still change Y afterwards.
        /// </summary>
        private void ResizeDpiXTXT_KeyUp(object sender, KeyEventArgs e)
        {
            this.ResizeDpiYTXT.Text = this.ResizeDpiXTXT.Text;
        }

        /// <summary>
        /// Any rule text edit requires a new preview; double quotes, which Windows file names
        /// cannot contain, are removed as they are typed.
        /// </summary>
        private void RuleTextChanged(object sender, KeyEventArgs e)
        {
            ProcessBtn.IsEnabled = false;

            TextBox t = sender as TextBox;
            if (t == null) return;
            if (t.Text.Contains("\""))
            {
                t.Text = t.Text.Replace("\"", "");
            }
        }

        private void RuleCheckboxClicked(object sender, RoutedEventArgs e)
        {
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Runs the entry's filled script through cmd in the source folder and collects its output
        /// lines into the entry's Message. It blocks the worker thread until the process exits,
        /// then places the Done text before any output.
        /// </summary>
        public void bw_RunScript(cListEntry entry)
        {
            string output = string.Empty;
            string error = string.Empty;
            entry.Message = ResourcesFileAutomator.MSG_RunningScript;
            try
            {
                Process process = new Process();
                // The whole command is wrapped in an extra pair of quotes; cmd /c strips that
                // outer pair, leaving the quoted paths inside the command intact.
                string arg = "/c \"" + entry.OperationSettings.ToString() + "\"";

                process.StartInfo = new ProcessStartInfo("cmd", arg);
                process.StartInfo.WorkingDirectory = entry.FolderFrom;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        // Output lines arrive on pool threads. The append runs on the UI
                        // thread, where the entry's bindings are read.
                        Dispatcher?.Invoke(new Action(() =>
                        {
                            entry.Message += e.Data + Environment.NewLine;
                        }));
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        Dispatcher?.Invoke(new Action(() =>
                        {
                            entry.Message += e.Data + Environment.NewLine;
                            entry.IsOK = "false";
                        }));
                    }
                };

                process.Start();

                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The parameterless WaitForExit also waits for the asynchronous output handlers to
                // finish, so every output line is in Message before the cleanup below.
                process.WaitForExit();

                // Removes the "running" text that was set before the output was appended.
                entry.Message = entry.Message.Replace(ResourcesFileAutomator.MSG_RunningScript, string.Empty);
                if (string.IsNullOrEmpty(entry.Message))
                {
                    entry.Message = ResourcesFileAutomator.Result_Done;
                }
                else
                {
                    entry.Message = ResourcesFileAutomator.Result_Done + Environment.NewLine + entry.Message;
                }
                entry.IsOK = "true";

            }
            catch (Exception ex)
            {
                entry.Message = ex.Message;
                entry.IsOK = "false";
            }
        }

        /// <summary>
        /// Removes all entries and the not-ready count; entry IDs keep counting from where they
        /// were.
        /// </summary>
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            this.FileCollection.Clear();
            HeaderReady.Text = "";
        }

        /// <summary>
        /// Dropped paths are added without a preset operation and without previewing them.
        /// </summary>
        private void DG_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                try
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    AddFiles(files.ToList(), "", false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Drop files to File Automator");
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_DragDropFormatError, "");
                    return;
                }
            }
        }

        /// <summary>
        /// Adds file paths from the clipboard's file drop list, or shows a notice when it holds
        /// none.
        /// </summary>
        private void PasteFilesCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fileobj = System.Windows.Clipboard.GetFileDropList();
                if (fileobj.Count == 0)
                {
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_E_ClipboardNoFiles, "");
                }
                else
                {
                    var files = fileobj.Cast<string>().ToList();
                    AddFiles(files, "", false);
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error pasting files into Files Automator");
                MyEventAggregator.LogException(ex);
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Layout state for test_Click: false puts the file pane below the settings, true puts it
        /// in a second column beside them.
        /// </summary>
        bool isVertical = false;
        private void test_Click(object sender, RoutedEventArgs e)
        {
            isVertical = !isVertical;
            if (isVertical)
            {
                Grid.SetColumn(this.panefiles, 1);
                Grid.SetRow(this.panefiles, 0);
                Grid.SetRowSpan(this.panefiles, 2);
                Grid.SetColumnSpan(this.panefiles, 1);
                column2.Width = new GridLength(1, GridUnitType.Star);
                row2.Height = new GridLength(0, GridUnitType.Star);
                Grid.SetRowSpan(this.panesettings, 2);
                Grid.SetColumnSpan(this.panesettings, 1);
            }
            else
            {
                Grid.SetColumn(this.panefiles, 0);
                Grid.SetRow(this.panefiles, 1);
                Grid.SetRowSpan(this.panefiles, 1);
                Grid.SetColumnSpan(this.panefiles, 2);
                column2.Width = new GridLength(0, GridUnitType.Star);
                row2.Height = new GridLength(1, GridUnitType.Star);
                Grid.SetRowSpan(this.panesettings, 1);
                Grid.SetColumnSpan(this.panesettings, 2);
            }

        }

        // Presets

        private void Save_Clicked(object sender, RoutedEventArgs e)
        {
            SavePreset();
        }
        /// <summary>
        /// Serialises the job for the current type to JSON. With savedefault it replaces any
        /// last-used file; otherwise it asks the user for a name until one is usable, or until the
        /// user cancels. The extension .rename, .script or .imageproc records which job type the
        /// preset holds.
        /// </summary>
        private void SavePreset(bool savedefault = false)
        {
            // Moving focus away lets a text box bound on lost focus commit its edit before the job
            // is serialised.
            dummytextbox.Focus();
            if (JobType == null)
            {
                return;
            }

            try
            {
                string str;
                string ext;
                if (JobType.Item1 == "rename")
                {
                    str = JsonConvert.SerializeObject(this.FPJobRename, Formatting.Indented);
                    ext = ".rename";
                }
                else if (JobType.Item1 == "script")
                {
                    // Script and image presets embed the rename job, so loading one also restores
                    // its naming rules.
                    this.FPJobScript.FPJobRename = this.FPJobRename;
                    str = JsonConvert.SerializeObject(this.FPJobScript, Formatting.Indented);
                    ext = ".script";
                }
                else
                {
                    this.FPJobImageProc.FPJobRename = this.FPJobRename;
                    this.FPJobImageProc.Format = JobType.Item1;
                    str = JsonConvert.SerializeObject(this.FPJobImageProc, Formatting.Indented);
                    ext = ".imageproc";
                }

                string savepath = null;
                if (PresetListBox.SelectedItem != null)
                {
                    var sel = PresetListBox.SelectedItem as PresetItem;
                    lastname = sel.Name;
                }
                // All three last-used files are removed before one is written, so only one exists
                // and PopulatePresetCollection(true) loads exactly that one.
                if (savedefault)
                {
                    savepath = Path.Combine(ResourcesHelper.FileAutomatorDir, "lastused.rename");
                    if (File.Exists(savepath))
                    {
                        File.Delete(savepath);
                    }
                    savepath = Path.Combine(ResourcesHelper.FileAutomatorDir, "lastused.script");
                    if (File.Exists(savepath))
                    {
                        File.Delete(savepath);
                    }
                    savepath = Path.Combine(ResourcesHelper.FileAutomatorDir, "lastused.imageproc");
                    if (File.Exists(savepath))
                    {
                        File.Delete(savepath);
                    }
                    savepath = Path.Combine(ResourcesHelper.FileAutomatorDir, "lastused" + ext); // session settings, used on next session
                }
                else
                {
                    // The loop ends on a confirmed path, or returns when the dialog is cancelled
                    // or the cleaned name is blank; declining to replace an existing preset asks
                    // for the name again.
                    while (savepath == null)
                    {
                        WindowTextInput dlg = new WindowTextInput("", lastname);
                        var res = dlg.ShowDialog();
                        bool b = true;
                        if (res == b)
                        {
                            var namex = cHelperFiles.GetFileNameClean(dlg.ResponseText);
                            if (string.IsNullOrWhiteSpace(namex)) return;

                            lastname = dlg.ResponseText;
                            try
                            {
                                string path = Path.Combine(ResourcesHelper.FileAutomatorDir, dlg.ResponseText + ext);
                                if (File.Exists(path))
                                {
                                    SimpleMessageBox dlgx = new SimpleMessageBox(Properties.Resources.MSG_YN_FileAlreadyExistsReplace, MessageBoxButton.YesNo, null);
                                    res = dlgx.ShowDialog();
                                    b = true;
                                    if (res == b)
                                    {
                                        File.Delete(path);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                savepath = path;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // FileMode.Create truncates any file left at the path.
                using (FileStream fs = new FileStream(savepath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        w.Write(str);
                    }
                }
                PopulatePresetCollection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Loads a preset by its file name within the resource folder.
        /// </summary>
        private void LoadPresetByFileName(string filename)
        {
            var fullPath = Path.Combine(ResourcesHelper.FileAutomatorDir, filename);
            PresetItem item = new PresetItem(fullPath);
            LoadPreset(item);
        }


        /// <summary>
        /// Clicking a preset in the list loads it at once.
        /// </summary>
        private void Presets_LMBUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ListBoxItem item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null)
                {
                    return;
                }

                PresetItem data2 = item.Content as PresetItem;
                LoadPreset(data2);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Telemetry.TrackException(ex);
            }
        }
        /// <summary>
        /// Replaces the job objects with the preset's contents and selects the matching job type;
        /// switching to a different type runs Preview through OnJobTypeChanged. On any failure
        /// FPJobRename is left non-null, because Preview and PresetFileOperations depend on it.
        /// </summary>
        private void LoadPreset(PresetItem item)
        {
            string str = "";
            try
            {
                using (FileStream fs = new FileStream(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader r = new StreamReader(fs))
                    {
                        str = r.ReadToEnd();
                    }
                }

                switch (item.PresetType)
                {
                    case PresetTypes.Rename:
                        this.FPJobRename = JsonConvert.DeserializeObject<FPJobRename>(str);
                        var rename = FileOperationsCollection.Where(a => a.Item1 == "rename").FirstOrDefault();
                        if (rename != null)
                        {
                            JobType = rename;
                        }
                        break;

                    // Older or partial script presets may lack the embedded rename job, so an
                    // empty one is created.
                    case PresetTypes.Script:
                        this.FPJobScript = JsonConvert.DeserializeObject<FPJobScript>(str);
                        this.FPJobRename = this.FPJobScript.FPJobRename;
                        if (this.FPJobRename == null)
                        {
                            this.FPJobRename = new FPJobRename();
                        }
                        var script = FileOperationsCollection.Where(a => a.Item1 == "script").FirstOrDefault();
                        if (script != null)
                        {
                            JobType = script;
                        }
                        break;

                    default:
                        this.FPJobImageProc = JsonConvert.DeserializeObject<FPJobImageProc>(str);
                        this.FPJobRename = this.FPJobImageProc.FPJobRename;
                        if (this.FPJobRename == null)
                        {
                            this.FPJobRename = new FPJobRename();
                        }
                        // The image format key saved in the preset selects the matching convert
                        // operation, when that format is offered.
                        var format = FileOperationsCollection.Where(a => a.Item1 == this.FPJobImageProc.Format).FirstOrDefault();
                        if (format != null)
                        {
                            JobType = format;
                        }
                        break;
                }
            }
            catch (JsonSerializationException ex)
            {
                Telemetry.TrackException(ex);
                Telemetry.TrackException(new Exception(item.FullPath + Environment.NewLine + str));
                MessageBox.Show("There was na issue loading preset - probably some unsupported characters. To speed up fixing this issue please send this preset json file from \\Resources\\FileAutomator\\ to support@vendor.example");
                if (this.FPJobRename == null)
                {
                    this.FPJobRename = new FPJobRename();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                Telemetry.TrackException(ex);
                if (this.FPJobRename == null)
                {
                    this.FPJobRename = new FPJobRename();
                }
            }
        }

        #region DependencyProperty        
        /// <summary>
        /// Dependency property so the XAML can bind to the rename job's rules and options; loading
        /// a preset swaps the whole object.
        /// </summary>
        public static readonly DependencyProperty FPJobRenameProperty = DependencyProperty.Register(
            "FPJobRename", typeof(FPJobRename), typeof(FileProcessorUserControl),
            new PropertyMetadata(default(FPJobRename), OnFPJobRenameChanged));

        public FPJobRename FPJobRename
        {
            get { return (FPJobRename)GetValue(FPJobRenameProperty); }
            set { SetValue(FPJobRenameProperty, value); }
        }

        private static void OnFPJobRenameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty FPJobImageProcProperty = DependencyProperty.Register(
            "FPJobImageProc", typeof(FPJobImageProc), typeof(FileProcessorUserControl),
            new PropertyMetadata(default(FPJobImageProc), OnjobsettingsChanged));

        public FPJobImageProc FPJobImageProc
        {
            get { return (FPJobImageProc)GetValue(FPJobImageProcProperty); }
            set { SetValue(FPJobImageProcProperty, value); }
        }

        private static void OnjobsettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty FPJobScriptProperty = DependencyProperty.Register(
            "FPJobScript", typeof(FPJobScript), typeof(FileProcessorUserControl), new PropertyMetadata(default(FPJobScript)));

        public FPJobScript FPJobScript
        {
            get { return (FPJobScript)GetValue(FPJobScriptProperty); }
            set { SetValue(FPJobScriptProperty, value); }
        }


        /// <summary>
        /// The selected operation from FileOperationsCollection; its Item1 key decides how names
        /// are built, how entries are checked and which worker path runs.
        /// </summary>
        public Tuple < string, string> JobType
        {
            get { return (Tuple<string, string>)GetValue(JobTypeProperty); }
            set { SetValue(JobTypeProperty, value); }
        }

        public static readonly DependencyProperty JobTypeProperty =
            DependencyProperty.Register("JobType", typeof(Tuple<string,string>), typeof(FileProcessorUserControl), new PropertyMetadata(OnJobTypeChanged));

        /// <summary>
        /// Any change of job type previews again, so names and extensions always match the selected
        /// operation.
        /// </summary>
        private static void OnJobTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FileProcessorUserControl me = (FileProcessorUserControl)d;
            me.Preview();
        }
        #endregion

        #region Constructor and binding variables
        /// <summary>
        /// Offers rename, script (labelled [PRO] when not licensed), an explicit Jpg conversion,
        /// and then one conversion per format that ImageMagick can write; the Item1 keys here are
        /// the values that Preview and DoWork compare.
        /// </summary>
        private void PopulateFileOperationsCollection()
        {
            FileOperationsCollection.Add(new Tuple<string, string>("rename", ResourcesFileAutomator.OperationRename));

            string proString = "";
            if (!Settings.Default.IsPro)
            {
                proString = "[PRO] ";
            }
            FileOperationsCollection.Add(new Tuple<string, string>("script", proString + ResourcesFileAutomator.OperationRunScript));
            FileOperationsCollection.Add(new Tuple<string, string>("Jpg", ResourcesFileAutomator.OperationConvert + " JPG"));
            var op = MagickNET.SupportedFormats.Where(x => x.SupportsWriting);
            foreach (var fi in op)
            {
                FileOperationsCollection.Add(new Tuple<string, string>(fi.Format.ToString(), ResourcesFileAutomator.OperationConvert + " " + fi.Format.ToString() + " | " + fi.Description));
            }
        }

        private void PopulateResizeFilterTypeList()
        {
            foreach (FilterType filterType in (FilterType[])Enum.GetValues(typeof(FilterType)))
            {
                this.ResizeFilterTypeList.Add(filterType);
            }
        }

        private void PopulatePixelInterpolateMethodList()
        {
            foreach (PixelInterpolateMethod pixelInterpolateMethod in
                    (PixelInterpolateMethod[])Enum.GetValues(typeof(PixelInterpolateMethod)))
            {
                this.PixelInterpolateMethodList.Add(pixelInterpolateMethod);
            }
        }

        private void PopulateColorProfileList()
        {
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.SRGB, "SRGB"));
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.ColorMatchRGB, "ColorMatchRGB"));
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.AdobeRGB1998, "AdobeRGB1998"));
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.AppleRGB, "AppleRGB"));
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.CoatedFOGRA39, "CoatedFOGRA39"));
            ColorProfileList.Add(
                new Tuple<ColorProfile, string>(ColorProfile.USWebCoatedSWOP, "USWebCoatedSWOP"));
        }


        /// <summary>
        /// Lists preset files oldest first by last write time. A file whose name contains
        /// "lastused" is kept out of the list and, when loadLast is set, loaded instead.
        /// </summary>
        private void PopulatePresetCollection(bool loadLast = false)
        {
            PresetsCollection.Clear();

            string dir = ResourcesHelper.FileAutomatorDir;
            try
            {
                var info = new DirectoryInfo(dir);
                FileInfo[] files = info
                    .GetFiles()
                    .OrderBy(f => f.LastWriteTime)
                    .ToArray();

                foreach (var item in files)
                {
                    if (item.Name.Contains("lastused"))
                    {
                        if (loadLast)
                        {
                            LoadPresetByFileName(item.Name);
                        }
                        continue;
                    }
                    PresetsCollection.Add(new PresetItem(item.FullName));
                }
            }
            catch (System.IO.DirectoryNotFoundException dnfex)
            {
                // A missing resource folder is reported as a moved program folder.
                MessageBox.Show("The program folder was not found. Was the entire program moved? If yes, terminate the program and relaunch it from the new location");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Telemetry.TrackException(ex);
            }
        }
        /// <summary>
        /// Querying SupportedFormats forces the native ImageMagick library to load, and its success
        /// sets isInitalized.
        /// </summary>
        private bool InitialCheck()
        {
            try
            {
                bool result = MagickNET.SupportedFormats.Any();
                isInitalized = true;
                return true;
            }
            catch
            {
                isInitalized = false;
                return false; // For some reason couldn't get the list of supported formats. VS2015 C++ SDK component needs to be installed.
            }
        }
        #endregion Constructor and binding variables

    }
}
