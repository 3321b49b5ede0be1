/*
 * Base view model for a modal collection editor dialog. It takes its collection from a
 * CollectionPropertyEditor and tracks one selected item, which it loads into an embedded property
 * grid. It exposes add, remove, move and OK commands, each enabled by an overridable Can property.
 * Subclasses supply AddItem, RemoveItem and ReorderItem, and the base sets the selection
 * afterwards. Property grid edits become entries in the shared undo manager, and the undo count
 * taken at construction lets UndoAllChanges roll back everything done while the dialog was open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ixrinia.Configuration;
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public abstract class CollectionEditorDialogViewModel : ObservableObject
    {
        #region Constructors

        public CollectionEditorDialogViewModel(CollectionPropertyEditor editor)
        {
            CollectionEditor = editor;
            Collection = editor.Collection;
            // The grid starts with no instance and is fed by the SelectedItem setter, so it must
            // exist before the first item is selected below.
            PropertyGrid = new PropertyGridViewModel(null);
            PropertyGrid.ValueChanged += OnPropertyItemValueChanged;

            // Pending work is committed first so the undo count recorded next marks a clean
            // boundary; UndoAllChanges undoes back to exactly this depth and no further.
            if (UndoManager.IsCommitRequired)
                UndoManager.Commit("Unknown");
            UndoRestoreCount = UndoManager.UndoCount;

            // Preselects the first item so the property grid has content when the dialog opens; a
            // null or empty collection leaves the selection null.
            if (Collection != null && Collection.Count > 0)
                SelectedItem = Collection[0];

            AddCommand = new DelegateCommand(x => ExecuteAddItem(), x => CanAddItem);
            RemoveCommand = new DelegateCommand(x => ExecuteRemoveItem(), x => CanRemoveItem);
            MoveFirstCommand = new DelegateCommand(x => MoveItemFirst(), x => CanMoveItemFirst);
            MovePreviousCommand = new DelegateCommand(x => MoveItemPrevious(), x => CanMoveItemPrevious);
            MoveNextCommand = new DelegateCommand(x => MoveItemNext(), x => CanMoveItemNext);
            MoveLastCommand = new DelegateCommand(x => MoveItemLast(), x => CanMoveItemLast);
            OkCommand = new DelegateCommand(x => ExecuteOk());
        }

        #endregion

        #region Properties

        public IDesignerViewModel Designer
        {
            get { return CollectionEditor.Designer; }
        }

        public IUndoManager UndoManager
        {
            get { return CollectionEditor.UndoManager; }
        }

        public CollectionPropertyEditor CollectionEditor { get; private set; }

        public Collection Collection { get; private set; }

        public PropertyGridViewModel PropertyGrid { get; set; }

        /// <summary>
        /// Undo stack depth when the dialog opened, read by UndoAllChanges as its stopping point.
        /// </summary>
        protected int UndoRestoreCount { get; set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand RemoveCommand { get; private set; }

        public DelegateCommand MoveFirstCommand { get; private set; }

        public DelegateCommand MovePreviousCommand { get; private set; }

        public DelegateCommand MoveNextCommand { get; private set; }

        public DelegateCommand MoveLastCommand { get; private set; }

        public DelegateCommand OkCommand { get; private set; }

        private object m_SelectedItem;

        #endregion

        #region Virtual Properties 

        public virtual System.Windows.Visibility PropertiesVisibility
        {
            get { return System.Windows.Visibility.Visible; }
        }

        public virtual System.Windows.GridLength PropertiesColumnWidth
        {
            get { return new System.Windows.GridLength(2, System.Windows.GridUnitType.Star); }
        }

        /// <summary>
        /// A new value notifies bindings and is loaded into the property grid; assigning the
        /// already selected item again does nothing, so the grid is not reloaded.
        /// </summary>
        public virtual object SelectedItem
        {
            get { return m_SelectedItem; }
            set
            {
                if (value != m_SelectedItem)
                {
                    m_SelectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    PropertyGrid.SetInstance(value);
                }
            }
        }

        public string Title
        {
            get { return CollectionEditor.Title; }
        }

        /// <summary>
        /// Name of the item property used as each entry's label; subclasses override it or return
        /// null.
        /// </summary>
        public virtual string DisplayMemberPath
        {
            get { return "Caption"; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Turns each property grid change into an undo entry: a reset records only the old value,
        /// a normal edit records both old and new values.
        /// </summary>
        protected virtual void OnPropertyItemValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.Reset)
                CreateUndoForPropertyReset(args.Instance, args.PropertyName, args.OldValue);
            else
                CreateUndoForPropertyChange(args.Instance, args.PropertyName, args.OldValue, args.NewValue);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called by ExecuteOk; the base does nothing, so subclasses that must finalize items when
        /// OK is pressed override it.
        /// </summary>
        protected virtual void PersistItems()
        {
        }

        protected virtual void CreateUndoForPropertyChange(object item, string propertyName, object oldValue, object newValue)
        {
            UndoManager.CreateUndoForPropertyChange(item, propertyName, oldValue, newValue);
        }

        protected virtual void CreateUndoForPropertyReset(object item, string propertyName, object oldValue)
        {
            UndoManager.CreateUndoRedoForPropertyReset(item, propertyName, oldValue);
        }

        #endregion

        #region Collection Item Management 

        protected virtual bool CanAddItem
        {
            get { return true; }
        }

        /// <summary>
        /// A null from AddItem means nothing was added, for example a cancelled file dialog in a
        /// subclass, so the current selection is kept.
        /// </summary>
        protected virtual void ExecuteAddItem()
        {
            object item = AddItem();
            if (item == null)
                return;
            SelectedItem = item;
        }

        protected abstract object AddItem();

        protected virtual bool CanRemoveItem
        {
            get { return SelectedItem != null; }
        }

        /// <summary>
        /// Keeps the selection at the same position after removal, stepping back one when the last
        /// item went. Example: with A, B, C and C selected, index 2 is no longer below the new
        /// Count of 2, so it becomes 1 and B is selected; removing the only item gives -1 and
        /// clears the selection.
        /// </summary>
        protected virtual void ExecuteRemoveItem()
        {
            int index = Collection.IndexOf(SelectedItem);
            RemoveItem(SelectedItem);
            if (index >= Collection.Count)
                index--;
            if (index >= 0 && index < Collection.Count)
                SelectedItem = Collection[index];
            else
                SelectedItem = null;
        }

        protected abstract void RemoveItem(object item);

        /// <summary>
        /// First and Last reuse the Previous and Next checks: an item that can take one step toward
        /// an end can also go all the way.
        /// </summary>
        protected virtual bool CanMoveItemFirst
        {
            get { return CanMoveItemPrevious; }
        }

        protected virtual void MoveItemFirst()
        {
            ExecuteReorderItem(SelectedItem, 0);
        }

        protected virtual bool CanMoveItemPrevious
        {
            get { return Collection.IndexOf(SelectedItem) > 0; }
        }

        protected virtual void MoveItemPrevious()
        {
            int index = Collection.IndexOf(SelectedItem);
            ExecuteReorderItem(SelectedItem, index - 1);
        }

        protected virtual bool CanMoveItemNext
        {
            get
            {
                var index = Collection.IndexOf(SelectedItem);
                var count = Collection.Count;
                return index < count - 1;
            }
        }

        protected virtual void MoveItemNext()
        {
            int index = Collection.IndexOf(SelectedItem);
            ExecuteReorderItem(SelectedItem, index + 1);
        }

        protected virtual bool CanMoveItemLast
        {
            get { return CanMoveItemNext; }
        }

        protected virtual void MoveItemLast()
        {
            ExecuteReorderItem(SelectedItem, Collection.Count - 1);
        }

        /// <summary>
        /// The subclass does the actual move; the item is then selected again so the selection
        /// follows it to its new position.
        /// </summary>
        protected void ExecuteReorderItem(object item, int index)
        {
            ReorderItem(item, index);
            SelectedItem = item;
        }

        public abstract void ReorderItem(object item, int newIndex);

        #endregion

        #region Dialog Handling

        protected void ExecuteOk()
        {
            PersistItems();
        }

        /// <summary>
        /// Undoes one step at a time until the stack is back to the depth recorded when the dialog
        /// opened, discarding every change registered with the undo manager since then.
        /// </summary>
        public virtual void UndoAllChanges()
        {
            while (UndoManager.UndoCount > UndoRestoreCount)
                UndoManager.Undo();
        }

        #endregion
    }
}
