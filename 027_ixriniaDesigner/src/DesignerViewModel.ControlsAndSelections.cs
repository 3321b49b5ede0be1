using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.WpfControls;
using ixrinia.Fields.Interfaces;
using System;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Resources;

namespace ixrinia.Designer {

    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        #region Paste
        /// <summary>
        /// Recreates the serialized fields under parent, selects the pasted controls and returns
        /// every created top-level field, including any field for which no control is found. The
        /// selection is cleared without a refresh because AddSelections refreshes at the end.
        /// </summary>
        private IEnumerable<IField> PasteFields(IField parent, IEnumerable<XmlFieldSerializer> fieldSerializers)
        {

            RemoveAllSelectionsInternal();
            // ToArray forces every field to be created now, so the controls exist before
            // FindControl looks them up below.
            var clonedFields = fieldSerializers.Select(fieldSerializer => { return PasteField(parent, fieldSerializer); }).ToArray();
            // Fields with no control on the form are dropped here, so they take no part in the
            // overlap check, the offset move or the selection.
            var pastedControls = clonedFields.Select(@field => Form.FindControl(@field)).Where(control => control != null).ToList();
            var offset = 0;

            // Validate paste ...
            while ((from @field in Screen.Fields
                    from pasted in pastedControls
                    where @field.ID != pasted.Field.ID
                    let fieldLayout = @field.Layout as IFixedLayout
                    let pastedFieldLayout = pasted.Field.Layout as IFixedLayout
                    where fieldLayout != null && pastedFieldLayout != null &&
                            fieldLayout.Left == pastedFieldLayout.Left + offset && fieldLayout.Top == pastedFieldLayout.Top + offset &&
                            fieldLayout.Width == pastedFieldLayout.Width && fieldLayout.Height == pastedFieldLayout.Height
                    select @field).FirstOrDefault() != null)
            { //if there is the field on the same position, move with offset ....
                // The loop repeats while some other fixed-layout field has the same size and sits
                // exactly at a pasted control's position plus the offset on both axes. For
                // example, pasting over an original at (20,30) gives offset 10; if another copy
                // already sits at (30,40), the offset becomes 20. Fields that are not IFixedLayout
                // never match.
                offset += 10;
            }

            //move controls created with the offset ....
            if (offset > 0) {
                // The same offset is applied to every pasted control, so the pasted group keeps
                // its internal arrangement.
                foreach (var item in pastedControls) {
                    item.Top = item.Top + offset;
                    item.Left = item.Left + offset;
                }
            }

            // AddSelections without append replaces the selection, and it keeps only the controls
            // that share the first pasted control's parent.
            AddSelections(pastedControls);
            return clonedFields;
        }

        /// <summary>
        /// Recursive: the field is created under parent and takes its z-order before its children
        /// are pasted beneath it, so each node in the tree is marked IsAdded and gets its own
        /// z-order.
        /// </summary>
        private IField PasteField(IField parent, XmlFieldSerializer serializer)
        {
            var field = serializer.ToField(Screen, parent);
            field.IsAdded = true;
            field.ZOrder = Screen.GetNextZOrder();
            foreach (var child in serializer.Children)
            {
                PasteField(field, child);
            }
            return field;
        }

        #endregion

        #region SelectAll

        /// <summary>
        /// Select-all needs a form whose children can be selected.
        /// </summary>
        public bool CanSelectAll { get { return Form != null; } }

        /// <summary>
        /// Selects all children within the same control container as the currently selected control, 
        /// or within the form when nothing is selected.
        /// </summary>
        private void DoSelectAll()
        {
            ControlViewModelBase parent = Form;
            if (Selections.Count > 0)
            {
                // All selections share one parent, so the first one defines the container whose
                // children are selected; AddSelections then replaces the current selection.
                parent = Selections[0].TargetViewModel.Parent;
            }
            AddSelections(parent.Children);
        }

        #endregion

        #region InsertControl

        public bool CanInsertControl
        {
            get
            {
                // Disabled while a control is already being placed or picked, so insert mode
                // cannot be entered twice.
                return Mode != DesignerMode.InsertingControl && Mode != DesignerMode.PickingControl;
            }
        }

        /// <summary>
        /// Enters insert mode for type; the control itself is created later through AddControl. For
        /// ActiveX, a dialog runs first. Cancelling the dialog or confirming without a choice
        /// returns before the mode changes. A confirmed choice is saved as the last selection in
        /// the settings and kept in m_SelectedActiveXClsid and m_SelectedActiveXName for
        /// AddControl.
        /// </summary>
        private void DoInsertControl(ControlType type)
        {
            if (type == ControlType.ActiveX)
            {
                SelectActiveXDialogViewModel model;
                // The wait cursor covers only the construction of the dialog model, not the time
                // the dialog is open.
                using (new WaitCursor())
                {
                    model = new SelectActiveXDialogViewModel();
                }
                bool? result = m_ModalDialogService.ShowDialog(model);
                if (result == null || !result.Value)
                {
                    return;
                }
                if (model.SelectedActiveX == null)
                {
                    return;
                }
                DesignerSettings.LastSelectedActiveX = model.SelectedActiveX.Clsid;
                DesignerSettings.Save();

                m_SelectedActiveXClsid = model.SelectedActiveX.Clsid;
                m_SelectedActiveXName = model.SelectedActiveX.Name;
            }

            ControlType = type;
            Mode = DesignerMode.InsertingControl;
            // RemoveAllSelections calls CheckSelections only when something was selected; the
            // explicit call makes sure the form overlay is hidden in insert mode even when the
            // selection was already empty.
            RemoveAllSelections();
            CheckSelections();
        }
        #endregion

        #region CancelInsertControl

        public bool CanCancelInsertControl
        {
            get { return Mode == DesignerMode.InsertingControl || Mode == DesignerMode.PickingControl; }
        }

        private void DoCancelInsertControl()
        {
            // Returns to normal selecting and clears any insertion cursor.
            Mode = DesignerMode.SelectingControls;
            ControlCursor = null;
        }

        #endregion

        #region DeleteControl

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanDeleteControl
        {
            get { return Selections.Count > 0; }
        }

        /// <summary>
        /// Deletes the selected control.
        /// </summary>
        public void DoDeleteControl(string description = "Delete")
        {
            // Iterates over a copy because RemoveSelection removes entries from Selections inside
            // the loop.
            List<ControlSelectionViewModel> copiedSelections = new List<ControlSelectionViewModel>(Selections);
            foreach (ControlSelectionViewModel selection in copiedSelections)
            {
                var meta = ObjectMetaInfoRegistry.Get(selection.Field);
                // Controls whose meta info says CannotDelete are skipped and stay selected. The
                // warning is shown only when a WPF Application is running.
                if (meta != null && meta.CannotDelete)
                {
                    if (Application.Current != null)
                        ixrinia.Controls.HintAssistant.Current.ShowWarning(ResourceStrings.CANNOTDELETECONTROL + " " + selection.Field.Type + ".");
                    continue;
                }
                RemoveSelection(selection);
                DeleteControl(selection.TargetViewModel);
            }
            // A single commit groups all deletions in this call into one undo step named by
            // description.
            UndoManager.Commit(description);
        }

        /// <summary>
        /// Deletes the control's subtree depth-first. Children are visited from the last index
        /// down, so removing a child does not shift the indices still to be visited. A protected
        /// child, or a deleted child whose field is not IsAdded, is passed to FindNewParent
        /// together with the control being deleted.
        /// </summary>
        private void DeleteControl(ControlViewModel controlViewModel)
        {
            for (int index = controlViewModel.Children.Count - 1; index >= 0; index--)
            {
                var childToDelete = controlViewModel.Children[index];
                var meta = ObjectMetaInfoRegistry.Get(childToDelete.Field);
                if (meta != null && meta.CannotDelete)
                {
                    if (Application.Current != null)
                        ixrinia.Controls.HintAssistant.Current.ShowWarning(ResourceStrings.CANNOTDELETECONTROL + " " + childToDelete.Field.Type + ".");
                    FindNewParent(controlViewModel, childToDelete);
                    continue;
                }
                DeleteControl(childToDelete);
                if (!childToDelete.Field.IsAdded)
                {
                    FindNewParent(controlViewModel, childToDelete);
                }
            }

            // The control designer is asked first. Only when OnControlDeleted returns false is the
            // undo entry recorded and the field removed from Screen.Controls, and the undo entry
            // is created before the removal.
            if (!GetControlDesigner(controlViewModel).OnControlDeleted(controlViewModel))
            {
                CreateUndoForRemoveControl(controlViewModel.Field);
                Screen.Controls.Remove(controlViewModel.Field);
            }
        }

        #endregion

        #region ShowHiddenFields

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanShowHiddenFields
        {
            get
            {
                // Always enabled; each Do* in these toggle regions just flips its flag.
                return true;
            }
        }

        /// <summary>
        /// Toggles the display of fields marked as hidden.
        /// </summary>
        public void DoShowHiddenFields()
        {
            ShowHiddenFields = !ShowHiddenFields;
        }

        #endregion

        #region ShowRulers

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanShowRulers
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Toggles the display of rulers around the designer surface.
        /// </summary>
        public void DoShowRulers()
        {
            ShowRulers = !ShowRulers;
        }

        #endregion

        #region ShowTabOrder

        public bool CanShowTabOrder
        {
            get
            {
                return true;
            }
        }

        public void DoShowTabOrder()
        {
            // Flips tab-order display; as with the other toggles, no undo entry is made.
            ShowTabOrder = !ShowTabOrder;
        }

        #endregion

        #region ShowHostDatabase

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanShowHostDatabase
        {
            get
            {
                // The host database view is offered only for generated forms, and never while no
                // screen is loaded.
                return Screen != null && Screen.IsGeneratedForm;
            }
        }

        public void DoShowHostDatabase()
        {
            ShowHostDatabase = !ShowHostDatabase;
        }

        #endregion

        #region ShowToolBox

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanShowToolBox
        {
            get
            {
                return true;
            }
        }

        public void DoShowToolBox()
        {
            // Toggles toolbox visibility without touching the screen or the undo history.
            ShowToolBox = !ShowToolBox;
        }

        #endregion

        #region SnapToEdges

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanSnapToEdges
        {
            get
            {
                return true;
            }
        }

        public void DoSnapToEdges()
        {
            SnapToEdges = !SnapToEdges;
        }

        #endregion

        #region SnapToCenter

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanSnapToCenter
        {
            get
            {
                return true;
            }
        }

        public void DoSnapToCenter()
        {
            // Snap options are plain flags; how they affect dragging is decided wherever they are
            // read.
            SnapToCenter = !SnapToCenter;
        }

        #endregion

        #region SnapToBaseline

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanSnapToBaseline
        {
            get
            {
                return true;
            }
        }

        public void DoSnapToBaseline()
        {
            SnapToBaseline = !SnapToBaseline;
        }

        #endregion

        #region SnapToEvenSpacing

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanSnapToEvenSpacing
        {
            get
            {
                return true;
            }
        }

        public void DoSnapToEvenSpacing()
        {
            SnapToEvenSpacing = !SnapToEvenSpacing;
        }

        #endregion

        #region SnapToRulerGuides

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanSnapToRulerGuides
        {
            get
            {
                return true;
            }
        }

        public void DoSnapToRulerGuides()
        {
            SnapToRulerGuides = !SnapToRulerGuides;
        }

        #endregion

        #region LockControls

        /// <summary>
        /// CommandBinding to enable/disable commands.
        /// </summary>
        public bool CanLockControls
        {
            get
            {
                return Selections.Count > 0;
            }
        }

        /// <summary>
        /// Lock acts as a toggle for the whole selection. If any selected control is unlocked, all
        /// become locked; otherwise all become unlocked. For example, with two locked and one
        /// unlocked, locked is true and only the unlocked control changes.
        /// </summary>
        public void DoLockControls()
        {
            var locked = Selections.Any(s => !s.Field.Locked);
            foreach (ControlSelectionViewModel selection in Selections)
            {
                if (selection.Field.Locked != locked)
                {
                    selection.Field.Locked = locked;
                    // Only fields whose value differed are changed, so after the assignment the
                    // old value is always the opposite of locked.
                    UndoManager.CreateUndoForPropertyChange(selection.Field, "Locked", !selection.Field.Locked, locked);
                }
            }
            UndoManager.Commit("Lock Controls");
            // The lock state can change which commands are available, so WPF is asked to re-query
            // CanExecute.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region ZoomIn

        public bool CanZoomIn
        {
            get
            {
                // Zooming in stops once the maximum is reached, and it also needs a form to be
                // loaded.
                if (ZoomPercentage >= MaxZoomPercentage)
                {
                    return false;
                }
                return Form != null;
            }
        }

        /// <summary>
        /// Rounds down to a multiple of ZoomPercentageIncrement and then adds one increment. With
        /// an increment of 25, 110 becomes 100 and then 125, and 100 becomes 125. This method does
        /// not clamp; CanZoomIn guards the upper bound.
        /// </summary>
        public void DoZoomIn()
        {
            int currentValue = ZoomPercentage;
            currentValue -= currentValue % ZoomPercentageIncrement;
            currentValue += ZoomPercentageIncrement;
            ZoomPercentage = currentValue;
        }

        #endregion

        #region ZoomOut

        public bool CanZoomOut
        {
            get
            {
                if (ZoomPercentage <= MinZoomPercentage)
                {
                    return false;
                }
                return Form != null;
            }
        }

        /// <summary>
        /// An off-step value drops to the step below it; an on-step value drops by one full step.
        /// With an increment of 25, 110 becomes 100 and 100 becomes 75. CanZoomOut guards the lower
        /// bound.
        /// </summary>
        public void DoZoomOut()
        {
            int currentValue = ZoomPercentage;
            if (currentValue % ZoomPercentageIncrement != 0)
            {
                currentValue -= currentValue % ZoomPercentageIncrement;
            }
            else
            {
                currentValue -= ZoomPercentageIncrement;
            }
            ZoomPercentage = currentValue;
        }

        #endregion

        #region FormSize

        private bool CanChangeFormSize
        {
            // Popup screens cannot be resized from the form-size menu.
            get { return !Screen.Popup; }
        }

        /// <summary>
        /// Sets a fixed width and height and makes the screen resizable. The form overlay is
        /// created if missing. Both undo entries are recorded while Screen still holds its old
        /// values, and only then is Screen changed, so the undo captures the previous size and
        /// flag.
        /// </summary>
        private void ChangeFormSize(int width, int height)
        {
            if (FormSelection == null)
            {
                FormSelection = new FormSelectionViewModel(this, Form);
            }

            CreateUndoForFormSizeChange(Screen, Screen.Resizable, true);
            CreateUndoForScreenSizeChange(Screen, new Rect(0, 0, Screen.Width, Screen.Height),
                new Rect(0, 0, width, height));
            Screen.Resizable = true;
            Screen.Width = width;
            Screen.Height = height;
            EnableDeviceMenu();
            UndoManager.Commit("Form Size");
        }

        /// <summary>
        /// Switches to a custom size: the device menu is reset and the custom item is checked. Only
        /// the resizable flag changes, and the current width and height are kept.
        /// </summary>
        private void CustomFormSize()
        {
            ResetDeviceMenu();
            DeviceSubMenu.Find("miCustomSize").IsChecked = true;
            if (FormSelection == null)
            {
                FormSelection = new FormSelectionViewModel(this, Form);
            }

            CreateUndoForFormSizeChange(Screen, Screen.Resizable, true);
            Screen.Resizable = true;
            UndoManager.Commit("Form Size");
        }

        /// <summary>
        /// Returns to the non-resizable form, recording the old resizable flag for undo before
        /// clearing it.
        /// </summary>
        private void ResetFormSize()
        {
            if (FormSelection == null)
            {
                FormSelection = new FormSelectionViewModel(this, Form);
            }

            CreateUndoForFormSizeChange(Screen, Screen.Resizable, false);
            Screen.Resizable = false;
            EnableDeviceMenu();
            UndoManager.Commit("Form Size");
        }

        #endregion

        #region AddControl

        public ControlViewModel AddControl()
        {
            return AddControl(Form, ControlType);
        }

        public ControlViewModel AddControl(ControlViewModelBase parent)
        {
            return AddControl(parent, ControlType);
        }

        public ControlViewModel AddControl(ControlViewModelBase parent, ControlType controlType)
        {
            return AddControl(parent, controlType, false);
        }

        /// <summary>
        /// Creates a control of controlType under parent using ControlCreationRectangle, records
        /// undo, optionally selects it, notifies its designer and commits. Here name is only the
        /// undo description. For ActiveX it keeps just the letters of the chosen name, so "My-Ctrl
        /// 2" becomes "MyCtrl", and it falls back to "ActiveX" when nothing remains.
        /// </summary>
        public ControlViewModel AddControl(ControlViewModelBase parent, ControlType controlType, bool appendSelection)
        {
            var name = controlType.ToString();
            if (controlType == ControlType.ActiveX)
            {
                name = m_SelectedActiveXName ?? string.Empty;
                // Remove special characters from name
                for (int index = name.Length - 1; index >= 0; index--)
                {
                    if (!char.IsLetter(name[index]))
                    {
                        name = name.Remove(index, 1);
                    }
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = "ActiveX";
                }
            }

            string caption = null;
            var meta = ObjectMetaInfoRegistry.Get(controlType);
            // Types whose meta info has a Caption property get the literal text "Caption" as their
            // initial caption; others get null.
            if (meta.Properties.Find("Caption") != null)
                caption = "Caption";

            IField field = null;
            var parentControl = parent as ControlViewModel;
            var parentField = parentControl != null ? parentControl.Field : null;
            // Inside a container field, the child gets a name unique among all form controls,
            // starting from "Control". Otherwise it goes to Screen.Controls with an empty name and
            // the parent field, which is null when parent is not a ControlViewModel.
            if (parentField is IControlContainerField)
            {
                var controlNamePrefix = UniqueNameGenerator.NextUniqueControlName(Form.ControlViewModels.Select(controlViewModel => controlViewModel.Field.Name), "Control");
                field = (parentField as IControlContainerField).AddChild(controlNamePrefix, controlType, caption,
                    (int)ControlCreationRectangle.Left, (int)ControlCreationRectangle.Top,
                    (int)ControlCreationRectangle.Width, (int)ControlCreationRectangle.Height);
            }
            else
            {
                field = Screen.Controls.Add(string.Empty, controlType, caption, (int)ControlCreationRectangle.Left,
                    (int)ControlCreationRectangle.Top, (int)ControlCreationRectangle.Width,
                    (int)ControlCreationRectangle.Height, parentField);
            }
            if (Screen.IsGeneratedForm)
            {
                // On generated forms, only the first DDSAttribute is applied because of the break.
                // It can rename the field with its prefix and set MaxLength when the field has
                // that property. The property grid then focuses Name.
                var all = field.GetType().GetCustomAttributes(typeof(DDSAttribute), true);
                foreach (DDSAttribute a in all)
                {
                    if (!string.IsNullOrEmpty(a.NamePrefix))
                    {
                        var existingNames = Form.ControlViewModels.Select(
                                    controlViewModel => controlViewModel.Field.Name);
                        field.Name = UniqueNameGenerator.NextUniqueControlName(existingNames, a.NamePrefix);
                    }
                    if (a.DefaultLength != 0 && ObjectMetaInfo.HasProperty(field, "MaxLength"))
                    {
                        ObjectMetaInfo.SetProperty(field, "MaxLength", a.DefaultLength);
                    }
                    PropertyGrid.LastSelectedPropertyName = "Name";
                    break;
                }
            }

            if (controlType == ControlType.ActiveX)
            {
                (field as IActiveXField).CLSID = m_SelectedActiveXClsid.ToString("B");
            }

            Mode = DesignerMode.SelectingControls;
            ControlViewModel control = null;
            // The code takes the last entry of Form.ControlViewModels as the control just created.
            // If the list is empty, nothing is recorded, nothing is committed and null is
            // returned.
            if (Form.ControlViewModels.Count > 0)
            {
                control = Form.ControlViewModels[Form.ControlViewModels.Count - 1];
            }
            if (control != null)
            {
                CreateUndoForAddControl(control.Field);
                // Selection is skipped while an undo operation is in progress, so no selection
                // change is recorded in the middle of it.
                if (!UndoManager.IsInProgress)
                {
                    AddSelection(control, appendSelection);
                }
                GetControlDesigner(control).OnControlAdded(control);
                UndoManager.Commit("Insert " + name);
            }
            return control;
        }

        #endregion

        #region AddFunctionKey

        /// <summary>
        /// Adds a function key with a unique "FunctionKey" name, passing the name twice, and the
        /// next free output key. The undo entry and the selection are made only if the bar has
        /// children, but the commit always runs. The last bar child is returned as the new key.
        /// </summary>
        public ControlViewModel AddFunctionKey()
        {
            ControlViewModel control = null;
            string name = UniqueNameGenerator.NextUniqueControlName(FunctionKeyBar.Children.Select(child => child.Field.Name), "FunctionKey");
            var outputKey = GetUnusedOutputKey();
            IField field = Screen.FunctionKeys.Add(name, name, (int)outputKey);
            if (FunctionKeyBar.Children.Count > 0)
            {
                control = FunctionKeyBar.Children[FunctionKeyBar.Children.Count - 1];
                CreateUndoForAddControl(field);
                if (!UndoManager.IsInProgress)
                {
                    AddSelection(control, false); // adding function key not within transaction
                }
            }
            UndoManager.Commit("Insert FunctionKey");
            return control;
        }

        /// <summary>
        /// Enter is used when no key has it yet. Otherwise the first unused value among 24
        /// consecutive key values starting at 112 is returned. If all of those are used too, Enter
        /// is returned again even though it is already taken.
        /// </summary>
        private AidKey GetUnusedOutputKey()
        {
            var usedKeys = FunctionKeyBar.Children.Select(child => (child.Field as IFunctionKeyField).OutputKey);
            if (usedKeys.Contains(AidKey.Enter))
            {
                for (int index = 0; index < 24; index++)
                {
                    AidKey key = (AidKey)(112 + (short)index);
                    if (!usedKeys.Contains(key))
                    {
                        return key;
                    }
                }
            }
            return AidKey.Enter;
        }

        #endregion

        #region AddSelection

        /// <summary>
        /// Appending is refused for a control that is already selected or whose parent differs from
        /// the first selection's parent, which keeps multi-selection among siblings.
        /// </summary>
        public bool CanAppendSelect(ControlViewModelBase control)
        {
            foreach (ControlSelectionViewModel selection in m_Selections)
            {
                if (selection.TargetViewModel == control)
                {
                    return false;
                }
            }
            if (m_Selections.Count > 0 &&
                control.Parent != m_Selections[0].TargetViewModel.Parent)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With append, the control is added to the selection only if CanAppendSelect allows it.
        /// Without append, it becomes the only selection; if it already is, nothing happens, which
        /// avoids a redundant undo entry and events. Clearing also drops the group overlay before
        /// the new entry is added and the views are refreshed.
        /// </summary>
        public void AddSelection(ControlViewModel control, bool append)
        {
            if (append)
            {
                if (!CanAppendSelect(control))
                    return; // not valid
            }
            else
            {
                if (m_Selections.Count == 1 &&
                    m_Selections[0].TargetViewModel == control)
                {
                    return;
                }
                if (m_Selections.Count > 0)
                {
                    RemoveAllSelectionsInternal();
                    if (GroupSelection != null)
                    {
                        GroupSelection = null;
                    }
                }
            }

            NotifyControlSelected(control);
            CreateUndoForAddSelection(control.Field);
            m_Selections.Add(new ControlSelectionViewModel(this, control));

            UpdateProperties();
            CheckSelections();
            TriggerSelectionEvents();
            UpdateStatusBarLocation();
        }

        #endregion

        #region AddSelections

        public void AddSelections(IEnumerable<ControlViewModel> controls)
        {
            AddSelections(controls, false);
        }

        /// <summary>
        /// Without append, the current selection is replaced. Controls whose parent differs from
        /// the first newly added one are ignored. Controls that are already selected are notified
        /// again but not duplicated. Undo entries for all new selections are recorded before the
        /// list is extended.
        /// </summary>
        public void AddSelections(IEnumerable<ControlViewModel> controls, bool append)
        {
            if (!append && m_Selections.Count > 0)
            {
                RemoveAllSelectionsInternal();
            }
            List<ControlSelectionViewModel> addedSelections = new List<ControlSelectionViewModel>();
            foreach (ControlViewModel control in controls)
            {
                if (addedSelections.Count <= 0 || control.Parent == addedSelections[0].TargetViewModel.Parent)
                {
                    bool selected = false;
                    foreach (ControlSelectionViewModel selection in m_Selections)
                    {
                        if (selection.TargetViewModel == control)
                        {
                            selected = true;
                            break;
                        }
                    }
                    if (!selected)
                    {
                        addedSelections.Add(new ControlSelectionViewModel(this, control));
                    }
                    NotifyControlSelected(control);
                }
            }
            foreach (ControlSelectionViewModel selection in addedSelections)
            {
                CreateUndoForAddSelection(selection.Field);
            }

            m_Selections.AddRange(addedSelections);

            UpdateProperties();
            CheckSelections();
            TriggerSelectionEvents();
            UpdateStatusBarLocation();
        }

        #endregion

        #region RemoveSelection

        public void RemoveSelection(ControlSelectionViewModel selection)
        {
            // While IgnoreSelectionChanges is set, removal is a no-op: no event, no undo entry and
            // no refresh.
            if (IgnoreSelectionChanges) return;
            NotifyControlDeselected(selection.TargetViewModel);
            CreateUndoForRemoveSelection(selection.Field);
            m_Selections.Remove(selection);
            UpdateProperties();
            CheckSelections();
            TriggerSelectionEvents();
            UpdateStatusBarLocation();
        }

        #endregion

        #region RemoveAllSelections

        public void RemoveAllSelections()
        {
            // An empty selection is left alone, so no refresh or selection events fire.
            if (m_Selections.Count > 0)
            {
                RemoveAllSelectionsInternal();
                UpdateProperties();
                CheckSelections();
                TriggerSelectionEvents();
                UpdateStatusBarLocation();
            }
        }

        #endregion

        #region RemoveAllSelectionsInternal

        /// <summary>
        /// Deselects and records undo for every entry but does no refresh; callers must follow with
        /// UpdateProperties, CheckSelections and the events themselves.
        /// </summary>
        private void RemoveAllSelectionsInternal()
        {
            foreach (ControlSelectionViewModel selection in m_Selections)
            {
                NotifyControlDeselected(selection.TargetViewModel);
                CreateUndoForRemoveSelection(selection.Field);
            }
            m_Selections.Clear();
        }

        #endregion

        #region CheckSelections

        /// <summary>
        /// Syncs the overlays with m_Selections. The form overlay appears only when nothing is
        /// selected and the mode is not inserting, picking or dragging a ruler. An empty selection
        /// also ends ControlPainter mode. The group overlay exists exactly when two or more
        /// controls are selected.
        /// </summary>
        private void CheckSelections()
        {
            bool showFormSelection = false;
            if (m_Selections.Count == 0)
            {
                showFormSelection = true;
                if (Mode == DesignerMode.ControlPainter)
                {
                    Mode = DesignerMode.SelectingControls;
                }
                if (Mode == DesignerMode.InsertingControl || Mode == DesignerMode.PickingControl ||
                    Mode == DesignerMode.DraggingRuler)
                {
                    showFormSelection = false;
                }
            }
            if (showFormSelection)
            {
                if (FormSelection == null)
                {
                    FormSelection = new FormSelectionViewModel(this, Form);
                }
            }
            else
            {
                FormSelection = null;
            }

            if (m_Selections.Count > 1)
            {
                if (GroupSelection == null)
                {
                    GroupSelection = new GroupSelectionViewModel(this);
                }
            }
            else
            {
                GroupSelection = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns the selection wrapper for control, or null when the control is not selected.
        /// </summary>
        public ControlSelectionViewModel FindSelection(ControlViewModelBase control)
        {
            foreach (ControlSelectionViewModel selection in m_Selections)
            {
                if (selection.TargetViewModel == control)
                {
                    return selection;
                }
            }
            return null;
        }

        #region TabSelection

        /// <summary>
        /// Moves the selection through the form's controls in z-order. Index -1 stands for "nothing
        /// selected" and is a stop in the cycle. With three controls, tabbing forward from index 2
        /// clears the selection, and the next tab selects index 0. Tabbing back from index 0 clears
        /// it, and the next back-tab selects index 2.
        /// </summary>
        public void TabSelection(bool backTab)
        {
            List<ControlViewModel> controls = new List<ControlViewModel>(Form.ControlViewModels);
            // The comparer never returns 0, so controls with equal z-order keep no guaranteed
            // order.
            controls.Sort((c1, c2) => ((c1.ZOrder < c2.ZOrder) ? -1 : 1));
            int controlIndex = -1;
            if (Selections.Count > 0)
            {
                // A selected control that is not among Form.ControlViewModels gives index -1, so
                // tabbing starts as if nothing were selected.
                controlIndex = controls.IndexOf(Selections[0].TargetViewModel);
            }
            controlIndex += backTab ? -1 : 1;
            if (controlIndex < -1)
            {
                controlIndex = controls.Count - 1;
            }
            if (controlIndex >= controls.Count)
            {
                controlIndex = -1;
            }
            if (controlIndex < 0)
            {
                RemoveAllSelections();
                return;
            }
            AddSelection(controls[controlIndex], false);
        }

        #endregion
    }
}
