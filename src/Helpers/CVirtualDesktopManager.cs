namespace Melratra.Helpers {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The shell's VirtualDesktopManager COM class; it implements <see cref="IVirtualDesktopManager" />.
    /// </summary>
    [ComImport]
    [Guid("aa509086-5ca9-4c25-8f95-589d3c07b48a")]
    public class CVirtualDesktopManager {
    }
}
