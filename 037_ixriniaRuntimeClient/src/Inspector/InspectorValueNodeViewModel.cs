/*
 * Builds a tree of inspector nodes over inspector item view models, where each node wraps one item
 * and lazily turns that item's Children into child nodes. A node's full name is built by walking
 * up through its parents. Collapsed object nodes that have a parent return a shared one-item
 * placeholder, or null when the value cannot have children, so the tree can show an expander
 * without building real children. Each node listens weakly for Children notifications on its item;
 * on one it drops its cached child nodes and raises its own Children change, so the next read
 * rebuilds them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient.Inspector
{
    public abstract class InspectorValueViewModelBase : ObservableObject, IInspectorValue
    {
        public abstract ObservableCollection<InspectorItemViewModelBase> Children { get; set; }
        public abstract object Value { get; }

        public abstract void AddChild(InspectorItemViewModelBase child);

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void RefreshChildren()
        {
        }
    }

    /// <summary>
    /// An <see cref="InspectorNode" /> is used to wrap an <see cref="InspectorValueViewModelBase"/>/<see cref="InspectorObjectViewModel"/> 
    /// or <see cref="InspectorItemViewModelBase"/>.
    /// </summary>
    [DebuggerDisplay("InspectorNode({FullName})")]
    public class InspectorNode : ObservableObject, IComparable<InspectorNode>, System.Windows.IWeakEventListener
    {
        private MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode> m_Children;
        protected bool m_IsExpanded;

        /// <summary>
        /// Shared by every collapsed object node; its single empty item lets a tree view show the
        /// node as expandable without enumerating the real children.
        /// </summary>
        static readonly ReadOnlyObservableCollection<InspectorNode> EmptyCollection = new ReadOnlyObservableCollection<InspectorNode>(
            new ObservableCollection<InspectorNode>()
            {
                new InspectorNode(new InspectorItemViewModelBase.EmptyInspectorItemViewModel())
            });


        /// <summary>
        /// Only root nodes wrapping a watch item may be renamed.
        /// </summary>
        public bool CanNameBeEdited => Value is WatchItemViewModel && Parent == null;
        /// <summary>
        /// Gets the full name of this node (e.g. "myThing.MyList.Attributes[2].Value").
        /// </summary>
        public virtual string FullName
        {
            get
            {
                var fullName = new StringBuilder(Value.Name);
                if (Parent != null)
                {
                    // Names starting with "(" join the parent name without a dot: "Value" under
                    // "a.b" gives "a.b.Value", while "(base)" under "a" gives "a(base)".
                    if (!Value.Name.StartsWith("(", StringComparison.Ordinal))
                        fullName.Insert(0, ".");
                    // Parent.FullName recurses up to the root, so the name reads from root to
                    // leaf.
                    fullName.Insert(0, Parent.FullName);
                }
                return fullName.ToString();
            }
        }

        public bool IsBlank => string.IsNullOrEmpty(Value.Name);

        public bool IsExpanded
        {
            get => m_IsExpanded;
            // Children is raised too, because while nothing is cached the collapsed placeholder
            // depends on IsExpanded; expanding makes the next read build real child nodes.
            set => SetProperty(ref m_IsExpanded, value, "IsExpanded", "Children");
        }

        public InspectorNode Parent { get; }

        public InspectorItemViewModelBase Value { get; }

        public ReadOnlyObservableCollection<InspectorNode> Children
        {
            get
            {
                if (m_Children == null)
                {
                    var valueViewModel = Value as InspectorObjectViewModel;

                    // Root nodes and expanded nodes skip this path. Nothing is cached here, so a
                    // later expand still builds the real collection.
                    if (valueViewModel != null && Parent != null && !IsExpanded)
                    {
                        if (InspectorValueViewModel.CannotHaveChildren(valueViewModel.Value))
                            return null;
                        return EmptyCollection;
                    }

                    var valueViewModelChildren = Value.Children;
                    // A null children list is not cached, so every read asks the item again.
                    if (valueViewModelChildren == null)
                        return null;

                    // Each item becomes a new node with this node as parent; the result stays
                    // cached until ReceiveWeakEvent clears it.
                    m_Children = new MvvmObservableCollection<InspectorItemViewModelBase, InspectorNode>(
                        valueViewModelChildren,
                        item => new InspectorNode(item, this));
                }
                return m_Children;
            }
        }

        public InspectorNode(InspectorItemViewModelBase value, InspectorNode parent = null)
        {
            Value = value;
            Parent = parent;

            // The weak subscription keeps the item from holding this node alive, and only Children
            // notifications are requested.
            PropertyChangedEventManager.AddListener(Value, this, "Children");
        }

        #region IComparable Members

        /// <summary>
        /// Ordering is delegated entirely to the wrapped items; other must not be null.
        /// </summary>
        public int CompareTo(InspectorNode other)
        {
            return Value.CompareTo(other.Value);
        }

        #endregion

        #region IWeakEventListener Members

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
        {
            var eventArgs = args as PropertyChangedEventArgs;
            if (eventArgs != null)
            {
                // An empty or null property name means all properties changed, so it also
                // invalidates the cached children.
                if ((string.CompareOrdinal("Children", eventArgs.PropertyName) == 0) || string.IsNullOrEmpty(eventArgs.PropertyName))
                {
                    m_Children = null;
                    OnPropertyChanged("Children");
                }
            }
            // Every event is reported as handled.
            return true;
        }

        #endregion
    }
}
