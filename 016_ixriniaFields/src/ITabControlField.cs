using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to tabcontrol field type</summary>
    public interface ITabControlField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlContainerField, IFontFacet
    {
        /// <summary>
        /// Gets or sets the index of the active child tab page
        /// </summary>
        int ActivePageIndex { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate the placement of tabs
        /// </summary>
        TabAlignment Alignment { get; set; }
        /// <summary>
        /// Gets or setes whether tab looks different when hovering over it
        /// </summary>
        bool HotTrack { get; set; }
        /// <summary>
        /// Gets or sets a user-defined list of tab page icons
        /// </summary>
        string ImageList { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate that tabs can be rendered on more than one row
        /// </summary>
        bool MultiLine { get; set; }
        /// <summary>
        /// Gets or sets the expresssion to execute on click event
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute on double-click
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when a tab page gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when a tab page loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when tab change occurs
        /// </summary>
        string OnSelChanged { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when tab change is requested
        /// </summary>
        string OnSelChanging { get; set; }
        /// <summary>
        /// Gets or sets whether the tabs are to similar sizes or left at their natural size
        /// </summary>
        TabSizeMode SizeMode { get; set; }
        /// <summary>
        /// Gets the collection of tab pages owned by the tab control
        /// </summary>
        ITabPageCollection TabPages { get; }
        /// <summary>
        /// Gets or sets the style of tabs user to show currently selected tab
        /// </summary>
        TabStyle TabStyle { get; set; }
        /// <summary>
        /// Gets or sets whether or not a control in a panelfield takes the focus on click events
        /// </summary>
        bool TakeFocusOnClick { get; set; }
        /// <summary>
        /// Gets or sets the variable to which the tab control value is bound to
        /// </summary>
        string Variable { get; set; }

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
