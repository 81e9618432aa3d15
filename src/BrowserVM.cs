/*
 * Exposes a browser's current SharedPath and an active flag as dependency properties on a
 * DependencyObject, so both can be bound, styled or animated like control properties.
 */
using Melratra;
using System.Windows;
namespace Melratra
{
    public class BrowserVM : DependencyObject
    {
        public BrowserVM()
        {
        }

        internal SharedPath CurrentPath
        {
            get { return (SharedPath)GetValue(CurrentPathProperty); }
            set { SetValue(CurrentPathProperty, value); }
        }

        /// <summary>
        /// Only a change callback is supplied, so the default value of CurrentPath is null until
        /// something assigns it.
        /// </summary>
        public static readonly DependencyProperty CurrentPathProperty =
            DependencyProperty.Register("CurrentPath", typeof(SharedPath), typeof(BrowserVM), new PropertyMetadata(OnPathChanged));

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
        }

        public bool IsActiveBrowser
        {
            get { return (bool)GetValue(IsActiveBrowserProperty); }
            set { SetValue(IsActiveBrowserProperty, value); }
        }

        public static readonly DependencyProperty IsActiveBrowserProperty =
            DependencyProperty.Register("IsActiveBrowser", typeof(bool), typeof(BrowserVM), new PropertyMetadata(null));
    }
}
