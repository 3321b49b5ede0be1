using System;
using System.Collections;
using System.Xml;

namespace ixrinia.Fields
{
    /// <summary>
    /// Interface to a collection of treeview node entries
    /// </summary>
    public interface ITreeViewNodeCollection: IList
    {
        /// <summary>
        /// Event handler for collection changed managment
        /// </summary>
        event EventHandler<TreeViewNodeCollectionChangedArgs> NodeCollectionChanged;
        /// <summary>
        /// Event handler for collection changed managment
        /// </summary>
        event EventHandler<TreeViewNodePropertyChangedArgs> NodePropertyChanged;

        /// <summary>
        /// Gets the root element under the hidden root node
        /// </summary>
        string Root { get; }
        /// <summary>
        /// Gets the root node object for the tree view.
        /// </summary>
        ITreeViewNode RootNode { get; }
        /// <summary>
        /// Gets the hidden root node object for the tree view.
        /// </summary>
        ITreeViewNode HiddenRoot { get; }
        /// <summary>
        /// Adds a node at a given location in the tree structure
        /// </summary>
        /// <param name="text">Node text to add</param>
        /// <param name="relative">Relative node from which the relationship will be derieved</param>
        /// <param name="relationship">The relationship to the new node</param>
        /// <param name="key">A user-defined key to identify the node</param>
        ITreeViewNode Add(string text, ITreeViewNode relative, TreeViewNodeRelationship relationship, string key);
        /// <summary>
        /// Adds a node at a given location in the tree structure
        /// </summary>
        /// <param name="text">Node text to add</param>
        /// <param name="icon">Icon number to display, if applicable</param>
        /// <param name="selectedIcon">Icon number to display when node is selected, if applicable</param>
        /// <param name="key">A user-defined key to identify the node</param>
        /// <param name="relative">Relative node from which the relationship will be derieved</param>
        /// <param name="relationship">The relationship to the new node</param>
        ITreeViewNode Add(string text, int icon, int selectedIcon, ITreeViewNode relative, string relationship, string key);
        /// <summary>
        /// Removes a node from the collection
        /// </summary>
        /// <param name="key">The node, complete with child nodes, with the
        /// specified key will be removed</param>
        void Remove(string key);
        /// <summary>
        /// Searches and returns a tree view node object by it's key
        /// </summary>
        /// <param name="key">The search key</param>
        ITreeViewNode FindByKey(string key);
        /// <summary>
        /// Moves a node from one position to another in the tree view. NOTE: This
        /// method will not move the node to a different 'level' in the tree, so the
        /// operation fails if a node is relocated to another level
        /// </summary>
        /// <param name="node">The node to reorder</param>
        /// <param name="newIndex">The target index of the node, in a root node with
        /// the hidden node selected set a node before another root node, or a child
        /// node before another child node</param>
        void Reorder(ITreeViewNode node, int newIndex);
        /// <summary>
        /// Serializes tree view node contents to an XmlDocument
        /// </summary>
        /// <returns>An XmlDoucment instance containing serialized node data</returns>
        XmlDocument Serialize();
        /// <summary>
        /// Deserializes xml data into treeview control nodes
        /// </summary>
        /// <param name="xmlDocument">An XmlDocument instance containing deserialized node data</param>
        void Deserialize(XmlDocument xmlDocument);
    }
}
