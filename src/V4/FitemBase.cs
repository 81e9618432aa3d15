using Alphaleonis.Win32.Filesystem;
using System.ComponentModel;
using System.Threading;

namespace Melratra.V4
{
    /// <summary>
    /// Base for both internal F and public Fitems, which only for public inherits interface. To check if one or another type, check the property FitemType
    /// </summary>
    class FitemBase : FitemBaseNotify //INotifyPropertyChanged
    {
        // file settings common to both Fiter and F types
        protected FileSystemInfo fsi;

        /// <summary>Defines wether this is a internal F type - inheriting this class to access FSI members, or public Fitem to implement H/V filter interface members</summary>
        public FitemTypes FitemType { get; set; }

        #region filesystem properties
        /// <summary>
        /// Raises FSI even when the same instance is assigned again.
        /// </summary>
        public FileSystemInfo FSI
        {
            get { return fsi; }
            set {  fsi = value; OnPropertyChanged("FSI"); }
        }
        #endregion

    }

    /// <summary>
    /// Change notification that also tracks whether anyone listens, so image work can be cancelled
    /// once the last listener leaves.
    /// </summary>
    class FitemBaseNotify : INotifyPropertyChanged
    {
        // this is the common part between the other 2 classes;

        #region OnPropertyChanged events + removig unused resources

        // custom event binding QnPropertyChanged with behavourial impelentation
        // https://stackoverflow.com/questions/3695805/dynamically-control-event-invocation
        private PropertyChangedEventHandler propertyChanged; // need to keep our internal container otherwise public property is overriding the custom +/- controls
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Only transitions count: from no subscribers to some, and from some to none.
                // Adding or removing null, or a handler not attached, triggers neither.
                var hadAny = propertyChanged != null;
                propertyChanged += value;
                var hasAny = propertyChanged != null;

                if (!hadAny && hasAny)
                {
                    OnPropertyChangedAttached();
                }
            }

            remove
            {
                var hadAny = propertyChanged != null;
                propertyChanged -= value;
                var hasAny = propertyChanged != null;

                if (hadAny && !hasAny)
                {
                    OnPropertyChangedDetached();
                }
            }      
        }

        /// <summary>
        /// The old source is replaced so a cancel from an earlier detach does not reach work
        /// started for the new subscribers.
        /// </summary>
        private void OnPropertyChangedAttached()
        {
            // subscribers added
            tokenSource.Dispose();
            tokenSource = new CancellationTokenSource(); // reset / clear state
        }

        /// <summary>
        /// The token stays cancelled until a subscriber attaches again.
        /// </summary>
        private void OnPropertyChangedDetached()
        {
            // last subscriber removed, can start to remove resources such as bitmaps
            tokenSource.Cancel();
        }

        /// <summary>
        /// Does nothing while there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Reseting full state

        /// <summary>
        /// Empty hook for derived types to override.
        /// </summary>
        internal virtual void ResetStateOfUnfinishedProperties()
        {
        }

        #endregion

        #region Image setup
        // async timers dont get cancelled if window is closed, use cancels and other stuff!
        protected CancellationTokenSource tokenSource = new CancellationTokenSource();
        #endregion

    }
}
