/*
 * Flags built from powers of two; None is zero, meaning no flag is set.
 */
using System;

namespace Melratra
{
    [Flags]
    public enum ItemSelectionStates
    {
        None = 0,
        Files = 1,
        Folders = 2,
        FoldersStillCalculating = 4,
        FoldersNoAccess = 8
    }
}
