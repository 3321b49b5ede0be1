using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    /// <summary>
    /// Edits the nodes of a tree view: nodes are added at the top level or as children of the
    /// selected node, removed with their children and moved among their siblings. The nodes are
    /// saved when the dialog opens; Cancel restores them and OK records the whole edit as one undo
    /// step, because undoing single steps would refer to node objects a restore has replaced.
    /// </summary>
    public class TreeViewNodesEditorDialogViewModel : CollectionEditorDialogViewModel
    {
        private readonly XmlDocument m_OriginalNodes;

        public TreeViewNodesEditorDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
            m_OriginalNodes = Nodes?.Serialize();
            SelectedItem = TopLevelNodes.FirstOrDefault();
            AddChildCommand = new DelegateCommand(x => ExecuteAddChild(), x => SelectedNode != null);
        }

        public DelegateCommand AddChildCommand { get; private set; }

        public ITreeViewNodeCollection Nodes
        {
            get { return (CollectionEditor.PropertyItem.Objects.FirstOrDefault() as ITreeViewField)?.Nodes; }
        }

        /// <summary>
        /// The nodes shown at the first level of the dialog's tree; each node shows its Children.
        /// </summary>
        public IList<ITreeViewNode> TopLevelNodes
        {
            get { return Nodes?.HiddenRoot.Children ?? new List<ITreeViewNode>(); }
        }

        public override string DisplayMemberPath
        {
            get { return "Text"; }
        }

        private ITreeViewNode SelectedNode
        {
            get { return SelectedItem as ITreeViewNode; }
        }

        private string NextNodeText()
        {
            return Nodes.Cast<ITreeViewNode>().Select(node => node.Text).NextUniqueControlName("Node");
        }

        #region Add and Remove

        protected override bool CanAddItem
        {
            get { return Nodes != null; }
        }

        protected override object AddItem()
        {
            return Nodes.Add(NextNodeText(), null, TreeViewNodeRelationship.Child, null);
        }

        private void ExecuteAddChild()
        {
            ITreeViewNode node = Nodes.Add(NextNodeText(), SelectedNode, TreeViewNodeRelationship.Child, null);
            SelectedNode.Expanded = true;
            SelectedItem = node;
        }

        /// <summary>
        /// The children go first, deepest first, so none stays behind in the collection once its
        /// parent is gone.
        /// </summary>
        protected override void RemoveItem(object item)
        {
            var node = (ITreeViewNode)item;
            foreach (ITreeViewNode child in node.Children.ToList())
                RemoveItem(child);
            Nodes.Remove(node.Key);
        }

        /// <summary>
        /// After a removal the sibling at the same place is selected, else the one before, else the
        /// parent.
        /// </summary>
        protected override void ExecuteRemoveItem()
        {
            ITreeViewNode node = SelectedNode;
            IList<ITreeViewNode> siblings = Siblings(node);
            int index = siblings.IndexOf(node);
            ITreeViewNode parent = node.ParentNode == Nodes.HiddenRoot ? null : node.ParentNode;
            RemoveItem(node);
            if (index < siblings.Count)
                SelectedItem = siblings[index];
            else if (siblings.Count > 0)
                SelectedItem = siblings[siblings.Count - 1];
            else
                SelectedItem = parent;
        }

        #endregion

        #region Reorder (among siblings)

        private IList<ITreeViewNode> Siblings(ITreeViewNode node)
        {
            return node?.ParentNode?.Children ?? new List<ITreeViewNode>();
        }

        protected override bool CanMoveItemPrevious
        {
            get { return Siblings(SelectedNode).IndexOf(SelectedNode) > 0; }
        }

        protected override bool CanMoveItemNext
        {
            get
            {
                IList<ITreeViewNode> siblings = Siblings(SelectedNode);
                int index = siblings.IndexOf(SelectedNode);
                return index >= 0 && index < siblings.Count - 1;
            }
        }

        protected override void MoveItemPrevious()
        {
            ExecuteReorderItem(SelectedItem, Siblings(SelectedNode).IndexOf(SelectedNode) - 1);
        }

        protected override void MoveItemNext()
        {
            ExecuteReorderItem(SelectedItem, Siblings(SelectedNode).IndexOf(SelectedNode) + 1);
        }

        protected override void MoveItemLast()
        {
            ExecuteReorderItem(SelectedItem, Siblings(SelectedNode).Count - 1);
        }

        /// <summary>
        /// The new index counts among the node's siblings.
        /// </summary>
        public override void ReorderItem(object item, int newIndex)
        {
            var node = item as ITreeViewNode;
            IList<ITreeViewNode> siblings = Siblings(node);
            if (node == null || newIndex < 0 || newIndex >= siblings.Count || siblings.IndexOf(node) == newIndex)
                return;
            Nodes.Reorder(node, newIndex);
        }

        #endregion

        #region Undo

        protected override void CreateUndoForPropertyChange(object item, string propertyName, object oldValue, object newValue)
        {
        }

        protected override void CreateUndoForPropertyReset(object item, string propertyName, object oldValue)
        {
        }

        protected override void PersistItems()
        {
            ITreeViewNodeCollection nodes = Nodes;
            XmlDocument before = m_OriginalNodes;
            XmlDocument after = nodes?.Serialize();
            if (nodes == null || before.OuterXml == after.OuterXml)
                return;
            UndoManager.Add(new Undoable(
                () => { nodes.Deserialize(before); return true; },
                () => { nodes.Deserialize(after); return true; }));
        }

        public override void UndoAllChanges()
        {
            base.UndoAllChanges();
            if (m_OriginalNodes != null)
                Nodes?.Deserialize(m_OriginalNodes);
        }

        #endregion
    }
}
