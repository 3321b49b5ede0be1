using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    /// <summary>Interface to tree view  field type</summary>
    public interface ITreeViewField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IFontFacet
    {
        /// <summary>
        /// Gets or sets whether a control allows dropping
        /// </summary>
        bool AllowDrop { get; set; }
        /// <summary>
        /// Gets or sets the background color for the field
        /// </summary>
        LookColor BackColor { get; set; }
        /// <summary>
        /// Gets or sets the border style for the field
        /// </summary>
        ListViewBorderStyle BorderStyle { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether allows checkboxes are displayed
        /// on nodes
        /// </summary>
        bool CheckBoxes { get; set; }
        /// <summary>
        /// Gets or sets a collection of file names after a drop has been performed
        /// </summary>
        Collection DroppedFiles { get; set; }
        /// <summary>
        /// Gets or sets the first node displayed in the visible area of the tree-view control
        /// </summary>
        ITreeViewNode FirstVisibleNode { get; set; }
        /// <summary>
        /// Gets or sets the foreground color for the field
        /// </summary>
        LookColor ForeColor { get; set; }
        /// <summary>
        /// Gets or sets whether or not a flag indicating to hide selection
        /// </summary>
        bool HideSelection { get; set; }
        /// <summary>
        /// Gets or sets wheter or not a node in the list changes color when the cursor hovers over it
        /// </summary>
        bool HotTracking { get; set; }
        /// <summary>
        /// Gets or sets the imagelist of icons for the field - separated by pipe character
        /// </summary>
        string Icons { get; set; }
        /// <summary>
        /// Gets or sets whether or not a flag to indicate to enable edit labels
        /// </summary>
        bool LabelEdit { get; set; }
        /// <summary>
        /// Gets or sets the node last clicked
        /// </summary>
        ITreeViewNode LastClickedNode { get; set; }
        /// <summary>
        /// Get the properties of the last item clicked, if such
        /// </summary>
        string LastItemClicked { get; }
        /// <summary>
        ///     Gets or sets the style of line used to connect nodes in the TreeView.
        /// </summary>
        TreeViewLineStyle LineStyle { get; set; }

        /// <summary>
        /// Gets the collection of node objects assigned to the tree view
        /// </summary>
        ITreeViewNodeCollection Nodes { get; }
        /// <summary>
        /// Gets or sets the expression to execute when the label edit is complete
        /// </summary>
        string OnAfterLabelEdit { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the label edit begins
        /// </summary>
        string OnBeforeLabelEdit { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field is clicked
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when any node in the tree collapses
        /// </summary>
        string OnCollapse { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute after a drop
        /// </summary>
        string OnDrop { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when any node in the tree expands
        /// </summary>
        string OnExpand { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field gets the focus
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field loses the focus
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the treeview node checked
        /// </summary>
        string OnNodeCheck { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field is clicked and a node is selected
        /// </summary>
        string OnNodeClick { get; set; }
        /// <summary>
        /// Gets or sets the expression to execute when the field is double-clicked and a node is selected
        /// </summary>
        string OnNodeDoubleClick { get; set; }
        /// <summary>
        /// Gets or sets a state icon list from use in web-forms
        /// </summary>
        string StateIcons { get; set; }
        /// <summary>
        /// Gets or sets the style of lines to use for nodes
        /// </summary>
        TreeViewStyle Style { get; set; }
        /// <summary>
        /// Gets or sets the tooltip for the field
        /// </summary>
        string ToolTipText { get; set; }
        /// <summary>
        /// Gets or sets the variable to which the tree view value will be bound
        /// </summary>
        string Variable { get; set; }

        /// <summary>
        /// Triggers a click event
        /// </summary>
        TriggerResult Click();
        /// <summary>
        /// Processes a tree node to ensure it is visible in the view
        /// </summary>
        /// <param name="node">node to check for visibility</param>
        void EnsureVisible(object node);
        /// <summary>
        /// Gets the first visible node
        /// </summary>
        /// <returns>The first visible node</returns>
        ITreeViewNode GetFirstVisible();
    }
}
