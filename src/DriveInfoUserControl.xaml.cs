/*
 * Shows one drive's data and how full it is, with itself as DataContext, so XAML binds to
 * PctComplete and Drive and gets change notifications.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for DriveInfoUserControl.xaml
    /// </summary>
    public partial class DriveInfoUserControl : UserControl, INotifyPropertyChanged
    {

        private double pctComplete = 0;
        /// <summary>
        /// The empty handler means Invoke never runs on a null event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
        protected virtual void OnPropertyChanged(string prop)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(prop));
        }


        public double PctComplete
        {
            get => pctComplete;
            set
            {
                if (pctComplete != value)
                {
                    pctComplete = value;
                    OnPropertyChanged("PctComplete");
                }
            }
        }

        private DriveData drive;

        public DriveData Drive
        {
            get => drive;
            set
            {
                if (drive != value)
                {
                    drive = value;
                    OnPropertyChanged("Drive");
                }
            }
        }


        public DriveInfoUserControl()
        {
            DataContext = this;
            InitializeComponent();
        }

        private ListBoxItem lbi = new ListBoxItem();

        /// <summary>
        /// Refresh throws if Drive is null. It reuses the single ListBoxItem, clearing the holder
        /// first so it never appears twice.
        /// </summary>
        public void Refresh()
        {
            PctComplete = drive.PercentTaken;
            DriveDataHolder.Children.Clear();
            lbi.Content = Drive;
            DriveDataHolder.Children.Add(lbi);
        }
    }

}
