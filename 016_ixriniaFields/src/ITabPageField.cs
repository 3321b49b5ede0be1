using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to tabpage child of tab page control field type</summary>
    public interface ITabPageField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlCanvas, IColorsFacet, IBackColorFacet, ICaptionFacet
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
        /// Gets or sets the hover color
        /// </summary>
        LookColor HoverColor { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the icon in the tabcontrol's image list
        /// displayed on the tab page when the cursor hovers over it
        /// </summary>
        int HoverImageIndex { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the icon in the tabcontrol's image list
        /// displayed on the tab page
        /// </summary>
        int ImageIndex { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the tab page
        /// </summary>
        int Index { get; set; }
        /// <summary>
        /// Gets or sets the transparency value.
        /// </summary>
        LookColor MaskColor { get; set; }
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
        /// Gets or sets the name of a graphic/picture contained in the Pictures collection of the screen
        /// to be displayed as a background image for the container
        /// </summary>
        string Picture { get; set; }
        /// <summary>
        /// Gets or sets the alignment of the picture within the field
        /// </summary>
        PictureAlignment PictureAlignment { get; set; }
        /// <summary>
        /// Gets or sets the color of the picture
        /// </summary>
        PictureColor PictureColor { get; set; }
        /// <summary>
        /// Gets or sets the opacity of the image
        /// </summary>
        int PictureOpacity { get; set; }
        /// <summary>
        /// Gets or sets the quality of the picture
        /// </summary>
        PictureQuality PictureQuality { get; set; }
        /// <summary>
        /// Gets or sets the width and height of the picture
        /// </summary>
        PictureSize PictureSize { get; set; }
        /// <summary>
        /// Gets or sets the repeating style of the picture
        /// </summary>
        PictureTile PictureTile { get; set; }
        /// <summary>
        /// Gets or sets the foreground color of the text drawn on the selected tab
        /// </summary>
        LookColor SelectedForeColor { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the icon in the tabcontrol's image list
        /// displayed on the selected tab
        /// </summary>
        int SelectedImageIndex { get; set; }
        /// <summary>
        /// Gets or sets the tab color of the tab page
        /// </summary>
        LookColor TabColor { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate the use of the mask color for the field
        /// </summary>
        bool UseMaskColor { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
        /// <summary>
        /// Triggers a double-click event
        /// </summary>
        TriggerResult DblClick();
    }

}
