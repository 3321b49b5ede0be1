/*
 * Describes a grid column and the ordered column collection of a data grid. A column carries the
 * same four color pairs as the grid (data, alternate data, entry and heading), its binding names
 * (BoundName, DataField, ReferenceField), sort flags and layout. Most members are read-only.
 * Format, Type, Length, Visible, VisibleDefault, UseColors, IsConfirmed and WidthChars can be set.
 */
using System;
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Fields
{
    public interface IDataGridColumn : IObjectAccessor
    {
        Boolean AllowSort { get; }
        DataGridAlignment Alignment { get; }
        Boolean CanMove { get; }
        Boolean CanDelete { get; }
        String Choices { get; }
        LookColor DataBackColor { get; }
        LookColor DataForeColor { get; }
        LookColor DataAltBackColor { get; }
        LookColor DataAltForeColor { get; }
        LookColor EntryBackColor { get; }
        LookColor EntryForeColor { get; }
        LookColor HeadingBackColor { get; }
        LookColor HeadingForeColor { get; }
        String BoundName { get; }
        Int32 ColumnID { get; }
        String DataField { get; }
        String DateFormat { get; }
        Boolean Enabled { get; }
        Format Format { get; set; }
        Int32 ImageIndex { get; }
        Int32 Index { get; }
        Boolean IsConfirmed { get; set;  }
        Boolean IsHostColumn { get; }
        Boolean IsHostColumnEditable { get; }
        Boolean IsSortAscending { get; }
        Boolean IsSortDescending { get; }
        Int32 Length { get; set; }
        String Name { get; }
        String ReferenceField { get; }
        String Text { get; }
        DataGridCellType Type { get; set;  }
        Int32 UnfoldedHostColumn { get; }
        Boolean UseColors { get; set;  }
        Boolean Visible { get; set;  }
        Boolean VisibleDefault { get; set;  }
        /// <summary>
        /// Width is a get-only Int32, while WidthChars is a settable Double.
        /// </summary>
        Int32 Width { get; }
        Double WidthChars { get; set; }

        void Copy(IDataGridColumn column);
    }
    /// <summary>
    /// Add and Insert take only the new column's text and return an IDataGridColumn, and further
    /// settable members are adjusted through that returned object. Remove takes the column object
    /// rather than a position.
    /// </summary>
    public interface IDataGridColumns : IEnumerable<IDataGridColumn>, IMove
    {
        Int32 Count { get; }
        IDataGridColumn this[Int32 index] { get; }

        IDataGridColumn Add(String text);
        IDataGridColumn Insert(Int32 index, String text);
        void Remove(IDataGridColumn column);
    }
}
