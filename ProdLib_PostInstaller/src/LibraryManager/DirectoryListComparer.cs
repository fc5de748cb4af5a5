using System;
using System.Collections.Generic;
using System.IO;

namespace LibraryManager
{
    /// <summary>
    /// Orders groups of same-named folders (one entry per add-on file found below the folder) so that
    /// the group holding the most add-ons comes first; groups of equal size are ordered by name.
    /// </summary>
    public class DirectoryListComparer : IComparer<List<DirectoryInfo>>
    {
        public int Compare(List<DirectoryInfo> x, List<DirectoryInfo> y)
        {
            int result = y.Count.CompareTo(x.Count);
            if (result != 0)
                return result;
            return string.Compare(x[0].Name, y[0].Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
