/*
 * Describes one list view column header with property-change notification; every member except
 * Index can be set.
 */
using System;
using System.ComponentModel;

using ixrinia.Objects;

namespace ixrinia.Fields
{
    public interface IListViewColumnHeader : INotifyPropertyChanged
    {
        ListViewColumnAlignment Alignment { get; set; }
        Int32 Icon { get; set; }
        Int32 Index { get;  }
        String Tag { get; set; }
        String Text { get; set;  }
        Int32 Width { get; set;  }
    }
}
