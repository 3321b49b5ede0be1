/*
 * Contract for the designer view model that a design surface works with: the screen and form being
 * edited, the current selection and the selectable controls, the property grid, zoom commands and
 * the undo manager. Callers change the selection through the add and remove methods; the
 * Selections list itself is read-only. Edits to screens, fields and tab order are recorded as undo
 * entries through the CreateUndo methods, and the ApplyUndo methods act on a field ID or a field
 * with its parent ID.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.WpfControls;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ixrinia.Designer
{
    /// <summary>
    /// Defines the base functionality for a control showing selection glyphs.
    /// </summary>
    public interface IDesignerViewModel
    {
        IUndoManager UndoManager { get; }

        IScreen Screen { get; }

        FormViewModel Form { get; }

        ControlViewModelBase SelectedInstance { get; set; }

        IReadOnlyList<ControlSelectionViewModel> Selections { get; }

        IReadOnlyList<ControlViewModelBase> SelectableItems { get; }

        PropertyGridViewModel PropertyGrid { get; }

        ICommand ZoomInCommand { get; }

        ICommand ZoomOutCommand { get; }

        ControlViewModel AddFunctionKey();

        /// <summary>
        /// The append flag tells the implementation whether this control joins the current
        /// selection rather than standing alone; the tab order list passes true.
        /// </summary>
        void AddSelection(ControlViewModel control, bool append);

        void AddSelections(IEnumerable<ControlViewModel> controls);

        void AddSelections(IEnumerable<ControlViewModel> controls, bool append);

        void ApplyUndoForAddControl(int fieldID);

        void ApplyUndoForRemoveControl(IField undoField, int parentID); 

        /// <summary>
        /// The two overloads differ only in whether the changed object is an IScreen or an IField.
        /// </summary>
        void CreateUndoForPropertyChange(IScreen screen, String property, Object oldValue, Object newValue);

        void CreateUndoForPropertyChange(IField screen, String property, Object oldValue, Object newValue);

        /// <summary>
        /// The indexes are positions within the parent's child list, not rows of any view.
        /// </summary>
        void CreateUndoForTabOrderChange(IField parent, int oldChildIndex, int newChildIndex);

        ControlDesigner GetControlDesigner(ControlViewModelBase controlViewModel);

        ControlDesigner GetControlDesigner(Type type);

        void PickControl(ControlViewModelBase controlViewModel);

        void RemoveSelection(ControlSelectionViewModel selection);

        void RemoveAllSelections();
    }
}
