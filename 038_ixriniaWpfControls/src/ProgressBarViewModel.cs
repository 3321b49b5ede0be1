/*
 * Exposes a progress-bar field to WPF bindings. Range, orientation, tab stop and tooltip read
 * through from the field, and change, click, double-click and focus actions become commands. Value
 * is the only writable property, and it writes back to the field.
 */
using System.Windows;
using System.Windows.Controls;

using ixrinia.Utilities.UI;
using ixrinia.Fields;
using ixrinia.Utilities;

using Orientation = System.Windows.Controls.Orientation;

namespace ixrinia.WpfControls
{
	public class ProgressBarViewModel : ControlViewModel<IProgressBarField>
	{
		#region constructor(s)

		public ProgressBarViewModel(FormViewModel form, IProgressBarField field) : base(form, field)
		{
			OnChange = new DelegateCommand(p => TriggerEvent("OnChange", Field.OnChange));
			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnGotFocus = new DelegateCommand(p => TriggerEvent("OnGotFocus", Field.OnGotFocus));
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));
		}

		public bool Enabled => Field.Enabled;

		public double Max => Field.Max;
		public double Min => Field.Min;

		public DelegateCommand OnChange { get; }

		public DelegateCommand OnClick { get; }
		public DelegateCommand OnDblClick { get; }

		public DelegateCommand OnGotFocus { get; }
		public DelegateCommand OnLostFocus { get; }

		/// <summary>
		/// Any field orientation other than Horizontal maps to vertical.
		/// </summary>
		public Orientation Orientation => Field.Orientation != Fields.Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;

		/// <summary>
		/// True only for the Percent scrolling mode.
		/// </summary>
		public bool Scrolling => Field.Scrolling == Fields.Scrolling.Percent;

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
				// Writes only when the value differs, and truncates it to an integer: 42.7 is
				// stored as 42. Value is then raised again so the view reads the stored number.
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
