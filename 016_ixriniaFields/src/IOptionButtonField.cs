using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Interface to grouped option button Control
    /// </summary>
    public interface IOptionButtonField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IExtendedBuddyFacet, IBuddyFacet, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IVariableFacet, IMnemonicFacet, IChangeFacet
    {
        /// <summary>
        /// Gets or sets whether the field will blink
        /// </summary>
        bool Blink { get; set; }
        /// <summary>
        /// Gets or sets the border color for the field
        /// </summary>
        LookColor BorderColor { get; set; }
        /// <summary>
        /// Gets or sets the border style for the field
        /// </summary>
        BorderStyle BorderStyle { get; set; }
        /// <summary>
        /// Gets or sets the border width for the field
        /// </summary>
        int BorderWidth { get; set; }
        /// <summary>
        /// Gets the option button group name
        /// </summary>
        string GroupName { get; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the indicator that the field is checked
        /// </summary>
        bool IsChecked { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field state changes
        /// </summary>
        string OnChange { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field is clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field is double-clicked
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets whether or not a control in a panelfield takes the focus on click
        /// </summary>
        bool TakeFocusOnClick { get; set; }
        /// <summary>Text style</summary>
        TextStyle TextStyle { get; set; }
        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the value to be assigned when the field is activated
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
        /// <summary>
        /// Triggers a double-click event
        /// </summary>
        void DblClick();
        /// <summary>
        /// Triggers a got focus event
        /// </summary>
        void GotFocus();
        /// <summary>
        /// Triggers a lost focus event
        /// </summary>
        void LostFocus();
    }

}
