/*
 * Exposes a FileToPreview dependency property for the properties view. Its CLR setter stores a
 * value only when it is a FileFolderDataBase whose FSI.Exists is true; null or a missing file
 * leaves the previous value in place. Bindings and styles write through SetValue directly, so they
 * skip that check.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Logica di interazione per FilePropertiesUserControl.xaml
    /// </summary>
    public partial class FilePropertiesUserControl : UserControl
    {

        public FilePropertiesUserControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty FileToPreviewProperty = DependencyProperty.Register("FileToPreview", typeof(object), typeof(FilePropertiesUserControl), new PropertyMetadata(new PropertyChangedCallback(OnMyDataChanged)));

        public FileFolderDataBase FileToPreview
        {
            get
            {
                return (FileFolderDataBase)GetValue(FileToPreviewProperty);
            }

            set
            {
                var file = value as FileFolderDataBase;
                if (file != null && file.FSI.Exists)
                {
                    SetValue(FileToPreviewProperty, value);
                }
            }
        }

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
