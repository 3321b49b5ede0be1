/*
 * Specifies a date entry field with a drop-down calendar. It covers the calendar colors and
 * CalendarID, a SelectedDate typed as System.DateTime, the date formats, data binding through
 * DataField and DataSource, and event hooks held as strings.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Objects;
using DateTime = System.DateTime;

namespace ixrinia.Fields
{
    public interface IDateComboField : IField, IFontFacet, IColorsFacet, IBackColorFacet, ITextFacet, IVariableFacet, IChangeFacet, IEventFacet, IAlignmentFacet,
        IObjectAccessor, IObjectMetaInfoAccessor
    {
        SimpleAlignment Alignment { get; set; }
        LookColor CalendarBackColor { get; set; }
        LookColor CalendarCellBackColor { get; set; }
        LookColor CalendarCellForeColor { get; set; }
        CalendarID CalendarID { get; set; }
        LookColor CalendarSelectedBackColor { get; set; }
        LookColor CalendarTodayColor { get; set; }
        LookColor CalendarTrailingForeColor { get; set; }
        String DataField { get; set; }
        String DataSource { get; set; }
        String DateFormat { get; set; }
        /// <summary>
        /// DateFormat can be set, but DisplayDateFormat is get-only, so the shown format cannot be
        /// assigned directly.
        /// </summary>
        String DisplayDateFormat { get; }
        Format Format { get; set; }
        bool GroupStart { get; set; }   
        String OnChange { get; set; }
        String OnClick { get; set; }
        String OnDblClick { get; set; }
        String OnDropDown { get; set; }
        String OnGotFocus { get; set; }
        String OnLostFocus { get; set; }
        String Placeholder { get; set; }
        Boolean ReadOnly { get; set; }
        DateTime SelectedDate { get; set; }
        String ToolTipText { get; set; }
        Boolean Uppercase { get; set; }

        /// <summary>
        /// Click returns a TriggerResult, unlike the String OnClick handler property.
        /// </summary>
        TriggerResult Click();
    }
}
