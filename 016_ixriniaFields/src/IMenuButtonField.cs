using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to menu buttons</summary>
    public interface IMenuButtonField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IExtendedBuddyFacet, IBuddyFacet, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IMnemonicFacet
    {
        /// <summary>
        /// Gets or sets whether the graphic/picture control will blink
        /// </summary>
        bool Blink { get; set; }
        /// <summary>
        /// Gets or sets the border color for the button
        /// </summary>
        LookColor BorderColor { get; set; }
        /// <summary>
        /// Gets or sets the border style for the button
        /// </summary>
        BorderStyle BorderStyle { get; set; }
        /// <summary>
        /// Gets or sets the border width for the button
        /// </summary>
        int BorderWidth { get; set; }
        /// <summary>
        /// Gets the button text
        /// </summary>
        string Choice { get; }
        /// <summary>
        /// Gets or sets a graphic/picture on a button when it is disabled.
        /// </summary>
        string DisabledPicture { get; set; }
        /// <summary>
        /// Gets or sets a graphic/picture on a button to indicate when the button is down
        /// </summary>
        string DownPicture { get; set; }
        /// <summary>
        /// Gets/sets whether this is the first control in a group of controls
        /// </summary>
        bool GroupStart { get; set; }
        /// <summary>
        /// Gets or sets the hover color
        /// </summary>
        LookColor HoverColor { get; set; }
        /// <summary>
        /// Gets or sets the indication that the picture is to change when the mouse is hovering over it.
        /// </summary>
        string HoverPicture { get; set; }
        /// <summary>
        /// Gets or sets a URL or path to which the control will link
        /// </summary>
        string Hyperlink { get; set; }
        /// <summary>
        /// Gets or sets the transparency value.
        /// </summary>
        LookColor MaskColor { get; set; }
        /// <summary>
        /// Flag to indicate that this button has a fixed width
        /// </summary>
        bool IsFixedWidth { get; }
        /// <summary>
        /// Gets or sets an expression that executes when a button is clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets an expression</summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression</summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets an expression to execute when cursor enters the menu button
        /// </summary>
        string OnMouseEnter { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when cursor exits the menu button
        /// </summary>
        string OnMouseExit { get; set; }
        /// <summary>
        /// Gets or sets the name of a graphic/picture contained in the Pictures collection of the screen
        /// </summary>
        string Picture { get; set; }
        /// <summary>
        /// Gets or sets whether or not the field takes the focus on a click
        /// </summary>
        bool TakeFocusOnClick { get; set; }
        /// <summary>Text style</summary>
        TextStyle TextStyle { get; set; }
        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets whether to change button color when it has the mouse
        /// </summary>
        bool UseHoverColor { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate the use of the picture mask color
        /// </summary>
        bool UseMaskColor { get; set; }
        /// <summary>
        /// Gets the flag to indicate the use of menu numbers
        /// </summary>
        bool UseMenuNumbers { get; }

        /// <summary>
        /// Invokes a click on the button
        /// </summary>
        TriggerResult Click();

        /// <summary>
        /// Invokes a focus on the menu button
        /// </summary>
        void GotFocus();
        /// <summary>
        /// Invokes a lost focus of the menu button
        /// </summary>
        void LostFocus();
        /// <summary>
        /// Invokes a mouse/focus enter on the menu button
        /// </summary>
        void MouseEnter();
        /// <summary>
        /// Invokes a mouse/focus exit on the menu button
        /// </summary>
        void MouseExit();
    }
}
