/*
 * Reads one Windows shell property of a file or folder by its property name and returns the value
 * as a string.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.WindowsAPICodePack.Shell;

namespace Melratra
{
    internal static class ColumnPropertiesHelper
    {
        public static string GetColumnProperty(string filePath, string prop)
        {
            try
            {
                ShellObject so = ShellObject.FromParsingName(filePath);
                // A missing property or a null value gives null here, while any exception from the
                // shell lookup makes the method return an empty string instead.
                string returnValue = so.Properties.GetProperty(prop)?.ValueAsObject?.ToString();
                so.Dispose();
                return returnValue;
            }
            catch
            { }
            return string.Empty;

        }
    }
}
