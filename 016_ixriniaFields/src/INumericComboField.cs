using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Input-type controls that can accept variable input
    /// </summary>
    public interface INumericComboField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IFontFacet, IColorsFacet, IBackColorFacet, ITextFacet, IVariableFacet
    {
        /// <summary>
        /// Gets or sets the flag to indicate the alignment behavior for the input field upon field exit
        /// </summary>
        SimpleAlignment Alignment { get; set; }
        /// <summary>
        /// Gets or sets the background color for the pop-up calculator
        /// </summary>
        LookColor CalculatorBackColor { get; set; }
        /// <summary>
        /// Gets or sets the color for the pop-up calculator button text
        /// </summary>
        LookColor CalculatorButtonForeColor { get; set; }
        /// <summary>
        /// Gets or sets the color applied to the highlighted pop-up calculator button
        /// </summary>
        LookColor CalculatorHighlightForeColor { get; set; }
        /// <summary>
        /// Gets or sets the name of the data field from which to populate the drop-down list values, if data-binding is enabled
        /// </summary>
        string DataField { get; set; }
        /// <summary>
        /// Gets or sets the data source for the field, if data-binding is enabled
        /// </summary>
        string DataSource { get; set; }
        /// <summary>
        /// Gets or sets the symbol used for the decimal point
        /// </summary>
        string DecimalSymbol { get; set; }
        /// <summary>
        /// Gets or sets the symbol used for the digit grouping character
        /// </summary>
        string DigitGroupingSymbol { get; set; }
        /// <summary>
        /// Gets or sets the format of the field
        /// </summary>
        Format Format { get; set; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the cursor is moved off the field
        /// </summary>
        string OnChange { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when double-clicked
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when a value is selected from the drop-down list
        /// </summary>
        string OnDropDown { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the cursor enters the field
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the cursor exits the field
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate whether or not the field accepts changes on web-forms
        /// </summary>
        bool ReadOnly { get; set; }
        /// <summary>
        /// Gets or sets the numeric formatting string
        /// </summary>
        string NumericFormat { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets whether the field automatically uppercases the field content as it is keyed in
        /// </summary>
        bool Uppercase { get; set; }

        /// <summary>
        /// Triggers a change event
        /// </summary>
        void Change();
        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
