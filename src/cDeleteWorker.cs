using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.VisualBasic.FileIO;

namespace Melratra
{
    /// <summary>
    /// Deletes paths on a background thread, one after the other: to the Recycle Bin, or for good
    /// when DeletePermanently is set. Progress is reported after each path, with the path as the
    /// user state. A failure ends the run and reaches RunWorkerCompleted as its Error.
    /// </summary>
    public class cDeleteWorker : BackgroundWorker
    {
        public bool DeletePermanently;
        private readonly StringCollection paths;

        public cDeleteWorker(StringCollection paths, bool deletePermanently)
        {
            this.paths = paths;
            DeletePermanently = deletePermanently;
            WorkerReportsProgress = true;
        }

        /// <summary>
        /// Takes the paths given to RunWorkerAsync, or those given to the constructor when none
        /// were. A path that no longer exists is skipped.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            var list = e.Argument as StringCollection ?? paths;
            var recycle = DeletePermanently ? RecycleOption.DeletePermanently : RecycleOption.SendToRecycleBin;
            for (int i = 0; i < list.Count; i++)
            {
                if (System.IO.Directory.Exists(list[i]))
                    FileSystem.DeleteDirectory(list[i], UIOption.OnlyErrorDialogs, recycle);
                else if (System.IO.File.Exists(list[i]))
                    FileSystem.DeleteFile(list[i], UIOption.OnlyErrorDialogs, recycle);
                ReportProgress((i + 1) * 100 / list.Count, list[i]);
            }
        }
    }
}
