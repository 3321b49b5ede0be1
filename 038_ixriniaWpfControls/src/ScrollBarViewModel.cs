/*
 * Exposes a scroll-bar field to WPF bindings. Range, step sizes, orientation, tab stop and tooltip
 * read through from the field, and change, click, double-click and focus actions become commands.
 * Value is the only writable property, and it pushes the view's position back into the field.
 */
using System.Windows;
using System.Windows.Controls;

using ixrinia.Utilities.UI;
using ixrinia.Fields;
using ixrinia.Utilities;

using Orientation = System.Windows.Controls.Orientation;

namespace ixrinia.WpfControls
{
	public class ScrollBarViewModel : ControlViewModel<IScrollBarField>
	{
		#region constructor(s)

		public ScrollBarViewModel(FormViewModel form, IScrollBarField field) : base(form, field)
		{
			OnChange = new DelegateCommand(p => TriggerEvent("OnChange", Field.OnChange));
			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnGotFocus = new DelegateCommand(p => TriggerEvent("OnGotFocus", Field.OnGotFocus));
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));
		}

		public bool Enabled => Field.Enabled;

		public double LargeChange => Field.LargeChange;
		
		public double Max => Field.Max;
		public double Min => Field.Min;

		public DelegateCommand OnChange { get; }

		public DelegateCommand OnClick { get; }
		public DelegateCommand OnDblClick { get; }

		public DelegateCommand OnGotFocus { get; }
		public DelegateCommand OnLostFocus { get; private set; }

		/// <summary>
		/// Any field orientation other than Horizontal maps to vertical.
		/// </summary>
		public Orientation Orientation => Field.Orientation != Fields.Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;

		public double SmallChange => Field.SmallChange;

		public bool TabStop => Field.TabStop;

		/// <summary>
		/// Empty tooltip text becomes null, so the binding receives null instead of an empty
		/// string.
		/// </summary>
		public string ToolTipText => string.IsNullOrEmpty(Field.ToolTipText) ? null : Field.ToolTipText;

		public double Value
		{
			get { return Field.Value; }
			set
			{
				// Only a differing value is written. The field stores an integer, so 12.9 becomes
				// 12 before Value is raised again for the view.
				if(value != Value)
				{
					Field.Value = (int)value;
					OnPropertyChanged(nameof(Value));
				}
			}
		}

		#endregion
	}
}
