using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public class PopupRename : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public delegate void PopupResponse(bool _result, string _newname, string _folder);

        private PopupResponse responseHandler;
        private string currentFolder;
        internal System.Windows.Controls.Button PopRenameClose;
        internal System.Windows.Controls.Button PopRenameRename;
        internal System.Windows.Controls.TextBox PopRenameFilename;
        internal System.Windows.Controls.TextBlock PopRenameDot;
        internal System.Windows.Controls.TextBox PopRenameExtension;
        private bool contentLoaded;

        #region Event

        public event PopupResponse response
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
            }
        }

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PopupRename()
        {
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectText()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFile(string file)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFolder(string folder)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopupRenameEnterPressed()
        {
        }

        #endregion

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFilenameKeyDown(object sender, KeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
        }

        #endregion

    }
}
