/*
 * A Panel subclass that keeps a string, a TextData bundle and a GlyphRun for its own drawing in
 * OnRender, and keeps handlers for a layout-changed notification.
 */
using Melratra;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace GlyphLayout
{
    internal class GlyphPanel : System.Windows.Controls.Panel
    {
        private TextData textData;
        private string Text;
        private GlyphRun glyphRun;
        /// <summary>
        /// Backing delegate for the layout-changed handlers that AddLayoutChanged and
        /// RemoveLayoutChanged manage.
        /// </summary>
        private EventHandler layoutChanged;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GlyphPanel()
        {
        }

        #endregion

        #region Protected Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext drawingContext)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Takes an EventHandler and carries SpecialName, the shape the compiler gives an event's
        /// add accessor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void AddLayoutChanged(EventHandler value)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void RemoveLayoutChanged(EventHandler value)
        { }

        /// <summary>
        /// Protected and virtual, so a derived panel can change how the layout-changed notification
        /// is raised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnLayoutChanged(EventArgs e)
        {
        }

        #endregion

        #region Private Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateGlyphRun()
        {
        }

        #endregion

    }
}
