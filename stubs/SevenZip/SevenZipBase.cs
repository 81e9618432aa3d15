// Stands in for SevenZipSharp's SevenZipBase (namespace SevenZip): the path of the native 7-Zip
// library, handed on to the served SharpSevenZip.
using SharpSevenZip;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// Sets the native 7-Zip library (7z.dll or 7z64.dll) that every compressor and extractor
        /// loads.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            SharpSevenZipBase.SetLibraryPath(libraryPath);
        }
    }
}
