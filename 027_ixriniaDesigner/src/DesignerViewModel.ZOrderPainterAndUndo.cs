/*
 * Rearranges the z-order of selected designer controls, copies appearance properties from one
 * selected control to another, and records undo/redo entries for designer edits. The z-order
 * commands build a z-sorted copy of the first selection's siblings and reposition the selected
 * controls within it. ResequenceZOrder then swaps ZOrder values until they ascend along that list,
 * adding an undo entry per swap before the command calls Commit with a label. Undo entries capture
 * field IDs and values, and replay them by finding the field on Screen and its view model through
 * Form (or FunctionKeyBar).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
	{
		#region Commands bound in designer

		#region ArrangeAndOrder
		/// <summary>
		/// Moves the selected controls to the start of the sibling list and keeps their relative
		/// order. For example, siblings A0 B1 C2 D3 with C and D selected become the list C D A B,
		/// which resequencing numbers C0 D1 A2 B3.
		/// </summary>
		public void DoOrderToBack()
		{
			List<ControlViewModel> selectedControls = this.GetSelectedControlsSortedByZOrder();
			// Indexing Selections[0] requires at least one selection, and all selections are taken
			// to share that control's parent.
			List<ControlViewModel> children = this.GetChildControlsSortedByZOrder(this.Selections[0].TargetViewModel.Parent);

			int backIndex = 0;
			foreach (ControlViewModel control in selectedControls) 
			{ 
				children.Remove(control);
				children.Insert(backIndex++, control);
			}

			this.ResequenceZOrder(children);

			UndoManager.Commit("Order to Back");
		}

		public bool CanOrderForwards
		{
			get { return this.CanOrderToFront; }
		}


		/// <summary>
		/// Lifts the selected block one slot above the sibling that followed its lowest member. For
		/// example, with A B C D and B selected, the start index is 1, removal leaves A C D, and
		/// inserting at 2 gives A C B D.
		/// </summary>
		public void DoOrderForwards()
		{
			List<ControlViewModel> selectedControls = this.GetSelectedControlsSortedByZOrder();
			List<ControlViewModel> children = this.GetChildControlsSortedByZOrder(this.Selections[0].TargetViewModel.Parent);

			int selectedControlsStartIndex = -1;
			foreach (ControlViewModel control in selectedControls)
			{
				// Only the lowest-z selected control sets the index, and it is read before any
				// removal, so it is a position in the full list.
				if (selectedControlsStartIndex == -1)
					selectedControlsStartIndex = children.IndexOf(control);
				children.Remove(control);
			}

			selectedControlsStartIndex++;
			foreach (ControlViewModel control in selectedControls) 
			{
				// When the block is already at the top, the index runs past the end and the
				// control is appended instead.
				if (selectedControlsStartIndex >= children.Count)
					children.Add(control);
				else
					children.Insert(selectedControlsStartIndex, control);
				selectedControlsStartIndex++;
			}

			this.ResequenceZOrder(children);

			UndoManager.Commit("Order Forwards");
		}

		public bool CanOrderBackwards
		{
			get { return this.CanOrderToBack; }
		}

		/// <summary>
		/// Mirrors DoOrderForwards, inserting the block one slot lower. For example, with A B C D
		/// and C selected, the index 2 drops to 1 after removal from A B D, giving A C B D.
		/// </summary>
		public void DoOrderBackwards()
		{
			List<ControlViewModel> selectedControls = this.GetSelectedControlsSortedByZOrder();
			List<ControlViewModel> children = this.GetChildControlsSortedByZOrder(this.Selections[0].TargetViewModel.Parent);

			int selectedControlsStartIndex = -1;
			foreach (ControlViewModel control in selectedControls) 
			{
				if (selectedControlsStartIndex == -1)
					selectedControlsStartIndex = children.IndexOf(control);
				children.Remove(control);
			}

			selectedControlsStartIndex--;
			foreach (ControlViewModel control in selectedControls) 
			{
				// Clamps the index when the lowest selected control is already at the back, which
				// would otherwise give an index of -1 on the first insert.
				selectedControlsStartIndex = Math.Max(selectedControlsStartIndex, 0);
				children.Insert(selectedControlsStartIndex, control);
				selectedControlsStartIndex++;
			}

			this.ResequenceZOrder(children);

			UndoManager.Commit("Order Backwards");
		}

		public bool CanOrderBasedOnLayout
		{
			get 
			{
				if (!this.AreSelectionsMoveable(2))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Gives the selected controls z-order in reading order, top to bottom and then left to
		/// right. Only the selected controls are resequenced, so they trade their existing ZOrder
		/// values among themselves and unselected siblings keep theirs.
		/// </summary>
		public void DoOrderBasedOnLayout()
		{
			List<ControlViewModel> selectedControls = new List<ControlViewModel>(this.Selections.Count);
			foreach (ControlSelectionViewModel selection in this.Selections)
			{
				selectedControls.Add(selection.TargetViewModel);
			}
			// One control precedes another only when its bounds end at or before the other's
			// start. A control at Top 0 with Height 20 comes before one at Top 30, because 0 + 20
			// <= 30. Overlapping controls compare as equal.
			selectedControls.Sort((c1, c2) => {
				if ((c1.Top + c1.ActualSize.Height) <= c2.Top)
					return -1;
				if (c1.Top >= (c2.Top + c2.ActualSize.Height))
					return 1;
				if ((c1.Left + c1.ActualSize.Width) <= c2.Left)
					return -1;
				if (c1.Left >= (c2.Left + c2.ActualSize.Width))
					return 1;
				return 0;
			});

			this.ResequenceZOrder(selectedControls);

			UndoManager.Commit("Order Based on Layout");
		}

		/// <summary>
		/// Ties count as the front, since only a strictly higher sibling ZOrder returns false. The
		/// control also meets itself in the loop, which is harmless. A control with no parent
		/// reports false.
		/// </summary>
		private bool IsAtFront(ControlViewModelBase control)
		{
			if (control.Parent == null)
				return false;
			foreach (ControlViewModel child in control.Parent.Children)
			{
				if (child.ZOrder > control.ZOrder)
					return false;
			}
			return true;
		}
		private bool IsAtBack(ControlViewModel control)
		{
			if (control.Parent == null)
				return false;
			foreach (ControlViewModel child in control.Parent.Children)
			{
				if (child.ZOrder < control.ZOrder)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the selected controls in ascending ZOrder, the order every reorder command
		/// processes them in.
		/// </summary>
		private List<ControlViewModel> GetSelectedControlsSortedByZOrder()
		{
			List<ControlViewModel> controls = new List<ControlViewModel>(this.Selections.Count);
			foreach (ControlSelectionViewModel selection in this.Selections)
			{
				controls.Add(selection.TargetViewModel);
			}
			controls.Sort((c1, c2) => { return (c1.ZOrder < c2.ZOrder ? -1 : 1); });
			return controls;
		}

		public List<ControlViewModel> GetChildControlsSortedByZOrder(ControlViewModelBase parent)
		{
			// Copies Children, so reordering this list leaves the parent's collection untouched.
			List<ControlViewModel> controls = new List<ControlViewModel>(parent.Children);
			controls.Sort((c1, c2) => { return (c1.ZOrder < c2.ZOrder ? -1 : 1); });
			return controls;
		}

		/// <summary>
		/// Bubble-sorts ZOrder values rather than list items: the list order is the desired order,
		/// and adjacent values are exchanged until they ascend. The set of ZOrder values is
		/// unchanged. For example, values 2 3 0 1 pass through 2 0 1 3 and then reach 0 1 2 3.
		/// </summary>
		public void ResequenceZOrder(List<ControlViewModel> controls)
		{
			bool resequencing = true;
			while (resequencing)
			{
				resequencing = false;
				for (int i = 0; i < controls.Count - 1; i++)
				{
					if (controls[i].ZOrder > controls[i + 1].ZOrder)
					{
						// These entries are added before the swap because
						// CreateUndoForZOrderChange reads each field's current ZOrder as its old
						// value.
						CreateUndoForZOrderChange(controls[i].Field, controls[i + 1].ZOrder);
						CreateUndoForZOrderChange(controls[i + 1].Field, controls[i].ZOrder);

						int zOrder = controls[i].ZOrder;
						controls[i].ZOrder = controls[i + 1].ZOrder;
						controls[i + 1].ZOrder = zOrder;
						resequencing = true;
					}
				}
			}
		}
		#endregion

		#region ControlPainter
		public bool CanControlPainter
		{
			// The command stays enabled in painter mode so it can be toggled off. Outside that
			// mode it needs exactly one selected control to act as the source.
			get { return this.Mode == DesignerMode.ControlPainter || this.Selections.Count == 1; }
		}

		public void DoControlPainter()	// this is a toggle (note the abandonment of the single command pattern here)
		{
			if (this.Mode == DesignerMode.ControlPainter)
				this.Mode = DesignerMode.SelectingControls;
			else
				this.Mode = DesignerMode.ControlPainter;
		}

		/// <summary>
		/// Copies the source's eligible properties onto the target, matching them by name.
		/// Non-browsable, read-only, runtime-only and unsaved properties are skipped, along with
		/// the listed categories, and object or picture properties unless they are in the Font
		/// category. A failure on one property is swallowed so the others are still copied, and one
		/// Commit covers the whole paint.
		/// </summary>
		public void PaintControl(ControlViewModel target)
		{
			ControlViewModel source = this.Selections[0].TargetViewModel;
			if (source == target)
				return;

			ObjectMetaInfo metaInfo = ObjectMetaInfoRegistry.Get(source.Field.Type);
			ObjectMetaInfo targetMetaInfo = ObjectMetaInfoRegistry.Get(target.Field.Type);
			foreach (PropertyMetaInfo pi in metaInfo.Properties)
			{
				if (!pi.IsBrowsable || pi.IsReadOnly || pi.IsRuntimeOnly || pi.DontSave || pi.Category == "Buddy" || pi.Category == "Data" || pi.Category == "Events" || pi.Category == "Position")
					continue;
				if ((pi.PropertyTypeCode == PropertyTypeCode.Object || pi.PropertyTypeCode == PropertyTypeCode.Picture) && pi.Category != "Font")
					continue;

				string name = pi.Name;				
				// The target may be a different type, so its metadata is searched by name and
				// properties it lacks are skipped.
				PropertyMetaInfo targetPi = targetMetaInfo.Properties.Find(name);
				if (targetPi == null)
					continue;

				try
				{
					object newValue = pi.GetValue(source.Field);
					object oldValue = targetPi.GetValue(target.Field);
					// A target with no stored value is recorded with a null old value rather than
					// whatever the getter returns.
					if (!target.Field.HasPropertyValue((ushort)pi.PropertyCode))
						oldValue = null;

					CreateUndoForPropertyChange(target.Field, name, oldValue, newValue);

					// A source that has no stored value of its own resets the target's property
					// rather than copying the getter's result.
					if (source.Field.HasPropertyValue((ushort)pi.PropertyCode))
						targetPi.SetValue(target.Field, newValue);
					else
					{
						// IObjectAccessor fields are reset by property code, and other fields
						// through the property metadata.
						if (target.Field is IObjectAccessor)
							target.Field.ResetPropertyValue((ushort)pi.PropertyCode);
						else
							targetPi.ResetValue(target.Field);
					}
				}
				catch (Exception)
				{
				}
			}

			UndoManager.Commit("Paint");
		
		}
		#endregion
		#endregion

		#region Undo support

		public IUndoManager UndoManager
		{
			get;
			private set;
		}

		/// <summary>
		/// While this is true, CanUndo and CanRedo both report false.
		/// </summary>
		public bool InPlaceEditing
		{
			get;
			set;
		}

		public bool CanUndo
		{
			get
			{
				if (InPlaceEditing)
					return false;
				return UndoManager.CanUndo;
			}
		}

		/// <summary>
		/// An exception from Undo is shown to the user as a warning instead of propagating.
		/// </summary>
		void DoUndo()
		{
			try
			{
				UndoManager.Undo();
			}
			catch (Exception ex)
			{
				HintAssistant.Current.ShowWarning($"{ex.Message}");
			}
		}
		public bool CanRedo
		{
			get
			{
				if (InPlaceEditing)
					return false;
				return UndoManager.CanRedo;
			}
		}

		void DoRedo()
		{
			try
			{
				UndoManager.Redo();
			}
			catch (Exception ex)
			{
				HintAssistant.Current.ShowWarning($"{ex.Message}");
			}
		}

		/// <summary>
		/// Captures the pasted IDs at creation time. Undo deletes each pasted control by ID, and
		/// redo pastes the serializers again under the parent chosen for the first serializer's
		/// control type. No entry is added when there are no serializers.
		/// </summary>
		internal void CreateUndoForPasteControls(IEnumerable<IField> pastedFields, IEnumerable<XmlFieldSerializer> fieldSerializers)
		{
			int[] fieldIds = pastedFields.Select(pastedField => pastedField.ID).ToArray();

			XmlFieldSerializer[] fieldSerializersArray = fieldSerializers.ToArray();
			if (fieldSerializersArray.Length == 0)
				return;

			Func<bool> undoAction = () =>
			{
				foreach (int fieldId in fieldIds)
					ApplyUndoForAddControl(fieldId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				GetPasteParent(fieldSerializersArray.First().ControlType, out IField parent);

				PasteFields(parent, fieldSerializersArray);

				return true;
			};
			// Selection entries pass true as the last argument, while every other entry in this
			// file passes false.
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		/// <summary>
		/// Undo deletes the control by ID, and redo rebuilds it from the captured IField under its
		/// original parent ID.
		/// </summary>
		internal void CreateUndoForAddControl(IField field)
		{
			int fieldId = field.ID;
			int parentId = field.ParentID;
			Func<bool> undoAction = () =>
			{
				ApplyUndoForAddControl(fieldId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForRemoveControl(field, parentId);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		/// <summary>
		/// The inverse of CreateUndoForAddControl: undo rebuilds or reshows the control, and redo
		/// deletes it again.
		/// </summary>
		void CreateUndoForRemoveControl(IField field)
		{
			int fieldId = field.ID;
			int parentId = field.ParentID;
			Func<bool> undoAction = () =>
			{
				ApplyUndoForRemoveControl(field, parentId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForAddControl(fieldId);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		void CreateUndoForAddSelection(IField field)
		{
			// A null field produces no entry.
			if (field == null)		// need to handle the creation of the form
				return;

			int fieldId = field.ID;

			Func<bool> undoAction = () =>
			{
				ApplyUndoForAddSelection(fieldId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForRemoveSelection(fieldId);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", true);
			UndoManager.Add(undoable);
		}

		void CreateUndoForRemoveSelection(IField field)
		{
			if (field == null)		// need to handle the creation of the form
				return;

			int fieldId = field.ID;

			Func<bool> undoAction = () =>
			{
				ApplyUndoForRemoveSelection(fieldId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForAddSelection(fieldId);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", true);
			UndoManager.Add(undoable);
		}

		public void CreateUndoForPropertyChange(IScreen screen, string property, object oldValue, object newValue)
		{
			UndoManagerExtensions.CreateUndoForPropertyChange(UndoManager, screen, property, oldValue, newValue);
		}

		public void CreateUndoForPropertyChange(IField field, string property, object oldValue, object newValue)
		{
			UndoManagerExtensions.CreateUndoForPropertyChange(UndoManager, field, property, oldValue, newValue);
		}
		/// <summary>
		/// A null new parent is stored as ID 0, which ApplyUndoForParentChange resolves to Form.
		/// </summary>
		void CreateUndoForParentChange(IField field, IField newParent)
		{
			int fieldId = field.ID;

			int oldParentId = field.ParentID;
			int newParentId = newParent != null ? newParent.ID : 0;

			Func<bool> undoAction = () =>
			{
				ApplyUndoForParentChange(fieldId, oldParentId);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForParentChange(fieldId, newParentId);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		/// <summary>
		/// Adds one property entry for each edge or size value that actually changed, so a pure
		/// move records only Left and Top.
		/// </summary>
		internal void CreateUndoForPositionChange(IField field, Rect oldRect, Rect newRect)
		{
			if (oldRect.Left != newRect.Left)
				CreateUndoForPropertyChange(field, "Left", oldRect.Left, newRect.Left);
			if (oldRect.Top != newRect.Top)
				CreateUndoForPropertyChange(field, "Top", oldRect.Top, newRect.Top);
			if (oldRect.Width != newRect.Width)
				CreateUndoForPropertyChange(field, "Width", oldRect.Width, newRect.Width);
			if (oldRect.Height != newRect.Height)
				CreateUndoForPropertyChange(field, "Height", oldRect.Height, newRect.Height);
		}

		internal void CreateUndoForFormSizeChange(IScreen screen, bool oldResizable, bool newResizable)
		{
			// Undo and redo both set Screen.Resizable and then call EnableDeviceMenu.
			Func<bool> undoAction = () =>
			{
				Screen.Resizable = oldResizable;
				EnableDeviceMenu();
				return true;
			};
			Func<bool> redoAction = () =>
			{
				Screen.Resizable = newResizable;
				EnableDeviceMenu();
				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		internal void CreateUndoForScreenSizeChange(IScreen screen, Rect oldRect, Rect newRect)
		{
			if (oldRect.Width != newRect.Width)
				CreateUndoForPropertyChange(screen, "Width", oldRect.Width, newRect.Width);
			if (oldRect.Height != newRect.Height)
				CreateUndoForPropertyChange(screen, "Height", oldRect.Height, newRect.Height);
		}

		void CreateUndoForZOrderChange(IField field, int newZOrder)
		{
			int fieldId = field.ID;
			// The old value is captured now, while the field still holds it.
			int oldZOrder = field.ZOrder;
			Func<bool> undoAction = () =>
			{
				ApplyUndoForZOrderChange(fieldId, oldZOrder);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForZOrderChange(fieldId, newZOrder);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		public void CreateUndoForTabOrderChange(IField parent, int oldChildIndex, int newChildIndex)
		{
			int parentId = parent != null ? parent.ID : 0;

			Func<bool> undoAction = () =>
			{
				// Undo passes the indices in reverse, moving the child from its new index back to
				// its old one.
				ApplyUndoForTabOrderChange(parentId, newChildIndex, oldChildIndex);

				return true;
			};
			Func<bool> redoAction = () =>
			{
				ApplyUndoForTabOrderChange(parentId, oldChildIndex, newChildIndex);

				return true;
			};
			Undoable undoable = new Undoable(undoAction, redoAction, "", false);
			UndoManager.Add(undoable);
		}

		/// <summary>
		/// Deletes the control behind the field ID, looking in Form and then FunctionKeyBar. An ID
		/// no longer on the screen is ignored.
		/// </summary>
		public void ApplyUndoForAddControl(int fieldID)
		{
			IField field = Screen.FindFieldById((uint)fieldID);
			if (field != null)
			{
				ControlViewModel controlViewModel = Form.FindControl(field);
				if (controlViewModel == null)
					controlViewModel = FunctionKeyBar.FindControl(field);
				if (controlViewModel != null)
					DeleteControl(controlViewModel);
			}
		}

		/// <summary>
		/// A parent ID of 0, or one that cannot be found, leaves parent null, which places the
		/// control on Form. A captured field marked IsAdded is rebuilt as a new control copied from
		/// it. Otherwise the field is still on the screen and is made visible again.
		/// </summary>
		public void ApplyUndoForRemoveControl(IField undoField, int parentID)
		{
			ControlViewModel parent = null;
			if (parentID > 0)
			{
				IField parentField = Screen.FindFieldById((uint)parentID);
				if (parentField != null)
					parent = Form.FindControl(parentField);
			}
			if (undoField.IsAdded)
			{
				ControlViewModel pastedControl = null;
				if (undoField is IFunctionKeyField)
					pastedControl = AddFunctionKey();
				else
				{
					pastedControl = AddControl(parent ?? (ControlViewModelBase)Form, undoField.Type);
				}
				// The captured field is attached to the current Screen and the resolved parent
				// before its values are copied into the new control.
				undoField.Screen = Screen;
				undoField.Parent = parent?.Field;
				pastedControl.Field.Copy(undoField);
			}
			else
			{
				IField existingField = Screen.FindFieldById((uint)undoField.ID);
				existingField.Visible = true;
			}
		}

		private void ApplyUndoForAddSelection(int fieldID)
		{
			IField field = Screen.FindFieldById((uint)fieldID);
			if (field != null)
			{
				ControlViewModel controlViewModel = Form.FindControl(field);
				if (controlViewModel == null)
					controlViewModel = FunctionKeyBar.FindControl(field);
				if (controlViewModel != null)
				{
					ControlSelectionViewModel selectionViewModel = FindSelection(controlViewModel);
					if (selectionViewModel != null)
						RemoveSelection(selectionViewModel);
				}
			}
		}

		private void ApplyUndoForRemoveSelection(int fieldID)
		{
			IField field = Screen.FindFieldById((uint)fieldID);
			if (field != null)
			{
				ControlViewModel controlViewModel = Form.FindControl(field);
				if (controlViewModel == null)
					controlViewModel = FunctionKeyBar.FindControl(field);
				if (controlViewModel != null)
					AddSelection(controlViewModel, true);
			}
		}

		/// <summary>
		/// Parent ID 0, or an ID not found on the screen, falls back to Form. A field that is found
		/// but has no control in Form leaves parent null, and nothing changes. Only Form is
		/// searched, not FunctionKeyBar.
		/// </summary>
		private void ApplyUndoForParentChange(int fieldID, int parentID)
		{
			ControlViewModel controlViewModel = null;
			if (fieldID > 0)
			{
				IField field = Screen.FindFieldById((uint)fieldID);
				if (field != null)
					controlViewModel = Form.FindControl(field);
			}
			ControlViewModelBase parent = Form;
			if (parentID > 0)
			{
				IField parentField = Screen.FindFieldById((uint)parentID);
				if (parentField != null)
					parent = Form.FindControl(parentField);
			}
			if (controlViewModel != null && parent != null)
				ChangeParent(controlViewModel, parent);
		}

		/// <summary>
		/// Sets the view model's ZOrder directly. Only Form is searched, so controls outside it are
		/// left unchanged.
		/// </summary>
		private void ApplyUndoForZOrderChange(int fieldID, int zOrder)
		{
			IField field = Screen.FindFieldById((uint)fieldID);
			if (field != null)
			{
				ControlViewModel controlViewModel = Form.FindControl(field);
				if (controlViewModel != null)
					controlViewModel.ZOrder = zOrder;
			}
		}

		/// <summary>
		/// Parent ID 0 means Form. An unknown or unfound parent skips the change.
		/// </summary>
		private void ApplyUndoForTabOrderChange(int parentID, int oldChildIndex, int newChildIndex)
		{
			ControlViewModelBase parent = null;
			if (parentID == 0)
				parent = Form;
			else
			{
				IField parentField = Screen.FindFieldById((uint)parentID);
				if (parentField != null)
					parent = Form.FindControl(parentField);
			}
			if (parent != null)
				ChangeTabOrder(parent, oldChildIndex, newChildIndex);
		}
		#endregion
	}


}
