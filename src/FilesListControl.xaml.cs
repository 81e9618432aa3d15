/*
 * Lists either the machine's volumes or the contents of one directory, driven by the mPath
 * dependency property, whose first item is a path and whose second is a filter pattern. Assigning
 * mPath fires its change callback, which calls OpenPath. OpenPath sends an empty path or "This PC"
 * to PopulateVolumes and passes any other existing directory to DoIndexing. PopulateVolumes builds
 * drive entries on the dispatcher, hands them to DoIndexing on the thread pool, then reassigns
 * mPath.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Vanara.Windows.Shell;


namespace Melratra
{
    public partial class FilesListControl : UserControl
    {
        public FilesListControl()
        {
            InitializeComponent();
        }

        private RangeObservableCollection<object> Items = new RangeObservableCollection<object>();
        /// <summary>
        /// Static, so one lock object is shared by every instance of the control.
        /// </summary>
        public static object FLock = new object();
        public ICollectionView ItemCollectionView;

        /// <summary>
        /// Read through Interlocked.Read, which keeps the 64-bit read atomic even in a 32-bit
        /// process; any value above zero makes OpenPath ignore path changes.
        /// </summary>
        private long vCnt = 0;

        #region Properties

        public static readonly DependencyProperty mPathProperty = DependencyProperty.Register(nameof(mPath), typeof(Tuple<string, string>), typeof(FilesListControl), new PropertyMetadata(mPathPropertyChanged));
        private string _ViewMode = ViewModeType.Content.ToString();

        public Tuple<string, string> mPath
        {
            get { return (Tuple<string, string>)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }

        private static void mPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FilesListControl)?.OpenPath();
        }

        #endregion

        #region Fill

        #region Top Level Objects

        /// <summary>
        /// Each awaited BeginInvoke completes its delegate before the next step runs, so tList is
        /// fully built before indexing starts.
        /// </summary>
        private async void PopulateVolumes()
        {
            var tList = new List<FileSystemInfo>();

            await Dispatcher.BeginInvoke(new Action(() =>
            {
                using (new WaitCursor())
                {
                    string rt = string.Empty;
                    // Sorts by the drive type's enum name as text, then by drive name: a CDRom
                    // drive at E: comes before a Fixed drive at C:, because "CDRom" sorts ahead of
                    // "Fixed".
                    System.IO.DriveInfo[] dilist = System.IO.DriveInfo.GetDrives().OrderBy(x => x.DriveType.ToString()).ThenBy(y => y.Name).ToArray();

                    // Only the first network drive is used, as a single header entry labelled " -
                    // Network Shares"; the shares themselves come from the network neighbours
                    // below.
                    var network = dilist.FirstOrDefault(x => x.DriveType == System.IO.DriveType.Network);
                    if (network != null)
                    {
                        DriveInfo dd = new DriveInfo(rt + network.Name);
                        dd.UpdateDisplayName(" - Network Shares");

                        tList.Add(dd);

                        NetResourcesEnum netres = new NetResourcesEnum();

                        foreach (var nn in netres.GetNetworkNeighbours())
                        {
                            DriveInfo net = new DriveInfo(rt + nn.Root + Path.DirectorySeparatorChar);

                            if (nn.DisplayName != null)
                                net.UpdateDisplayName(nn.DisplayName);

                            tList.Add(net);
                        }
                    }


                    foreach (System.IO.DriveInfo di in dilist)
                    {
                        if (di.DriveType != System.IO.DriveType.Network)
                        {
                            Serilog.Log.Information("Find Volume : " + di.Name);
                            // Starts as null; appending an empty string with += gives "", so a
                            // drive reporting zero total size gets an empty label.
                            string n = null;

                            try
                            {
                                // If reading a drive's sizes throws, the drive is logged and
                                // skipped, because it is added only after both sizes are read.
                                n += di.TotalSize == 0 ? "" : (ByteToString(di.AvailableFreeSpace) + " free of " +
                                                               ByteToString(di.TotalSize));
                                DriveInfo did = new DriveInfo(rt + di.Name);
                                tList.Add(did);
                                did.UpdateDisplayName(n);
                            }
                            catch (Exception ex)
                            {
                                Serilog.Log.Error(ex.ToString());
                            }
                        }
                    }
                }
            }));

            //have to do this before updating the dp
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                // Task.Run only queues the indexing, so the WaitCursor scope closes once the work
                // is scheduled, not when indexing finishes.
                using (new WaitCursor())
                    Task.Run(() => DoIndexing(tList));
            }));

            mPath = new Tuple<string, string>("This PC", "This PC");//update here to force re-run
        }

        public void OpenPath(bool bClearFilter = false, bool loginprompt = false)
        {
            try
            {
                if (mPath == null || Interlocked.Read(ref vCnt) > 0)
                    return;

                FileSystemInfo di = null;

                //populate top level
                string aPath = mPath.Item1;

                if (string.IsNullOrEmpty(aPath) || aPath == @"This PC")
                {
                    PopulateVolumes();
                    return;
                }

                //populate sub folders
                bool bFullyQualified = File.Exists(aPath);
                // AlphaFS's DirectoryInfo takes relative and rooted paths, long ones too.
                di = new DirectoryInfo(aPath);

                if (!bFullyQualified && ((DirectoryInfo)di).Exists)
                    _ = DoIndexing((DirectoryInfo)di, mPath.Item2);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.ToString());
            }
        }
        public void List(string myfolder, string filter)
        {
            // Wraps the filter in asterisks so it matches anywhere in a name: "jpg" becomes
            // "*jpg*", and null stays null.
            mPath = new Tuple<string, string>(myfolder, filter == null ? null : @"*" + filter + @"*");
        }

        private void ShowThumbnails()
        {
        }

        private async Task< bool > Populate(IEnumerable<FileSystemInfo> fsi)
        {
            // Null input yields false; an exception while rebuilding or listing is logged with the
            // "3 : " prefix and also yields false.
            if (fsi == null)
                return false;

            try
            {
                // Every entry is rebuilt as a new AlphaFS DirectoryInfo or FileInfo of its full path
                // before it is listed.
                var select = fsi.Select(x =>
                    (x is DirectoryInfo ? (FileSystemInfo)new DirectoryInfo(x.FullName) : new FileInfo(x.FullName))).ToList();

                bool result = await Populate(select);

                return result;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("3 : " + ex);
            }
            return false;
        }


        void FilesListControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Bottom centre of the control: for an 800 by 600 control this is (400, 600), and the
            // line runs from there to the click point.
            Point center = new Point(ActualWidth / 2, ActualHeight);

            Point? ep = e.GetPosition(this);
            if (ep == null)
                return;
            Tuple<Point, Point> line = new Tuple<Point, Point>(center, ep.Value);
        
            var r = itemsControl.GetItemsIn(line);
        }

        #endregion

        #endregion
    }
}
