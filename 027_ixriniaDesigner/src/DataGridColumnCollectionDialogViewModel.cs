/*
 * Collection editor for the columns of a data grid being designed. Adds, removals and reorders go
 * through the grid's DataGridControlDesigner, and per-column flags restrict what is allowed.
 * Columns that cannot be deleted are hidden instead. Columns that cannot move stay in place and
 * stop others from moving past them. Property edits become undo entries that find the column again
 * by grid ID and column index when they run, and OK marks every column of the grid as confirmed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public class DataGridColumnCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private DataGridViewModel m_DataGrid;

        public DataGridColumnCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
        }

        internal DataGridViewModel DataGrid
        {
            // Resolved from the designer's current selection on first use and then cached, so a
            // later selection change in the designer does not change the grid this dialog edits.
            get { return m_DataGrid ?? (m_DataGrid = Designer.SelectedInstance as DataGridViewModel); }
        }

        public override string DisplayMemberPath
        {
            get { return null; }
        }

        protected override object AddItem()
        {
            // Gives the model of the new column, or null when no data grid designer is found or
            // the designer added nothing, which leaves the selection unchanged.
            var col = (Designer.GetControlDesigner(DataGrid) as DataGridControlDesigner)?.AddColumn(DataGrid);
            if (col == null)
                return null;
            return col.Model;
        }

        #region Remove

        protected override bool CanRemoveItem
        {
            get
            {
                var col = (IDataGridColumn)SelectedItem;
                // RemoveItem only ever hides a column that cannot be deleted, so once such a
                // column is already hidden there is nothing left to remove.
                if (col != null && col.CanDelete == false && col.Visible == false)
                    return false;
                return base.CanRemoveItem;
            }
        }

        protected override void RemoveItem(object item)
        {
            var designer = Designer.GetControlDesigner(DataGrid) as DataGridControlDesigner;
            if (designer == null)
                return;
            DataGridColumnViewModel col = DataGrid.Find((IDataGridColumn)item);
            if (col != null)
            {
                IDataGridColumn field = col.Model;
                // A visible column that cannot be deleted is hidden rather than removed, with an
                // undo entry recording Visible going from true to false; every other column is
                // removed by the designer.
                if (!field.CanDelete && field.Visible)
                {
                    field.Visible = false;
                    CreateUndoForPropertyChange(field, "Visible", true, false);
                }
                else
                {
                    designer.RemoveColumn(DataGrid, col);
                }
            }
        }

        #endregion

        #region Reorder

        protected override bool CanMoveItemNext
        {
            get
            {
                var col = (IDataGridColumn)SelectedItem;
                // Columns flagged as not movable never move in either direction.
                if (col == null || col.CanMove == false)
                    return false;
                return base.CanMoveItemNext;
            }
        }

        protected override bool CanMoveItemPrevious
        {
            get
            {
                var col = (IDataGridColumn)SelectedItem;
                if (col == null || col.CanMove == false)
                    return false;
                // Moving back swaps with the previous column, so an immovable predecessor blocks
                // the move; this keeps fixed columns at the front in place.
                var index = Collection.IndexOf(col);
                if (index > 0)
                {
                    var previous = Collection[index - 1] as IDataGridColumn;
                    if (previous == null || previous.CanMove == false)
                        return false;
                }
                return base.CanMoveItemPrevious;
            }
        }

        /// <summary>
        /// Moves to the first movable slot instead of index 0. Example: with two fixed columns
        /// followed by movable ones, the loop stops at index 2, so the selected column lands right
        /// after the fixed ones.
        /// </summary>
        protected override void MoveItemFirst()
        {
            int index = 0;
            foreach (IDataGridColumn col in Collection)
            {
                if (col.CanMove)
                    break;
                ++index;
            }
            ExecuteReorderItem(SelectedItem, index);
        }

        public override void ReorderItem(object item, int newIndex)
        {
            // Rejects a fixed item, or a target slot held by a fixed column; an index outside the
            // collection skips the target check and goes on to the designer.
            if (!((IDataGridColumn)item).CanMove)
                return;
            if (newIndex >= 0 && newIndex < Collection.Count)
            {
                var target = Collection[newIndex] as IDataGridColumn;
                if (target == null || target.CanMove == false)
                    return;
            }
            var designer = Designer.GetControlDesigner(DataGrid) as DataGridControlDesigner;
            if (designer == null)
                return;
            DataGridColumnViewModel col = DataGrid.Find((IDataGridColumn)item);
            if (col != null)
            {
                // The column view model's own Index is passed to the designer as the source
                // position.
                int oldIndex = col.Index;
                designer.ReorderColumn(DataGrid, oldIndex, newIndex);
                SelectedItem = item;
            }
        }

        #endregion

        #region Dialog Handling

        /// <summary>
        /// Runs on OK and flags every column in the grid as confirmed, including columns that
        /// existed before the dialog opened.
        /// </summary>
        protected override void PersistItems()
        {
            foreach (DataGridColumnViewModel col in DataGrid.Columns)
            {
                col.Model.IsConfirmed = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only edits to columns get an undo entry here, and the base handler is not called, so
        /// edits to other instances are not recorded. Setting Name to the reserved value throws
        /// instead.
        /// </summary>
        protected override void CreateUndoForPropertyChange(object item, string propertyName, object oldValue, object newValue)
        {
            {
                if (!(item is IDataGridColumn))
                    return;
                if (propertyName == "Name" && (string)newValue == "SFLOPT_")
                    throw new InvalidOperationException("Reserved column name");
                // The grid ID and column index are captured instead of the column object, so undo
                // and redo look the column up again at the moment they run.
                int savedParentID = DataGrid.ID;
                int savedIndex = ((IDataGridColumn)item).Index;
                Undoable undoable =
                    new Undoable(delegate { this.SetIndirectColumnProperty(savedParentID, savedIndex, propertyName, oldValue); return true; },
                        delegate { this.SetIndirectColumnProperty(savedParentID, savedIndex, propertyName, newValue); return true; });
                UndoManager.Add(undoable);
            }
        }

        /// <summary>
        /// Undo sets the old value back, and redo resets the property to its default instead of
        /// setting a value. The method throws when the value being reset is the reserved name.
        /// </summary>
        protected override void CreateUndoForPropertyReset(object item, string propertyName, object oldValue)
        {
            {
                if (!(item is IDataGridColumn))
                    return;
                if (propertyName == "Name" && (string)oldValue == "SFLOPT_")
                    throw new InvalidOperationException("Reserved column name");
                int savedParentID = DataGrid.ID;
                int savedIndex = ((IDataGridColumn)item).Index;
                Undoable undoable =
                    new Undoable(delegate { this.SetIndirectColumnProperty(savedParentID, savedIndex, propertyName, oldValue); return true; },
                        delegate { this.ResetIndirectColumnProperty(savedParentID, savedIndex, propertyName); return true; });
                UndoManager.Add(undoable);
            }
        }

        private void ResetIndirectColumnProperty(int savedParentID, int savedIndex, string propertyName)
        {
            var columnObj = GetColumnObject(savedParentID, savedIndex) as IObjectAccessor;
            columnObj?.ResetPropertyValue(propertyName);
        }

        /// <summary>
        /// A null value is applied as a reset to the default, not as a null assignment.
        /// </summary>
        private void SetIndirectColumnProperty(int savedParentID, int savedIndex, string propertyName, object newValue)
        {
            if (newValue == null)
                ResetIndirectColumnProperty(savedParentID, savedIndex, propertyName);
            else
            {
                IDataGridColumn columnObj = GetColumnObject(savedParentID, savedIndex);
                if (columnObj != null)
                    SetColumnProperty(columnObj, propertyName, newValue);
            }
        }

        /// <summary>
        /// Finds the grid on the form by ID and returns its column at the saved index; if no grid
        /// is found, it returns null.
        /// </summary>
        private IDataGridColumn GetColumnObject(int savedParentID, int savedIndex)
        {
            IDataGrid dataGrid = (DataGrid.Form.FindControl(savedParentID) as DataGridViewModel)?.Field;
            return dataGrid?.Columns[savedIndex];
        }

        /// <summary>
        /// Writes through the property descriptor registered for the column; an unknown property
        /// name or missing metadata makes this do nothing.
        /// </summary>
        private static void SetColumnProperty(IDataGridColumn columnObj, string propertyName, object oldValue)
        {
            if (columnObj != null)
            {
                PropertyDescriptor member = ObjectMetaInfoRegistry.Get(columnObj)?.Properties.Find(propertyName);
                member?.SetValue(columnObj, oldValue);
            }
        }

        #endregion
    }
}
