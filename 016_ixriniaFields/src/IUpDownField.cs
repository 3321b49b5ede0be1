using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Field to modify other fields</summary>
    public interface IUpDownField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IBuddyFacet, IVariableFacet
    {
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the maximum value for the updown control
        /// </summary>
        int Max { get; set; }
        /// <summary>
        /// Gets or sets the minimum value for the updown control
        /// </summary>
        int Min { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the field changes value
        /// </summary>
        string OnChange { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the down button is clicked
        /// </summary>
        string OnDownClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the up button is clicked
        /// </summary>
        string OnUpClick { get; set; }
        /// <summary>
        /// Gets or sets the orientation of the updown control
        /// </summary>
        Orientation Orientation { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the current value of the control
        /// </summary>
        int Value { get; set; }
        /// <summary>
        /// Gets or sets whether to wrap around at min and max values
        /// </summary>
        bool Wrap { get; set; }

        /// <summary>
        /// Triggers a change event
        /// </summary>
        void Change();
        /// <summary>
        /// Triggers a down-button click event
        /// </summary>
        void DownClick();
        /// <summary>
        /// Triggers an up-button click event
        /// </summary>
        void UpClick();
    }
}
