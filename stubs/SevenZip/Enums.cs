// Stands in for SevenZipSharp's archive options (namespace SevenZip). Each value is handed on to
// the SharpSevenZip value of the same name.
using System;

namespace SevenZip
{
    /// <summary>
    /// The formats SharpSevenZip can write, in its order: WindowCompress lists every name, with Zip
    /// second.
    /// </summary>
    public enum OutArchiveFormat
    {
        SevenZip,
        Zip,
        GZip,
        BZip2,
        Wim,
        Tar,
        XZ
    }

    public enum CompressionLevel
    {
        Normal
    }

    public enum CompressionMethod
    {
        Default
    }

    public enum CompressionMode
    {
        Create
    }

    internal static class EnumMap
    {
        /// <summary>
        /// The SharpSevenZip value with the same name as the given one.
        /// </summary>
        internal static T To<T>(Enum value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }
    }
}
