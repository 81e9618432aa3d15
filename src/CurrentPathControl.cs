using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows.Media.Effects;

namespace Melratra
{
    public class CurrentPathControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private ObservableCollection<FolderData> folders;
        public static readonly DependencyProperty mPathProperty;
        internal System.Windows.Controls.ListBox PathListBox;
        private bool contentLoaded;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CurrentPathControl()
        {
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SplitPath()
        {
        }

        #endregion

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPathItemClick(object sender, MouseButtonEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
        }

        #endregion

        #region Properties

        public string mPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion

        #region Interfaces

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
        }

        #endregion

        #region Static Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CurrentPathControl()
        {
            mPathProperty = DependencyProperty.Register("m", typeof(string), typeof(CurrentPathControl), new PropertyMetadata(OnPathChanged));
        }

        #endregion

    }
}
