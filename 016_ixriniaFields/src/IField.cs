/*
 * Defines the members shared by the field contracts derived from it. These are the owning Screen
 * and Parent, identity (ID, Name, ParentID), host-screen position and attributes, layout and pixel
 * geometry, and focus and visibility flags. Host-side members such as HostRow, HostText, FFW and
 * CCSID are get-only. Left, Top, Width, Height, TabIndex and Visible can be set.
 */
using System;

using ixrinia.Communications;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IField : IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        /// <summary>
        /// Screen and Parent are both settable, so the owner links are assigned from outside the
        /// field.
        /// </summary>
        IScreen Screen { get; set; }
        IField Parent { get; set; }

        ControlType Type { get; }
        /// <summary>
        /// HostRow, HostColumn and HostLength are get-only and separate from Row and Column, which
        /// are also get-only.
        /// </summary>
        Int32 HostRow { get; }
        Int32 HostColumn { get; }
        Int32 HostLength { get; }
        String HostText { get; }
        Boolean IsAdded { get; set; }
        Boolean IsAutoEnter { get; }
        Boolean IsRightToLeft { get; }
        FieldFormatWord FFW { get; }
        Int32 CCSID { get; }
        DbcsType DBCSType { get; }      
        Int32 Column { get; }
        String CssClass { get; set; }
        Boolean Enabled { get; set;  }
        Int32 FormControlsCollectionIndex { get; }
        Int32 ID { get; }
        IFieldLayout Layout { get; }
        Boolean Locked { get; set;  }
        String Name { get; set; }
        Int32 ParentID { get; }
        Int32 TabIndex { get; set; }
        Boolean TabStop { get; set; }
        Int32 Row { get; }
        String Summary { get; }
        String Tag { get; set; }
        Boolean Visible { get; set; }
        Int32 ZOrder { get; set; }
        // Position and size in pixels (the web front end, obderio 040, lays controls out with them).
        Int32 Left { get; set; }
        Int32 Top { get; set; }
        Int32 Width { get; set; }
        Int32 Height { get; set; }
        String CssDisplayCategoryName { get; }

        /// <summary>
        /// Copy takes another IField as its source; UpdateHostCursorPosition takes no arguments.
        /// </summary>
        void Copy(IField field);
        void UpdateHostCursorPosition();
    }
}
