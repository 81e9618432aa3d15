/*
 * A WPF element that holds a cMetadataDocument in a dependency property and draws in OnRender. The
 * property is registered with AffectsRender, so assigning a new document invalidates the visual
 * and WPF calls OnRender again; OnMetadataDocumentChanged is the callback for each value change.
 */
using Melratra;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace MetadataRendering
{
    internal class MetadataElement : FrameworkElement
    {
        public static readonly DependencyProperty MetadataDocumentProperty;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataElement()
        { }

        #endregion

        #region Protected Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        { }

        #endregion

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnMetadataDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Wrapper over GetValue and SetValue; bindings and styles set the dependency property
        /// directly and skip this setter, so per-change logic belongs in the changed callback.
        /// </summary>
        public cMetadataDocument MetadataDocument
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (cMetadataDocument)GetValue(MetadataDocumentProperty); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetValue(MetadataDocumentProperty, value); }
        }

        #endregion

        #region Static Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MetadataElement()
        {
            // The default value is null, so OnRender gets null until a document is assigned.
            MetadataDocumentProperty = DependencyProperty.Register("c", typeof(cMetadataDocument), typeof(MetadataElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMetadataDocumentChanged));
        }

        #endregion

    }
}
