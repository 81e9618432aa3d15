/*
 * Base for items that watch the file system. Subclasses start either a single-path watcher or a
 * multi-path watcher, and StopAllWatchers stops and clears both and then calls an overridable
 * unregister hook. A listener count records how many browsers use the item. Only its moves between
 * zero and one go to an overridable method, so a subclass can react when the first listener
 * arrives or the last one leaves.
 */
namespace Melratra
{
    public class DriveDataBase : IIndexableItem
    {
        private FSW _fsw;
        private FSWMultiple _fswMultiple;
        private int browsersListening = 0;


        public FSW fsw { get { return _fsw; } private set { _fsw = value; } }

        public FSWMultiple fswMultiple { get { return _fswMultiple; } private set { _fswMultiple = value; } }
        public int BrowsersListening
        {
            get
            {
                return browsersListening;
            }
            set
            {
                // Only the single-step moves 0→1 and 1→0 notify. The callback runs before the
                // field is updated, so an override that reads BrowsersListening still sees the old
                // count.
                if (value == 0 && browsersListening == 1)
                {
                    BrowsersListeningStateChanged(false);
                }
                else if (value == 1 && browsersListening == 0)
                {
                    BrowsersListeningStateChanged(true);
                }
                browsersListening = value;
            }
        }

        protected virtual void BrowsersListeningStateChanged(bool newState)
        {

        }

        protected void InitWatchers(string path)
        {
            fsw = new FSW(path);
        }

        protected void InitMultipleWatchers(string[] paths)
        {
            fswMultiple = new FSWMultiple();
            fswMultiple.SetPathsAndStart(paths);
        }
        public void StopAllWatchers()
        {
            fsw?.Stop();
            fsw = null;
            fswMultiple?.Stop();
            fswMultiple = null;
            UnregisterHandles();
        }

        protected virtual void UnregisterHandles()
        {

        }

        public bool IsMonitored()
        {
            return fsw != null || fswMultiple != null;
        }
        /// <summary>
        /// When both watchers exist the multi-path one is returned; the result is null when neither
        /// is running.
        /// </summary>
        public FSWBase CurrentFSW
        {
            get
            {
                if (fswMultiple != null)
                {
                    return fswMultiple;
                }
                return fsw;
            }
        }

        protected string indexableKey;


        public virtual string IndexableKey
        {
            get
            {
                return indexableKey;
            }

            set
            {
                indexableKey = value;
            }
        }



    }
}
