using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>
    /// Interface to form Panel control
    /// </summary>
    public interface IPanelField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlCanvas, IBackColorFacet
    {
        /// <summary>
        /// Gets or sets whether a control allows dropping
        /// </summary>
        bool AllowDrop { get; set; }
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
        /// Gets or sets a collection of file names after a drop has been performed
        /// </summary>
        Collection DroppedFiles { get; set; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>Expression to evaluate when clicked</summary>
        string OnClick { get; set; }
        /// <summary>Expression to evaluate when double-clicked</summary>
        string OnDblClick { get; set; }
        /// <summary>Expression to evaluate after a drop</summary>
        string OnDrop { get; set; }
        /// <summary>Expression to evaluate when cursor/mouse enters the control</summary>
        string OnMouseEnter { get; set; }
        /// <summary>Expression to evaluate when cursor/mouse exits the control</summary>
        string OnMouseExit { get; set; }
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
