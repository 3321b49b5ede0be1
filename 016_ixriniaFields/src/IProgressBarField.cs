using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to Progress Bar</summary>
    public interface IProgressBarField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IVariableFacet
    {
        /// <summary>
        /// Gets or sets the maximum value for the progress bar
        /// </summary>
        int Max { get; set; }
        /// <summary>
        /// Gets or sets the minimum value for the progress bar
        /// </summary>
        int Min { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the value of the progress bar changes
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
        /// Gets or sets the orientation of the progress bar
        /// </summary>
        Orientation Orientation { get; set; }
        /// <summary>
        /// Gets or sets the scrolling mode for the progress bar
        /// </summary>
        Scrolling Scrolling { get; set; }
        /// <summary>
        /// Gets or sets the the tooltip value
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the current percentage value of the progress bar
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
