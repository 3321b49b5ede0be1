/*
 * Owns every node of one tree view in three linked structures: the inherited flat Collection,
 * holding each node except the hidden root; a dictionary from key to node; and the tree hanging
 * from HiddenRoot, whose children are the top-level nodes. The keyed Add creates a node, registers
 * it through the Add(object) override and inserts it at the computed place among its parent's
 * children. Remove and Clear undo all three together. Serialize and Deserialize turn the tree into
 * nested XML elements and back, and two events report moves and node property changes.
 */
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Fields;
using System.Collections.Generic;
using System.Xml;
using System;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.TreeView)]
    public class TreeViewNodeCollection : Collection, ITreeViewNodeCollection, IMove
    {
        #region Enums

        public enum TreeViewNodeCollectionProperties
        {
            ROOT = 11000,
            COUNT = 11001,
            ROOTNODE = 11002
        }

        #endregion

        #region Constructor

        public TreeViewNodeCollection()
        {
            // The hidden root never enters the flat collection, so Count leaves it out, but its
            // key is indexed so FindByKey can return it.
            HiddenRoot = new TreeViewNode(this, null);
            HiddenRoot.Text = "Root";
            m_KeyDictionary = new Dictionary<string, ITreeViewNode>();
            m_KeyDictionary.Add(HiddenRoot.Key,HiddenRoot);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Counts the flat list: every node at any depth except the hidden root. One top-level node
        /// with two children gives 3.
        /// </summary>
        [PropertyCode(TreeViewNodeCollectionProperties.COUNT), RuntimeOnly]
        public new int Count
        {
            get
            {
                return base.Count;
            }
        }

        [PropertyCode(TreeViewNodeCollectionProperties.ROOT), RuntimeOnly, Obsolete("Use the RootNode property instead.")]
        public string Root
        {
            get
            {
                TreeViewNode rootNode = RootNode;
                if (rootNode == null)
                    return null;
                return rootNode.Key;
            }
        }

        ITreeViewNode ITreeViewNodeCollection.RootNode
        {
            get { return RootNode; }
        }

        /// <summary>
        /// The hidden root's first child, or null for an empty tree; later top-level nodes are
        /// reached through NextNode.
        /// </summary>
        [PropertyCode(TreeViewNodeCollectionProperties.ROOTNODE), RuntimeOnly]
        public TreeViewNode RootNode
        {
            get
            {
                if (HiddenRoot.Children.Count > 0)
                {
                    return HiddenRoot.Children[0];
                }
                return null;
            }
        }
        ITreeViewNode ITreeViewNodeCollection.HiddenRoot { get { return HiddenRoot; } }
        public TreeViewNode HiddenRoot
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        #region ICollection Members

        /// <summary>
        /// Registers the key before storing the item, so a duplicate key makes Dictionary.Add throw
        /// ArgumentException and leaves the flat list unchanged. Items that are not ITreeViewNode
        /// return -1 and are not stored. Nothing here attaches the node to a parent.
        /// </summary>
        public override int Add(object item)
        {
            ITreeViewNode node = item as ITreeViewNode;
            if (node == null)
            {
                return -1;
            }
            m_KeyDictionary.Add(node.Key, node);
            return base.Add(node);
        }
        /// <summary>
        /// Script-facing overload: relative may be a node or a key string. An unknown key leaves
        /// the relative null, so the node becomes top-level. Returns the new key, or an empty
        /// string if no node came back.
        /// </summary>
        [NewlookMethod]
        public string Add(string text, int icon = 0, int selectedIcon = 0, object relative = null, string relation = "", string key = "")
        {
            ITreeViewNode relNode = null;
            string relKey = relative as string;
            if (relKey != null)
            {
                relNode = FindByKey(relKey);
            }
            var relSimpleNode = relative as ITreeViewNode;
            if (relSimpleNode != null)
            {
                relNode = relSimpleNode;
            }
            var node = ((ITreeViewNodeCollection)this).Add(text, icon, selectedIcon, relNode, relation, key);
            return node?.Key ?? string.Empty;
        }

        ITreeViewNode ITreeViewNodeCollection.Add(string text, int icon, int selectedIcon, ITreeViewNode relative, string relation, string key)
        {
            TreeViewNodeRelationship relationship = TreeViewNodeRelationship.Child;
            // Names are matched ignoring case; null or empty means Child, "Last" is treated as
            // Child, and any other unknown name throws.
            if (!string.IsNullOrEmpty(relation))
            {
                if (string.Compare(relation, "Child", true) == 0 || string.Compare(relation, "Last", true) == 0)
                {
                    relationship = TreeViewNodeRelationship.Child;
                }
                else if (string.Compare(relation, "First", true) == 0)
                {
                    relationship = TreeViewNodeRelationship.First;
                }
                else if (string.Compare(relation, "Sort", true) == 0)
                {
                    relationship = TreeViewNodeRelationship.Sort;
                }
                else if (string.Compare(relation, "Sibling", true) == 0)
                {
                    relationship = TreeViewNodeRelationship.Sibling;
                }
                else
                {
                    throw new NewlookRuntimeException("Invalid TreeView node relationship");
                }
            }
            var newNode = this.Add(text, relative, relationship, key);
            if (newNode != null)
            {
                // Both icons are assigned even when they are 0.
                newNode.Icon = icon;
                newNode.SelectedIcon = selectedIcon;
            }
            return newNode;
        }

        ITreeViewNode ITreeViewNodeCollection.Add(string text, ITreeViewNode relative, TreeViewNodeRelationship relationship, string key)
        {
            return Add(text, relative, relationship, key);
        }

        public TreeViewNode Add(string text, ITreeViewNode relative, TreeViewNodeRelationship relationship, string key)
        {
            // Empty keys get a GUID without braces. A null relative means the hidden root, and
            // Sibling of the hidden root becomes Child because that root has no parent.
            if (string.IsNullOrEmpty(key))
                key = Guid.NewGuid().ToString();
            if (relative == null)
                relative = HiddenRoot;
            if (relative == HiddenRoot && relationship == TreeViewNodeRelationship.Sibling)
                relationship = TreeViewNodeRelationship.Child;

            TreeViewNode relativeNode = relative as TreeViewNode;
            TreeViewNode newNodeParent = null;
            int newNodeIndex = 0;
            // Picks the parent and the index among its children: First inserts at 0, Child
            // appends, Sort is handled exactly like Child, and Sibling goes right after the
            // relative. With children [A, B, C], Sibling of B gives index 2, between B and C;
            // Sibling of C gives 3.
            switch (relationship)
            {
                case TreeViewNodeRelationship.First : 
                    newNodeParent = relativeNode;
                    newNodeIndex = 0;
                    break;
                case TreeViewNodeRelationship.Child:
                    newNodeParent = relativeNode;
                    newNodeIndex = newNodeParent.Children.Count;
                    break;
                case TreeViewNodeRelationship.Sibling:
                    newNodeParent = relativeNode.ParentNode;
                    newNodeIndex = newNodeParent.Children.IndexOf(relativeNode) + 1;
                    break;
                case TreeViewNodeRelationship.Sort:
                    newNodeParent = relativeNode;
                    newNodeIndex = newNodeParent.Children.Count;
                    break;

            }
            // The later cast picks the Add(object) overload, which still dispatches to the
            // override above, so the key is registered before the node enters its parent's
            // children and a duplicate key throws before the tree is touched.
            TreeViewNode newNode = new TreeViewNode(this,newNodeParent,key);
            newNode.Text = text;
            ((Collection)this).Add(newNode);

            // An index at or past the end, such as Sibling of the last child, appends instead of
            // inserting.
            if (newNodeIndex >= newNodeParent.Children.Count)
            {
                newNodeParent.Children.Add(newNode);
            }
            else
            {
                newNodeParent.Children.Insert(newNodeIndex, newNode);
            }
            return newNode;
        }
        [NewlookMethod]
        public void Remove(string key)
        {
            // An unknown key does nothing; a null key makes the dictionary lookup throw
            // ArgumentNullException.
            ITreeViewNode node = FindByKey(key);
            if (node != null)
            {
                Remove(node);
            }
        }
        /// <summary>
        /// The node and all its descendants are removed from the flat list and key index. A
        /// non-TreeViewNode item throws a null reference here.
        /// </summary>
        public override void Remove(object item)
        {
            TreeViewNode node = item as TreeViewNode; 
            // Always removes the first remaining child: each recursive call detaches that child
            // from this list, so the subtree is removed deepest nodes first before the node
            // itself.
            while (node.Children.Count > 0)
                Remove(node.Children[0]);
            if (node.ParentNode!=null)
                node.ParentNode.Children.Remove(node);

            m_KeyDictionary.Remove(node.Key);
            base.Remove(node);
        }
        [NewlookMethod]
        public override void Clear()
        {
            // After emptying the flat list and the top-level list, the dictionary is rebuilt with
            // only the hidden root's key, the same state the constructor leaves.
            base.Clear();
            HiddenRoot.Children.Clear();
            m_KeyDictionary.Clear();
            m_KeyDictionary.Add(HiddenRoot.Key, HiddenRoot);
        }
        #endregion

        [NewlookMethod]
        public ITreeViewNode FindByKey(string key)
        {
            ITreeViewNode node = null;
            // A missing key leaves node null, which is returned.
            m_KeyDictionary.TryGetValue(key, out node);
            return node;
        }

        /// <summary>
        /// newIndex is a position among the node's siblings. Unlike Move, this raises no
        /// NodeCollectionChanged and does not restore Selected.
        /// </summary>
        public virtual void Reorder(ITreeViewNode node, int newIndex)
        {
            TreeViewNode treeViewNode = node as TreeViewNode;
            TreeViewNode parentNode = treeViewNode.ParentNode;
            int oldIndex = parentNode.Children.IndexOf(treeViewNode);
            parentNode.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// oldIndex indexes the flat collection; the node's own index among its parent's children
        /// is used for the move.
        /// </summary>
        public override void Move(int oldIndex, int newIndex)
        {
            TreeViewNode node = (TreeViewNode)this[oldIndex];
            // Selected is saved, the event is raised, and the saved flag is reassigned; the setter
            // skips unchanged values, so this only writes when the move or a handler changed the
            // flag.
            bool isSelected = node.Selected;
            node.ParentNode.Move(node.ParentNode.Children.IndexOf(node), newIndex);
            OnNodeCollectionChanged();
            node.Selected = isSelected;
        }

        /// <summary>
        /// Writes each top-level node, following NextNode from RootNode, as a TreeNode element
        /// under one TreeView element, with children nested recursively in order. Keys are not
        /// stored, so a reload assigns new keys.
        /// </summary>
        public XmlDocument Serialize()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("TreeView");
            doc.AppendChild(element);
            
            TreeViewNode node = RootNode;
            while (node != null)
            {
                SaveChildNodesToXml(doc, element, node);
                node = node.NextNode;
            }
            return doc;
        }

        private void SaveChildNodesToXml(XmlDocument xmlDoc, XmlElement xmlParent, TreeViewNode node)
        {
            TreeViewNode childNode = node;
            XmlElement element = xmlDoc.CreateElement("TreeNode");
            xmlParent.AppendChild(element);
            childNode.Serialize(element);
            
            foreach (TreeViewNode item in childNode.Children)
            {
                SaveChildNodesToXml(xmlDoc, element, item);  
            }
        }

        /// <summary>
        /// Clear runs first, so the tree is empty even when the TreeView element is missing and the
        /// exception is thrown. Every element child is loaded whatever its name; text and comment
        /// nodes are skipped.
        /// </summary>
        public void Deserialize(XmlDocument xmlDocument)
        {
            Clear();
            XmlElement xmlParent = xmlDocument.SelectSingleNode("TreeView") as XmlElement;
            if (xmlParent == null)
            {
                throw new NewlookRuntimeException();
            }
            for (int i = 0; i < xmlParent.ChildNodes.Count; i++)
            {
                var node = xmlParent.ChildNodes[i] as XmlElement; 
                if (node != null)
                {
                    LoadChildNodesFromXML(HiddenRoot, node);
                }
            }
        } 

        private void LoadChildNodesFromXML(TreeViewNode parentNode, XmlElement xmlTreeNode)
        {
            // Each node gets a new braced GUID key and its attributes, then joins its parent and
            // the flat list before its children are loaded, so the flat list ends up in
            // depth-first order.
            TreeViewNode childNode =new TreeViewNode(this,parentNode);    
            childNode.Deserialize(xmlTreeNode);  
            parentNode.Children.Add(childNode);
            ((Collection)this).Add(childNode);

            for (int i = 0; i < xmlTreeNode.ChildNodes.Count; i++)
            {
                var node = xmlTreeNode.ChildNodes[i] as XmlElement; 
                if (node != null)
                {
                    LoadChildNodesFromXML(childNode, node);
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised in this class only by Move; the arguments carry no details.
        /// </summary>
        public event EventHandler<TreeViewNodeCollectionChangedArgs> NodeCollectionChanged;

        protected internal virtual void OnNodeCollectionChanged()
        {
            if (NodeCollectionChanged != null)
            {
                NodeCollectionChanged(this, new TreeViewNodeCollectionChangedArgs());
            }
        }

        /// <summary>
        /// Raised for TreeViewNode property changes other than Selected and Expanded.
        /// </summary>
        public event EventHandler<TreeViewNodePropertyChangedArgs> NodePropertyChanged;

        protected internal virtual void OnNodePropertyChanged(ITreeViewNode node, string propertyName)
        {
            if (NodePropertyChanged != null)
            {
                NodePropertyChanged(this, new TreeViewNodePropertyChangedArgs(node, propertyName));
            }
        }
        #endregion


        #region Fields

        /// <summary>
        /// Indexes every registered node plus the hidden root by key.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ITreeViewNode> m_KeyDictionary;

        #endregion


        /// <summary>
        /// Always looks up the registry entry for TreeViewNodeCollection itself, even on a derived
        /// instance.
        /// </summary>
        public override ObjectMetaInfo ReflectedObjectMetaInfo
        {
            get
            {
                return ObjectMetaInfoRegistry.Get(typeof(TreeViewNodeCollection));
            }
        }
    }
}
