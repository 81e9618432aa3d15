/*
 * Deletes the given paths through a cDeleteWorker that starts as soon as the window is
 * constructed. The constructor subscribes to the worker's progress and completion events, decides
 * whether deletion is permanent and starts the worker with the same collection. If the worker is
 * not busy right after RunWorkerAsync, the window closes at once with DialogResult false;
 * otherwise OnWorkCompleted closes it with true.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melratra;
using ModernWpf.Controls;
using System.Runtime.CompilerServices;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    public partial class WindowDeleter : Window
    {
        public cDeleteWorker deleteWorker;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowDeleter"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WindowDeleter(StringCollection sc, bool delpermanent = false)
        {
            InitializeComponent();
            deleteWorker = new cDeleteWorker(sc,delpermanent);
            deleteWorker.ProgressChanged += OnProgressChanged;
            deleteWorker.RunWorkerCompleted += OnWorkCompleted;
            // Forces permanent deletion when the first path contains exactly two '^', or is a UNC
            // path with three separators (for example \\server\share\x), or when Shift alone is
            // held.
            if (sc[0].Count(c => c == '^') == 2
                || (sc[0].StartsWith(@"\\") && sc[0].Count(c => c == Path.DirectorySeparatorChar) == 3)
                || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                delpermanent = true;
            // Assigned after the checks so a forced permanent delete reaches the worker; sc must
            // hold at least one path, since sc[0] is read above.
            this.deleteWorker.DeletePermanently = delpermanent;
            this.Topmost = Properties.Settings.Default.TopMost;
            // Handlers are attached before the worker starts, so no progress or completion event
            // is missed.
            deleteWorker.RunWorkerAsync(sc);
            if(deleteWorker.IsBusy == false)
            {
                this.DialogResult = false;
                this.Close();
            }
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProgressChanged(object sender, EventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkCompleted(object sender, EventArgs e)
        {
            // Closes with DialogResult true only once the worker reports it is no longer busy.
            if(deleteWorker.IsBusy == false)
            {
                this.DialogResult = true;
                this.Close();
            }
        }


    }

}
