/*
 * Flags over a uint where each member is one bit, so values combine with | and are tested with &;
 * bit 3 (value 8) has no member. NotExist sets all 32 bits, so a test for any flag on it succeeds.
 */
using System;

namespace Melratra
{
    [Flags]
    public enum FileAttributesEx : uint
    {
        Readonly = 1 << 0, //1 << 0
        Hidden = 1 << 1, //1 << 1
        System = 1 << 2, //1 << 2
        Directory = 1 << 4,
        Archive = 1 << 5,
        Device = 1 << 6,
        Normal = 1 << 7,
        Temporary = 1 << 8,
        SparseFile = 1 << 9,
        ReparsePoint = 1 << 10,
        Compressed = 1 << 11,
        Offline = 1 << 12,
        NotContentIndexed = 1 << 13,
        Encrypted = 1 << 14,
        IntegrityStream = 1 << 15,
        Virtual = 1 << 16,
        NoScrubData = 1 << 17,
        RecallOnOpen = 1 << 18,
        Pinned = 1 << 19,
        Unpinned = 1 << 20,
        U200000 = 1 << 21,
        RecallOnDataAccess = 1 << 22, //1 << 22
        U800000 = 1 << 23, //1 << 23
        U1000000 = 1 << 24, //1 << 24
        U2000000 = 1 << 25, //1 << 25
        U4000000 = 1 << 26, //1 << 26
        U8000000 = 1 << 27, //1 << 27
        U10000000 = 1 << 28, //1 << 28
        U20000000 = 1 << 29, //1 << 29
        U40000000 = 1 << 30, //1 << 30
        /// <summary>
        /// The u suffix is needed here: int 1 &lt;&lt; 31 is negative and cannot be a uint
        /// constant.
        /// </summary>
        U80000000 = 1u << 31, //1 << 31
        NotExist = uint.MaxValue
    }
}
