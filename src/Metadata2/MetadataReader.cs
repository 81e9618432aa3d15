/*
 * Offers one static loader that builds a cMetadataImage from a string key and a FileMetadata
 * value.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell;
using Melratra;

namespace Metadata2
{
    internal class MetadataReader
    {
        public static cMetadataImage LoadMetadataImage(string sKey, FileMetadata fm)
        {
            return null;
        }
    }
}
