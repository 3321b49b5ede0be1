/*
 * Adapts an ITrackBarField to WPF slider bindings. Most reads pass straight through, and the tick
 * style and orientation are mapped to WPF enums. The Value, SelStart and SelEnd setters truncate
 * doubles to int before writing to the field. The selection is kept as start and length in the
 * field but shown as start and end in WPF.
 */
using ixrinia.Fields;
using ixrinia.Utilities.UI;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.WpfControls
{
	public class TrackBarViewModel : ControlViewModel<ITrackBarField>
	{
		public TrackBarViewModel(FormViewModel form, ITrackBarField field)
			: base(form, field)
		{
			// OnClick calls the field directly, while the other commands go through TriggerEvent
			// with the command name and the field's handler.
			OnChange = new DelegateCommand((p) => TriggerEvent(nameof(OnChange), Field.OnChange));
			OnClick = new DelegateCommand((p) => Field.Click());
			OnDblClick = new DelegateCommand((p) => TriggerEvent(nameof(OnDblClick), Field.OnDblClick));
			OnGotFocus = new DelegateCommand((p) => TriggerEvent(nameof(OnGotFocus), Field.OnGotFocus));
			OnLostFocus = new DelegateCommand((p) => TriggerEvent(nameof(OnLostFocus), Field.OnLostFocus));
		}

		public bool Enabled => Field.Enabled;
		public double LargeChange => Field.LargeChange;
		public double Max => Field.Max;
		public double Min => Field.Min;
		public DelegateCommand OnChange { get; }

		public DelegateCommand OnClick { get; }

		public DelegateCommand OnDblClick { get; }

		public DelegateCommand OnGotFocus { get; }

		public DelegateCommand OnLostFocus { get; }

		public System.Windows.Controls.Orientation Orientation
		{
			get
			{
				// Any orientation other than Horizontal maps to Vertical.
				if (Field.Orientation != ixrinia.Fields.Orientation.Horizontal)
					return System.Windows.Controls.Orientation.Vertical;
				return System.Windows.Controls.Orientation.Horizontal;
			}
		}
		public bool SelectRange => Field.SelectRange;

		public double SelStart
		{
			get
			{
				return Field.SelStart;
			}
			set
			{
				if (value != SelStart)
				{
					// The cast truncates toward zero, so 3.7 is stored as 3. Changing the start
					// moves SelEnd, but only SelStart is announced.
					Field.SelStart = (int)value;
					OnPropertyChanged(nameof(SelStart));
				}
			}
		}

		public double SelEnd
		{
			get
			{
				// Example: SelStart 10 and SelLength 5 give SelEnd 15.
				return Field.SelStart + Field.SelLength;
			}
			set
			{
				if (value != SelEnd)
				{
					// Setting SelEnd to 20 with start 10 stores a length of 10. An end below the
					// start stores a negative length.
					Field.SelLength = (int)value - Field.SelStart;
					OnPropertyChanged(nameof(SelEnd));
				}
			}
		}
		public double SmallChange => Field.SmallChange;
		/// <summary>
		/// Snapping is off only when there are no ticks.
		/// </summary>
		public bool SnapToTick => TickStyle == System.Windows.Controls.Primitives.TickPlacement.None ? false : true;
		public bool TabStop => Field.TabStop;
		public double TickFrequency => Field.TickFrequency;
		public System.Windows.Controls.Primitives.TickPlacement TickStyle
		{
			get
			{
				switch (Field.TickStyle)
				{
					case ixrinia.Fields.TickStyle.TopLeft:
						return TickPlacement.TopLeft;
					case ixrinia.Fields.TickStyle.Both:
						return TickPlacement.Both;
					case ixrinia.Fields.TickStyle.None:
						return TickPlacement.None;
					default:
						// Any other field value, including one outside the listed cases, becomes
						// BottomRight.
						return TickPlacement.BottomRight;
				}
			}
		}

		public string ToolTipText
		{
			get
			{
				if (string.IsNullOrEmpty(Field.ToolTipText) == false)
					return Field.ToolTipText;
				return null;
			}
		}

		public double Value
		{
			get
			{
				return Field.Value;
			}
			set
			{
				if (value != Value)
				{
					// A value of 4.6 is stored as 4. The change notification lets the binding
					// reread the truncated value.
					Field.Value = (int)value;
					OnPropertyChanged(nameof(Value));
				}
			}
		}
	}
}
