using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using ModernWpf.Controls;
using System.Windows.Threading;

namespace Melratra
{
    public class PathListControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private cPath currentPath;
        private System.Windows.Point dragStartPoint;
        private PathData draggedItem;

        #region Fields

        public static readonly DependencyProperty mPath1Property;
        public static readonly DependencyProperty mPath2Property;
        public const string c_ExpanderDelimiter = ":::::!!!!!:::::";
        private List<string> expandersStates;
        internal System.Windows.Controls.ListBox PathListBox;
        private bool contentLoaded;

        #endregion
        #region Properties

        public Tuple<string, string> mPath1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public Tuple<string, string> mPath2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PathListControl()
        {
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reload()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPath2DEL(string mypath, string project = "")
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFromLeft(string project = "")
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFromRight(string project = "")
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFav(string project = "")
        {
        }

        #endregion

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshItems()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseMove(object sender, MouseEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartDrag(MouseEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDragEnter(object sender, DragEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDragOver(object sender, DragEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDrop(object sender, DragEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnPath1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnPath2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateExpanderState(Expander expander, RoutedEventArgs e, bool isExpanded)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOpenInOtherPaneClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEditClick(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHeaderMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHeaderMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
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

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
        }

        #endregion

        #region Static Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PathListControl()
        {
            mPath1Property = DependencyProperty.Register("m", typeof(Tuple<string, string>), typeof(PathListControl), new PropertyMetadata(OnPath1Changed));
            mPath2Property = DependencyProperty.Register("m", typeof(Tuple<string, string>), typeof(PathListControl), new PropertyMetadata(OnPath2Changed));
        }

        #endregion


        public List<string> ExpandersStates
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
