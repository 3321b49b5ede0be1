using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Scrollbar control
    /// </summary>
    public interface IScrollBarField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered
    {
        /// <summary>
        /// Gets or sets the value to be added or subtracted to the value property when
        /// the scroll box is moved a large distance
        /// </summary>
        int LargeChange { get; set; }
        /// <summary>
        /// Gets or sets the maximum value for the scroll bar
        /// </summary>
        int Max { get; set; }
        /// <summary>
        /// Gets or sets the minimum value for the scroll bar
        /// </summary>
        int Min { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the value of the scroll bar changes
        /// </summary>
        string OnChange { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expresssion to execute when double-clicked
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the orientation of the scroll bar
        /// </summary>
        Orientation Orientation { get; set; }
        /// <summary>
        /// Gets or sets the value to be added or subtracted to the value property when the
        /// scroll box is moved a small distance
        /// </summary>
        int SmallChange { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the current value of the scroll box in a scroll bar
        /// </summary>
        int Value { get; set; }
        /// <summary>
        /// Gets or sets the variable to which the scroll bar's value will be bound
        /// </summary>
        string Variable { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
