// Stands in for Microsoft.Xaml.Behaviors.Wpf's Behavior<T> (namespace Microsoft.Xaml.Behaviors):
// the base of a behaviour attached to one element, reached as AssociatedObject. Nothing in the
// program attaches one, so only the members its one behaviour overrides and reads are here.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
