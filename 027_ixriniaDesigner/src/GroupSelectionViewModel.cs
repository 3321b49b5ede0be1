/*
 * A selection spanning several controls, positioned at the bounding rectangle of all selected
 * controls. The constructor reads the first entry of Designer.Selections, so at least one
 * selection must exist when this is created.
 */
using System;
using ixrinia.WpfControls;
using System.Windows;

namespace ixrinia.Designer
{
	/// <summary>
	/// Encapsulates the group selection
	/// </summary>
	public class GroupSelectionViewModel : SelectionViewModel
	{
		public GroupSelectionViewModel(DesignerViewModel designer)
			: base(designer)
		{
			ParentTargetViewModel = designer.Selections[0].TargetViewModel;
		}

		public ControlViewModelBase ParentTargetViewModel { get; }

		#region Public Methods

		/// <summary>
		/// Gets the unioned extent bounds of the selected controls
		/// </summary>
		public override Rect GetPosition()
		{
			if (Designer.Selections.Count == 0)
			{
				return new Rect();
			}

			double left = double.MaxValue, right = double.MinValue, top = double.MaxValue, bottom = double.MinValue;
			foreach (ControlSelectionViewModel selection in Designer.Selections)
			{
				var rect = selection.GetPosition();
				left = Math.Min(left, rect.Left);
				top = Math.Min(top, rect.Top);
				right = Math.Max(right, rect.Right);
				bottom = Math.Max(bottom, rect.Bottom);
			}

			// Width and height are rounded from the unrounded edges. For example, edges at 10.4
			// and 50.6, with top 5 and bottom 40, give Rect(10, 5, 40, 35).
			return new Rect(Math.Round(left), Math.Round(top), Math.Round(right - left), Math.Round(bottom - top));
		}

		#endregion
	}
}
