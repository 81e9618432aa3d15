/*
 * Flags; NoRepeat is 0x4000, far above Shift and Win, so no bits overlap.
 */
using System;

namespace Melratra
{
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        NoRepeat = 0x4000,
        Shift = 4,
        Win = 8
    }
}
