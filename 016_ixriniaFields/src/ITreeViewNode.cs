using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    /// <summary>
    /// Basic interface to nodes in a treeview control
    /// </summary>
    public interface ITreeViewNode: INotifyPropertyChanged
    {
        /// <summary>
        /// Backcolor override for the tree node
        /// </summary>
        LookColor BackColor { get; set; }
        /// <summary>
        /// Gets or sets whether or not the checkbox for this node is checked
        /// </summary>
        bool Checked { get; set; }
        /// <summary>
        /// Key path to the first immediate child node
        /// </summary>
        string Child { get; }
        /// <summary>
        /// Reference to the first immediate child node
        /// </summary>
        ITreeViewNode ChildNode { get; }
        /// <summary>
        /// Gets the immediate children nodes of untill the end of siblings to this hierarchy
        /// </summary>
        IList<ITreeViewNode> Children { get; }
        /// <summary>
        /// Gets or sets whether or not the node is expanded
        /// </summary>
        bool Expanded { get; set; }
        /// <summary>
        /// Key path to the first sibling node
        /// </summary>
        string FirstSibling { get; }
        /// <summary>
        /// Foreground color override for the tree node
        /// </summary>
        LookColor ForeColor { get; set; }
        /// <summary>
        /// Zero-based index of the icon to dispay
        /// </summary>
        int Icon { get; set; }
        /// <summary>
        /// Key path to this node as a delimited string
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Key path to the last sibling node
        /// </summary>
        string LastSibling { get; }
        /// <summary>
        /// Key path to the next sibling
        /// </summary>
        string Next { get; }
        /// <summary>
        /// Reference to the next sibling
        /// </summary>
        ITreeViewNode NextNode { get; }
        /// <summary>
        /// Key path to the parent node
        /// </summary>
        string Parent { get; }
        /// <summary>
        /// Reference to the parent node
        /// </summary>
        ITreeViewNode ParentNode { get; }
        /// <summary>
        /// Key path to the previous sibling node
        /// </summary>
        string Previous { get; }
        /// <summary>
        /// Reference to the previous sibling
        /// </summary>
        ITreeViewNode PreviousNode { get; }
        /// <summary>
        /// Key path to the root at the top of this hierarchy
        /// </summary>
        string Root { get; }
        /// <summary>
        /// Gets or sets whether or not the node is selected
        /// </summary>
        bool Selected { get; set; }
        /// <summary>
        /// Zero-based index of the icon to dispay
        /// </summary>
        int SelectedIcon { get; set; }
        /// <summary>
        /// Gets or sets meta data assocated with this node
        /// </summary>
        int Tag { get; set; }
        /// <summary>
        /// Gets or sets the text for this node
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Copies node properties from another tree view node instance
        /// </summary>
        void Copy(ITreeViewNode node);
    }
}
