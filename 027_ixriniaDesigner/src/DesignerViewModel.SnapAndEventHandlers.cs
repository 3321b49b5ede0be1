/*
 * Snaps a control's rectangle to smart guides, finds and caches a control designer for each type,
 * picks a parent for pasted controls, and handles property grid, control, collection and screen
 * reload events for the designer. Snapping returns an adjusted, rounded rectangle and records on
 * the guide how far the edge moved. OnScreenPreviewReloaded stores the selected control's ID and
 * clears selections, and OnScreenReloaded reselects the control with that ID through the shared
 * m_FieldID. m_SelectableItems is rebuilt or patched to follow the controls collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
	{
		#region Methods

		/// <summary>
		/// Only edges that the current mode lets move are snapped, and only when they lie within
		/// SnapSensitivity of guide.SnapTo. Example: moving a rect with Left 98 and Width 50 to a
		/// Left guide at 100 gives Left 100, Right 150 and SnapChange 2.
		/// </summary>
		private Rect SnapToSmartGuide(ControlViewModelBase control, SmartGuide guide, SelectionMode mode, Rect rect)
		{
			var left = rect.Left;
			var right = rect.Right;
			var top = rect.Top;
			var bottom = rect.Bottom;

			// NaN means "no snap", which callers can tell apart from 0, meaning "already aligned".
			guide.SnapChange = double.NaN;

			if (guide.Edge == SmartGuideEdge.Left)
			{
				// An exact match records 0 even when the mode doesn't allow this edge to move.
				if (guide.SnapTo == rect.Left)
				{
					guide.SnapChange = 0;
				}
				if (mode.IsMoving || mode.IsSizingLeft)
				{
					if (Math.Abs(left - guide.SnapTo) < DesignerSettings.SnapSensitivity)
					{
						left = guide.SnapTo;
						if (mode.IsMoving)
						{
							right = left + rect.Width;
						}
						// When sizing, the snapped left edge is clamped so it can't pass the right
						// edge; width then becomes zero rather than negative.
						left = Math.Min(left, right);
						guide.SnapChange = Math.Abs(left - rect.Left);
					}
				}
			}

			if (guide.Edge == SmartGuideEdge.Right)
			{
				if (guide.SnapTo == rect.Right)
				{
					guide.SnapChange = 0;
				}
				if (mode.IsMoving || mode.IsSizingRight)
				{
					if (Math.Abs(right - guide.SnapTo) < DesignerSettings.SnapSensitivity)
					{
						right = guide.SnapTo;
						if (mode.IsMoving)
						{
							left = right - rect.Width;
						}
						right = Math.Max(left, right);
						guide.SnapChange = Math.Abs(right - rect.Right);
					}
				}
			}

			if (guide.Edge == SmartGuideEdge.Center)
			{
				var center = rect.Left + rect.Width / 2;
				if (guide.SnapTo == center)
				{
					guide.SnapChange = 0;
				}
				if (mode.IsMoving || mode.IsSizingLeft || mode.IsSizingRight)
				{
					if (Math.Abs(center - guide.SnapTo) < DesignerSettings.SnapSensitivity)
					{
						// Centering keeps the width and shifts both edges. Example: Left 10, Width
						// 40 (center 30) and a guide at 33 give Left 13, Right 53.
						left = Math.Round(guide.SnapTo - rect.Width / 2);
						right = left + rect.Width;
						// While sizing, one edge must stay fixed. If centering would shift that
						// edge, the snap is dropped and the original edges are restored.
						if (mode.IsSizingLeft && right != rect.Right || mode.IsSizingRight && left != rect.Left)
						{
							left = rect.Left;
							right = rect.Right;
						}
						else
						{
							if (mode.IsSizingLeft || mode.IsMoving)
							{
								guide.SnapChange = Math.Abs(left - rect.Left);
							}
							else
							{
								guide.SnapChange = Math.Abs(right - rect.Right);
							}
						}
					}
				}
			}

			if (guide.Edge == SmartGuideEdge.Top)
			{
				if (guide.SnapTo == rect.Top)
				{
					guide.SnapChange = 0;
				}
				if (mode.IsMoving || mode.IsSizingTop)
				{
					if (Math.Abs(top - guide.SnapTo) < DesignerSettings.SnapSensitivity)
					{
						top = guide.SnapTo;
						if (mode.IsMoving)
						{
							bottom = top + rect.Height;
						}
						top = Math.Min(top, bottom);
						guide.SnapChange = Math.Abs(top - rect.Top);
					}
				}
			}

			if (guide.Edge == SmartGuideEdge.Bottom)
			{
				if (guide.SnapTo == rect.Bottom)
				{
					guide.SnapChange = 0;
				}
				if (mode.IsMoving || mode.IsSizingBottom)
				{
					if (Math.Abs(bottom - guide.SnapTo) < DesignerSettings.SnapSensitivity)
					{
						bottom = guide.SnapTo;
						if (mode.IsMoving)
						{
							top = bottom - rect.Height;
						}
						bottom = Math.Max(top, bottom);
						guide.SnapChange = Math.Abs(bottom - rect.Bottom);
					}
				}
			}

			if (guide.Edge == SmartGuideEdge.Baseline)
			{
				// The control's own designer supplies its baseline positions for this rect.
				// `change` is the baseline's offset from the top, so the control is snapped where
				// its baseline meets the guide.
				var designer = GetControlDesigner(control);
				if (designer != null)
				{
					foreach (var baseline in designer.GetSmartGuides(control, rect))
					{
						if (baseline.Edge == SmartGuideEdge.Baseline)
						{
							var change = baseline.SnapTo - top;
							if (guide.SnapTo == top + change)
							{
								guide.SnapChange = 0;
							}
							if (mode.IsMoving || mode.IsSizingTop || mode.IsSizingBottom)
							{
								if (Math.Abs(top + change - guide.SnapTo) < DesignerSettings.SnapSensitivity)
								{
									top = guide.SnapTo - change;
									bottom = top + rect.Height;
									// Same rule as for the center: if snapping would move the edge
									// that isn't being dragged, the rect is restored.
									if (mode.IsSizingTop && bottom != rect.Bottom || mode.IsSizingBottom && top != rect.Top)
									{
										top = rect.Top;
										bottom = rect.Bottom;
									}
									else
									{
										if (mode.IsMoving || mode.IsSizingTop)
										{
											guide.SnapChange = Math.Abs(top - rect.Top);
										}
										else
										{
											guide.SnapChange = Math.Abs(bottom - rect.Bottom);
										}
										// Stops at the first baseline that snaps; rejected
										// baselines let the loop try the next one.
										break;
									}
								}
							}
						}
					}
				}
			}

			// Edges are rounded before width and height are derived from them, so the size follows
			// from the rounded edges.
			left = Math.Round(left);
			right = Math.Round(right);
			top = Math.Round(top);
			bottom = Math.Round(bottom);
			return new Rect(left, top, right - left, bottom - top);
		}

		public ControlDesigner GetControlDesigner(ControlViewModelBase controlViewModelBase)
		{
			// Any view model that isn't a ControlViewModel is resolved by the Screen object's
			// type; a ControlViewModel is resolved by its Field's type.
			var type = Screen.GetType();
			if (controlViewModelBase is ControlViewModel controlViewModel)
			{
				type = controlViewModel.Field.GetType();
			}
			return GetControlDesigner(type);
		}

		/// <summary>
		/// A cache miss builds a designer by reflection from the registry's designer name. The
		/// result is cached, the base ControlDesigner included, so each type is resolved only once.
		/// </summary>
		public ControlDesigner GetControlDesigner(Type type)
		{
			if (ControlDesigners.TryGetValue(type, out var designer))
			{
				return designer;
			}

			var controlTypeInfo = ObjectMetaInfoRegistry.Get(type);
			if (!string.IsNullOrEmpty(controlTypeInfo?.ControlDesignerTypeName))
			{
				var controlDesignerType = $"ixrinia.Designer.{controlTypeInfo.ControlDesignerTypeName}";
				// If no such type exists in this assembly, designerType is null and the base
				// designer is used.
				var designerType = System.Reflection.Assembly.GetExecutingAssembly().GetType(controlDesignerType);
				if (designerType != null)
				{
					designer = (ControlDesigner)Activator.CreateInstance(designerType, this);
				}
			}

			if (designer == null)
			{
				designer = new ControlDesigner(this);
			}
			ControlDesigners.Add(type, designer);
			return designer;
		}

		/// <summary>
		/// Starts from the single selected field; with zero or several selections the search starts
		/// from null. Returns false only when the pasted type needs a specific parent type and no
		/// ancestor has it. Otherwise it returns true, and parent may be null.
		/// </summary>
		public bool GetPasteParent(ControlType pasteType, out IField parent)
		{
			parent = null;
			if (Selections.Count == 1)
			{
				parent = Selections[0].Field;
			}

			var controlTypeInfo = ObjectMetaInfoRegistry.Get(pasteType);
			if (controlTypeInfo != null && controlTypeInfo.ControlParentType != ControlType.None)
			{
				while (parent != null && parent.Type != controlTypeInfo.ControlParentType)
				{
					parent = parent.Parent;
				}
				if (parent == null)
				{
					return false;
				}
				return true;
			}
			// Walks up to the nearest container, which may be the starting field itself.
			while (parent != null && !ObjectMetaInfoRegistry.Get(parent.Type).IsControlContainer)
			{
				parent = parent.Parent;
			}
			return true;
		}

		private void OnPropertyGridCategoryExpanded(object sender, EventArgs e)
		{
			// Expansion states are saved and written out on every category expansion.
			DesignerSettings.PropertyGridSettings.SaveExpansionStates(PropertyGrid.PropertyCollection);
			DesignerSettings.Save();
		}

		private void OnPropertyGridPropertiesRefreshed(object sender, EventArgs e)
		{
			// The flag is set only while the stored states are applied, so the grid can tell these
			// expansions apart from the user's.
			PropertyGrid.IgnoreCategoryExpansions = true;
			DesignerSettings.PropertyGridSettings.ApplyExpansionStates(PropertyGrid.PropertyCollection);
			PropertyGrid.IgnoreCategoryExpansions = false;
		}

		private void OnPropertyItemValueChanged(object sender, ValueChangedEventArgs args)
		{
			// A reset is recorded through a separate undo/redo call that takes only the old value.
			if (args.Reset)
			{
				UndoManager.CreateUndoRedoForPropertyReset(args.Instance, args.PropertyName, args.OldValue);
			}
			else
			{
				UndoManager.CreateUndoForPropertyChange(args.Instance, args.PropertyName, args.OldValue, args.NewValue);
			}
		}

		private void OnControlPropertyChanged(ControlViewModelBase controlViewModel, System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			// Lock changes and visibility-related changes (tab page, active group index) start
			// designer-wide updates for any control.
			switch (eventArgs.PropertyName)
			{
				case nameof(ControlViewModelBase.Locked):
					OnControlsLockStateChanged();
					break;

				case nameof(ControlViewModelBase.Visible):
				case nameof(TabControlViewModel.ActivePage):
				case nameof(SmartNavViewModel.ActiveGroupIndex):
					OnControlsVisibilityChanged();
					break;
			}

			// The status bar location follows only the geometry of the one selected control.
			if (Selections.Count == 1)
			{
				if (ReferenceEquals(Selections[0].TargetViewModel, controlViewModel))
				{
					switch (eventArgs.PropertyName)
					{
						case nameof(ControlViewModelBase.Left):
						case nameof(ControlViewModelBase.Top):
						case nameof(ControlViewModelBase.Width):
						case nameof(ControlViewModelBase.Height):
							UpdateStatusBarLocation();
							break;
					}
				}
			}
		}

		private void OnControlsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						// The new control is inserted before the first item whose Parent is that
						// control, so a container comes before its children. Example: for [Form,
						// A, B(parent X)], adding X gives [Form, A, X, B]. If no item has it as
						// Parent, it is appended. Only the first new item is read.
						var selectableIndex = m_SelectableItems.Count;
						var index = 0;
						foreach (var item in m_SelectableItems)
						{
							if (ReferenceEquals(item.Parent, e.NewItems[0]))
							{
								selectableIndex = Math.Min(selectableIndex, index);
							}
							index++;
						}
						var controlViewModel = (ControlViewModelBase)e.NewItems[0];
						m_SelectableItems.Insert(selectableIndex, controlViewModel);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					{
						var controlViewModel = (ControlViewModelBase)e.OldItems[0];
						// The removed control is deselected before it leaves the selectable list.
						var selection = FindSelection(controlViewModel);
						if (selection != null)
						{
							RemoveSelection(selection);
						}
						m_SelectableItems.Remove(controlViewModel);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					// A reset rebuilds the list from the Form and then checks the current
					// selections.
					PopulateSelectableItems();
					CheckSelections();
					break;

				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
					break;

				default:
					break;
			}
		}

		private void OnScreenPreviewReloaded(object sender, ReloadedEventArgs e)
		{
			// -1 marks that nothing was selected, so no reselection happens after the reload.
			m_FieldID = SelectedInstance?.ID ?? -1;
			RemoveAllSelections();
		}

		private void OnScreenReloaded(object sender, ReloadedEventArgs e)
		{
			OnControlsVisibilityChanged();

			if (m_FieldID >= 0)
			{
				if (Form != null)
				{
					SelectedInstance = Form.FindControl(m_FieldID);
				}
			}
		}

		private void PopulateSelectableItems()
		{
			// Order is the Form, then its controls, then the function key bar's children.
			// ResetSelectedInstance runs even when Form is null.
			m_SelectableItems.Clear();
			if (Form != null)
			{
				m_SelectableItems.Add(Form);
				foreach (var control in Form.ControlViewModels)
				{
					m_SelectableItems.Add(control);
				}
				foreach (var control in FunctionKeyBar.Children)
				{
					m_SelectableItems.Add(control);
				}
			}
			ResetSelectedInstance();
		}

		#endregion
	}
}
