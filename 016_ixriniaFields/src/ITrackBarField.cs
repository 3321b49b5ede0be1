using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Track bar control
    /// </summary>
    public interface ITrackBarField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IVariableFacet
    {
        /// <summary>
        /// Gets or sets the value to be added or subtracted to the value property when
        /// the scroll box is moved a large distance
        /// </summary>
        int LargeChange { get; set; }
        /// <summary>
        /// Gets or sets the maximum value for the track bar
        /// </summary>
        int Max { get; set; }
        /// <summary>
        /// Gets or sets the minimum value for the track bar
        /// </summary>
        int Min { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the value of the track bar changes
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
        /// Gets or sets the expression to execute when the field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the orientation of the track bar
        /// </summary>
        Orientation Orientation { get; set; }
        /// <summary>
        /// Gets or sets whether or not the selection of the track bar will be highlighted
        /// </summary>
        bool SelectRange { get; set; }
        /// <summary>
        /// Gets or sets the length of the selection
        /// </summary>
        int SelLength { get; set; }
        /// <summary>
        /// Gets or sets the starting point of the selection
        /// </summary>
        int SelStart { get; set; }
        /// <summary>
        /// Gets or sets the value to be added or subtracted to the value property when the
        /// scroll box is moved a small distance
        /// </summary>
        int SmallChange { get; set; }
        /// <summary>
        /// Gets or sets how many ticks are placed on the track bar
        /// </summary>
        int TickFrequency { get; set; }
        /// <summary>
        /// Gets or sets the style of tick marks on the track bar
        /// </summary>
        TickStyle TickStyle { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the current value of the scroll box in a track bar
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
