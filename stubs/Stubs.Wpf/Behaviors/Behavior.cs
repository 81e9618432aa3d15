// Stands in for Microsoft.Xaml.Behaviors.Wpf's Behavior<T> (namespace Microsoft.Xaml.Behaviors):
// a piece of behaviour attached to one element, which it reaches as AssociatedObject between
// OnAttached and OnDetaching.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
