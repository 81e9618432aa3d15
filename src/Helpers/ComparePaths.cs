using System;
using System.Collections.Generic;

namespace Melratra.Helpers
{
    /// <summary>
    /// Two entries are equal when their full paths are, ignoring case as Windows does.
    /// </summary>
    internal class ComparePaths : IEqualityComparer<FileFolderDataBase>
    {
        public bool Equals(FileFolderDataBase x, FileFolderDataBase y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return string.Equals(x.FullPath, y.FullPath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(FileFolderDataBase obj)
        {
            return obj?.FullPath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullPath);
        }
    }
}
