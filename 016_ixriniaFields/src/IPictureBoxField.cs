using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to the field type 'picturebox'</summary>
    public interface IPictureBoxField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IBackColorFacet, IExtendedBuddyFacet, IBuddyFacet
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
        /// Gets or sets the picture for the field when disabled
        /// </summary>
        string DisabledPicture { get; set; }
        /// <summary>
        /// Gets or sets the picture for the field when clicked down
        /// </summary>
        string DownPicture { get; set; }
        /// <summary>
        /// Gets or sets a collection of file names after a drop has been performed
        /// </summary>
        Collection DroppedFiles { get; set; }
        /// <summary>
        /// Gets or sets the value to indicate that this is the first field in a group
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the hover color
        /// </summary>
        LookColor HoverColor { get; set; }
        /// <summary>
        /// Gets or sets the picture for the field when the cursor hovers over it
        /// </summary>
        string HoverPicture { get; set; }
        /// <summary>
        /// Gets or sets the URL to which to redirect on a click
        /// </summary>
        string Hyperlink { get; set; }
        /// <summary>
        /// Gets or sets the transparency value.
        /// </summary>
        LookColor MaskColor { get; set; }
        /// <summary>Expression to evaluate when clicked</summary>
        string OnClick { get; set; }
        /// <summary>Expression to evaluate when double-clicked</summary>
        string OnDblClick { get; set; }
        /// <summary>Expression to evaluate after a drop</summary>
        string OnDrop { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>Expression to evaluate when cursor/mouse enters the control</summary>
        string OnMouseEnter { get; set; }
        /// <summary>Expression to evaluate when cursor/mouse exits the control</summary>
        string OnMouseExit { get; set; }
        /// <summary>
        /// Gets or sets the picture for the field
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
        /// Gets or sets the binary data for the image.
        /// </summary>
        object PictureData { get; set; }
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
        /// Gets or sets whether a control in a panelfield takes the focus on click
        /// </summary>
        bool TakeFocusOnClick { get; set; }
        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets whether to change color when the picture has the mouse
        /// </summary>
        bool UseHoverColor { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate the use of the mask color
        /// </summary>
        bool UseMaskColor { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
    }

}
