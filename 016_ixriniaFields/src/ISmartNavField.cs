using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to smart navigation bar</summary>
    public interface ISmartNavField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlContainerField, IFontFacet
    {
        /// <summary>
        /// Gets or sets the active group index
        /// </summary>
        int ActiveGroupIndex { get; set; }
        /// <summary>
        /// Gets or sets whether a control allows dropping
        /// </summary>
        bool AllowDrop { get; set; }
        /// <summary>
        /// Gets or sets the border color for the field
        /// </summary>
        LookColor BorderColor { get; set; }
        /// <summary>
        /// Gets the collection of groups of the navigation bar
        /// </summary>
        ISmartNavGroupCollection Groups { get; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field is clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field is double-clicked
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate after a drop
        /// </summary>
        string OnDrop { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the cursor enters the field
        /// </summary>
        string OnMouseEnter { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the cursor exits the field
        /// </summary>
        string OnMouseExit { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when group change occurs
        /// </summary>
        string OnSelChanged { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when group change is requested
        /// </summary>
        string OnSelChanging { get; set; }
        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        string ToolTipText { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
