/*
 * Subfile rules: the markers searched for on subfile screens, and switches for column and field
 * detection, the default option, sorting, block size, column fitting, scrollbar and option column
 * hiding, and record loading.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface ISubfileRules
    {
        IEnumerable<ISubMarker> SubMarkers { get; }

        bool AutoDetectColumns { get; }
        bool AutoDetectAlignedFields { get; }
        string DefaultOption { get; }
        bool AllowSortDefault { get; }
        int BlockSize { get; }
        bool AddNewDatabaseFields { get; }
        bool AutoFitColumns { get; }
        bool AutoHideVerticalScrollbar { get; }
        bool AutoHideOptionColumn { get; }
        bool LoadAllRecords { get; }
    }
}
