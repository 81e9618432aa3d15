using System;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Shows the wait cursor over the whole program until disposed, then puts back the cursor
    /// that was set before.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previous;
        }
    }
}
