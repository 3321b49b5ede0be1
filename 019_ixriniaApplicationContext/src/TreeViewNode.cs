/*
 * A single node of a tree whose nodes all belong to one TreeViewNodeCollection. Each node keeps
 * its owning collection, a parent set at construction and an ordered observable list of children.
 * Navigation values such as NextNode and PreviousNode are worked out on demand from the parent's
 * list rather than stored. Text, icons, colors and the check, selection and expansion flags live
 * in the inherited property bag and are reached through the string indexer. Property changes go on
 * to the collection's NodePropertyChanged event, and Serialize/Deserialize map the set appearance
 * values to and from the attributes of one XML element.
 */
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Fields;
using System;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ixrinia.ApplicationContext
{
    public class TreeViewNode : ObjectAccessor, IObjectMetaInfoAccessor, ITreeViewNode
    {
        #region Enums

        /// <summary>
        /// Codes attached to properties through PropertyCode; Serialize passes these same values to
        /// IsSet to decide which attributes to write.
        /// </summary>
        public enum TreeViewNodeProperties
        {
            BACKCOLOR = 1005,
            CHECKED = 1006,
            FORECOLOR = 1008,
            ICON = 1009,
            KEY = 1010,
            SELECTED = 1011,
            NODES = 1013,
            TAG = 1014,
            TEXT = 1015,
            CHILD = 1016,
            EXPANDED = 1017,
            FIRSTSIBLING = 1018,
            LASTSIBLING = 1019,
            NEXT = 1020,
            PARENT = 1021,
            PREVIOUS = 1022,
            ROOT = 1023,
            SELECTEDICON = 1024,
            PARENTNODE = 1030,
            PREVIOUSNODE = 1031,
            NEXTNODE = 1032,
            CHILDNODE = 1033,
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Gives the node a fresh key made of a GUID wrapped in braces; the collection's keyed Add
        /// uses a GUID without braces instead.
        /// </summary>
        internal TreeViewNode(TreeViewNodeCollection treeView, TreeViewNode parentNode):this(treeView,parentNode,"{"+Guid.NewGuid().ToString()+"}")
        {
            
        }

        /// <summary>
        /// The key is assigned only here and has no setter, so it cannot drift from the
        /// collection's dictionary entry; the parent is readonly too, so a node can never be given
        /// another parent after construction.
        /// </summary>
        internal TreeViewNode(TreeViewNodeCollection treeView, TreeViewNode parentNode, string key)
        {
            m_TreeViewNodesCollection = treeView;
            m_ParentNode = parentNode;
            Key = key;
            m_Children = new ObservableCollection<TreeViewNode>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter passes DefaultBackColor, built from Color.Transparent, as the indexer's
        /// second argument for the unset case.
        /// </summary>
        [PropertyCode(TreeViewNodeProperties.BACKCOLOR), DefaultValue(0xffffff)]
        public LookColor BackColor
        {
            get { return (LookColor)this["BackColor", DefaultBackColor]; }
            set { this["BackColor"] = value; }
        }
        [PropertyCode(TreeViewNodeProperties.CHECKED), RuntimeOnly]
        public bool Checked
        {
            get { return (bool)this["Checked", false]; }
            set { this["Checked"] = value; }
        }
        /// <summary>
        /// Key-only form of ChildNode: the key of the first child, or null when the node has no
        /// children.
        /// </summary>
        [PropertyCode(TreeViewNodeProperties.CHILD), RuntimeOnly, NewlookObsolete("Use the ChildNode property instead.", true)]
        public string Child
        {
            get
            {
                ITreeViewNode child = this.ChildNode;
                if (child != null)
                    return child.Key;
                return null;
            }
        }
        [PropertyCode(TreeViewNodeProperties.CHILDNODE), RuntimeOnly]
        public ITreeViewNode ChildNode
        {
            get
            {
                if (m_Children.Count > 0)
                {
                    return m_Children[0];
                }
                return null;
            }
        }
        /// <summary>
        /// Builds one wrapper over m_Children on first access and reuses it, so the interface list
        /// and the typed Children list show the same items; the explicit (TreeViewNode) cast in the
        /// wrapper throws InvalidCastException for an ITreeViewNode that is not a TreeViewNode.
        /// </summary>
        IList<ITreeViewNode> ITreeViewNode.Children
        {
            get { return m_CastChildren ??(m_CastChildren = new ObservableCastCollection<TreeViewNode, ITreeViewNode>(m_Children,from=> (TreeViewNode)from, to => to)); }
        }
        /// <summary>
        /// Returns the live list, not a copy: the collection inserts, removes and moves children
        /// through it. Adding here directly skips the collection's flat list and key dictionary.
        /// </summary>
        public IList<TreeViewNode> Children
        {
            get 
            {
                return m_Children; 
            }
        }

        [PropertyCode(TreeViewNodeProperties.EXPANDED), RuntimeOnly]
        public bool Expanded
        {
            get { return (bool)this["Expanded", false]; }
            set { this["Expanded"] = value; }
        }

        [PropertyCode(TreeViewNodeProperties.FIRSTSIBLING), RuntimeOnly, NewlookObsolete("Access siblings via the parent node instead.", true)]
        public string FirstSibling
        {
            get
            {
                ITreeViewNode firstSibling = FirstSiblingNode;
                if (firstSibling != null)
                    return firstSibling.Key;
                return null;
            }
        }
        /// <summary>
        /// Returns this node's own first child, the same value as ChildNode, not the first entry of
        /// the parent's children list.
        /// </summary>
        public ITreeViewNode FirstSiblingNode
        {
            get
            {
                return this.ChildNode;
            }
        }
        [PropertyCode(TreeViewNodeProperties.FORECOLOR), DefaultValue(0)]
        public LookColor ForeColor
        {
            get { return (LookColor)this["ForeColor", DefaultForeColor]; }
            set { this["ForeColor"] = value; }
        }

        [PropertyCode(TreeViewNodeProperties.ICON)]
        public int Icon
        {
            get { return (int)this["Icon", 0]; }
            set { this["Icon"] = value; }
        }

        [PropertyCode(TreeViewNodeProperties.KEY), RuntimeOnly]
        public string Key
        {
            get;
        }
        [PropertyCode(TreeViewNodeProperties.LASTSIBLING), RuntimeOnly, NewlookObsolete("Access siblings via the parent node instead.", true)]
        public string LastSibling
        {
            get
            {
                ITreeViewNode lastSibling = LastSiblingNode;
                if (lastSibling != null)
                    return lastSibling.Key;
                return null;
            }
        }
        /// <summary>
        /// Returns this node's own last child; with children [A, B, C] that is C, and null when the
        /// list is empty.
        /// </summary>
        public ITreeViewNode LastSiblingNode
        {
            get
            {
                if (m_Children.Count > 0)
                {
                    return m_Children[m_Children.Count - 1];
                }
                return null;
            }
        }
        [PropertyCode(TreeViewNodeProperties.NEXT), RuntimeOnly, NewlookObsolete("Use the NextNode property instead.", true)]
        public string Next
        {
            get
            {
                ITreeViewNode next = NextNode;
                if (next != null)
                    return next.Key;
                return null;
            }
        }
        ITreeViewNode ITreeViewNode.NextNode
        {
            get { return NextNode; }
        }

        [PropertyCode(TreeViewNodeProperties.NEXTNODE), RuntimeOnly]
        public TreeViewNode NextNode
        {
            // Finds this node in the parent's list and returns the following entry. With siblings
            // [A, B, C], B gives C and C gives null. A node with no parent, such as the hidden
            // root, gives null because the lifted comparison against a null parent is false, and
            // so does an only child.
            get 
            {
                if (m_ParentNode?.Children.Count > 1)
                {
                    int index = m_ParentNode.Children.IndexOf(this);
                    if (index < m_ParentNode.Children.Count - 1)
                    {
                        return m_ParentNode.Children[index + 1];
                    }
                }
                return null;
            }
        }
        [PropertyCode(TreeViewNodeProperties.PARENT), RuntimeOnly, NewlookObsolete("Use the ParentNode property instead.", true)]
        public string Parent
        {
            get
            {
                var parent = ParentNode;
                if (parent != null)
                    return parent.Key;
                return null;
            }
        }

        ITreeViewNode ITreeViewNode.ParentNode
        {
            get { return ParentNode; }
        }

        [PropertyCode(TreeViewNodeProperties.PARENTNODE), RuntimeOnly]
        public TreeViewNode ParentNode
        {
            get 
            {
                return m_ParentNode;
            }
        }
        [PropertyCode(TreeViewNodeProperties.PREVIOUS), RuntimeOnly, NewlookObsolete("Use the PreviousNode property instead.", true)]
        public string Previous
        {
            get
            {
                if (PreviousNode != null)
                    return PreviousNode.Key;
                return null;
            }
        }
        [PropertyCode(TreeViewNodeProperties.PREVIOUSNODE), RuntimeOnly]
        public ITreeViewNode PreviousNode
        {
            // Mirror of NextNode: with siblings [A, B, C], B gives A, and A at index 0 gives null.
            get 
            {
                if (m_ParentNode?.Children.Count > 1)
                {
                    int index = m_ParentNode.Children.IndexOf(this);
                    if (index > 0)
                    {
                        return m_ParentNode.Children[index - 1];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Same result on every node: the key of the collection's first top-level node, or null
        /// when the tree is empty.
        /// </summary>
        [PropertyCode(TreeViewNodeProperties.ROOT), RuntimeOnly, NewlookObsolete("Use the RootNode property on the TreeView.Nodes collection.", true)]
        public string Root
        {
            get
            {
                return m_TreeViewNodesCollection.RootNode?.Key;
            }
        }

        [PropertyCode(TreeViewNodeProperties.SELECTED), RuntimeOnly]
        public bool Selected
        {
            get { return (bool)this["Selected", false]; }
            set
            {
                // Writes only on a real change, so assigning the current value does nothing; the
                // collection's Move reassigns a saved flag and thus only writes when the flag
                // changed meanwhile.
                if (value != Selected)
                {
                    this["Selected"] = value;
                }
            }
        }
        [PropertyCode(TreeViewNodeProperties.SELECTEDICON), NewlookObsoleteAttribute(true)]
        public int SelectedIcon
        {
            get { return (int)this["SelectedIcon", 0]; }
            set { this["SelectedIcon"] = value; }
        }

        [PropertyCode(TreeViewNodeProperties.TAG), RuntimeOnly]
        public int Tag
        {
            get { return (int)this["Tag", 0]; }
            set { this["Tag"] = value; }
        }

        [PropertyCode(TreeViewNodeProperties.TEXT)]
        public string Text
        {
            get { return (string)this["Text", ""]; }
            set { this["Text"] = value; }
        }

        #endregion

        #region IObjectMetaInfoAccessor Members

        /// <summary>
        /// One ObjectMetaInfo built for typeof(TreeViewNode) is shared by every node; derived types
        /// may override it.
        /// </summary>
        public virtual ObjectMetaInfo ObjectMetaInfo
        {
            get { return s_ObjectMetaInfo; }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Both indexes are positions in this node's children; ObservableCollection.Move throws
        /// ArgumentOutOfRangeException when either is out of range.
        /// </summary>
        internal void Move(int oldIndex, int newIndex)
        {
            m_Children.Move(oldIndex, newIndex);
        }
        /// <summary>
        /// Writes an attribute only for properties IsSet reports as set, so unset values leave no
        /// trace in the XML; icons and colors are stored as their ToString text. The key is not
        /// written.
        /// </summary>
        public void Serialize(XmlElement element)
        {
            if (IsSet(TreeViewNodeProperties.TEXT))
            {
                element.SetAttribute(ATTRIBUTE_NAME, Text);
            }
            if (IsSet(TreeViewNodeProperties.ICON))
            {
                element.SetAttribute(ATTRIBUTE_ICON, Icon.ToString());
            }
            if (IsSet(TreeViewNodeProperties.SELECTEDICON))
            {
                element.SetAttribute(ATTRIBUTE_SELECTEDICON, SelectedIcon.ToString());
            }
            if (IsSet(TreeViewNodeProperties.BACKCOLOR))
            {
                element.SetAttribute(ATTRIBUTE_BACKCOLOR, BackColor.ToString());
            }
            if (IsSet(TreeViewNodeProperties.FORECOLOR))
            {
                element.SetAttribute(ATTRIBUTE_FORECOLOR, ForeColor.ToString());
            }
        }

        /// <summary>
        /// Counterpart of Serialize; attribute names must match exactly, including the mixed-case
        /// SelectedIcon, because XML attribute names are case-sensitive. Colors are rebuilt from
        /// the text LookColor.ToString wrote.
        /// </summary>
        public void Deserialize(XmlElement element)
        {
            element.ForAttribute(ATTRIBUTE_NAME, text =>
            {
                Text = text;
            });
            element.ForAttributeAsInt(ATTRIBUTE_ICON, icon =>
            {
                Icon = icon;
            });
            element.ForAttributeAsInt(ATTRIBUTE_SELECTEDICON, icon =>
            {
                SelectedIcon = icon;
            });
            element.ForAttribute(ATTRIBUTE_BACKCOLOR, color =>
            {
                BackColor = new LookColor(color);
            });
            element.ForAttribute(ATTRIBUTE_FORECOLOR, color =>
            {
                ForeColor = new LookColor(color);
            });

        }

        void ITreeViewNode.Copy(ITreeViewNode node)
        {
            // An argument that is not a TreeViewNode reaches Copy as null.
            Copy(node as TreeViewNode);
        }

        public void Copy(TreeViewNode node)
        {
            // Copying a node onto itself returns at once.
            if (this.Equals(node))
                return;

            PropertyBag.CopyPropertiesFrom(node.PropertyBag, true);
            // The empty property name stands for the copy as a whole and is forwarded to the
            // collection, so NodePropertyChanged sees an empty name.
            OnPropertyChanged(string.Empty);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Selected and Expanded changes stop at the base notification and never reach
            // NodePropertyChanged; every other name, including the empty one from Copy, goes to
            // the owning collection.
            if (propertyName != "Selected" && propertyName != "Expanded")
                m_TreeViewNodesCollection.OnNodePropertyChanged(this, propertyName);
        }
        #endregion
        #region MCPPFileFormat

        /// <summary>
        /// Attribute names shared by Serialize and Deserialize; changing one changes the stored XML
        /// format.
        /// </summary>
        public static string ATTRIBUTE_NAME = "name";
        public static string ATTRIBUTE_FORECOLOR = "forecolor";
        public static string ATTRIBUTE_BACKCOLOR = "backcolor";
        public static string ATTRIBUTE_ICON = "icon"; 
        public static string ATTRIBUTE_SELECTEDICON = "SelectedIcon";
        #endregion
        #region Fields

        /// <summary>
        /// Fallbacks for the color getters: black text on a transparent background.
        /// </summary>
        private static readonly LookColor DefaultForeColor = Color.Black.ToLookColor();
        private static readonly LookColor DefaultBackColor = Color.Transparent.ToLookColor();
        private readonly TreeViewNodeCollection m_TreeViewNodesCollection;
        /// <summary>
        /// Null for the collection's hidden root, which is created without a parent.
        /// </summary>
        private readonly TreeViewNode m_ParentNode;
        private readonly ObservableCollection<TreeViewNode> m_Children;
        private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(TreeViewNode));
        /// <summary>
        /// Created on first use by the interface Children getter.
        /// </summary>
        private ObservableCastCollection<TreeViewNode, ITreeViewNode> m_CastChildren;
        #endregion

        string IObjectMetaInfoAccessor.ObjectName { get { return base.ObjectName; } }
    }
}
