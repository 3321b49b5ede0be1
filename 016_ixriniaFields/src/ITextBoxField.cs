using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Input-type controls that can accept variable input
    /// </summary>
    public interface ITextBoxField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IFontFacet, IColorsFacet, IBackColorFacet, ITextFacet, IVariableFacet, IChangeFacet
    {
        /// <summary>
        /// Gets or sets the flag to indicate the alignment behavior for the input field upon field exit
        /// </summary>
        SimpleAlignment Alignment { get; set; }
        /// <summary>
        /// Gets or sets the name of the data field from which to populate the input value, if data-binding is enabled
        /// </summary>
        string DataField { get; set; }
        /// <summary>
        /// Gets or sets the data source for the field, if data-binding is enabled
        /// </summary>
        string DataSource { get; set; }
        /// <summary>
        /// Gets or sets the display format of the input field, if data-binding is enabled
        /// </summary>
        string DisplayFormat { get; set; }
        /// <summary>
        /// Gets or sets whether to display the complete field screen line or just the FieldLength characters
        /// </summary>
        bool DisplayHostLineBreak { get; set; }
        /// <summary>
        /// Gets or sets the format of the field
        /// </summary>
        Format Format { get; set; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the input type of the field
        /// </summary>
        InputType InputType { get; set; }
        /// <summary>
        /// Gets or sets value to indicate the text box is a password input type
        /// </summary>
        bool IsPassword { get; }
        /// <summary>
        /// Gets or sets the flag to indicate whether or not to display all the text
        /// or just visible characters
        /// </summary>
        bool MultiLine { get; set; }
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
        /// Gets or sets the expression to execute when the cursor enters the field
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the cursor exits the field
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the password character to display on the field or underline
        /// </summary>
        string PasswordChar { get; set; }
        /// <summary>
        /// Gets or sets the placeholder text for the input field
        /// </summary>
        string Placeholder { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate whether or not the field accepts changes on web-forms
        /// </summary>
        bool ReadOnly { get; set; }
        /// <summary>
        /// Gets or sets whether the field has a spell checking capability
        /// </summary>
        bool SpellCheck { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the multi-line field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets whether the field automatically uppercases the field content as it is keyed in
        /// </summary>
        bool Uppercase { get; set; }

        /// <summary>
        /// Gets or sets flag to indicate the input field has a fixed length
        /// </summary>
        bool Fixed { get; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
