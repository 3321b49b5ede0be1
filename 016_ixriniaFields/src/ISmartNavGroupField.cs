using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Interfaces to group buttons for smart navigation bar
    /// </summary>
    public interface ISmartNavGroupField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlCanvas, IBackColorFacet, ICaptionFacet
    {
        /// <summary>
        /// Gets or sets whether a control allows dropping
        /// </summary>
        bool AllowDrop { get; set; }
        /// <summary>
        /// Gets or sets the background color of an button
        /// </summary>
        LookColor ButtonBackColor { get; set; }
        /// <summary>
        /// Gets or sets the foreground color of an button
        /// </summary>
        LookColor ButtonForeColor { get; set; }
        /// <summary>
        /// Gets or sets the selected color of an button
        /// </summary>
        LookColor ButtonSelectedColor { get; set; }
        /// <summary>
        /// Gets or sets a collection of file names after a drop has been performed
        /// </summary>
        Collection DroppedFiles { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the group
        /// </summary>
        int Index { get; set; }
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
        /// Gets or sets the expression to evaluate when the cursor enters the field
        /// </summary>
        string OnMouseEnter { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the cursor exits the field
        /// </summary>
        string OnMouseExit { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
