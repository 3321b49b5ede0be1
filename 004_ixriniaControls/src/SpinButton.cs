/*
 * A RangeBase that steps Value by SmallChange, driven by two template RepeatButtons or by the Up
 * and Down keys. OnApplyTemplate attaches the click handlers, and the key handler reuses them so
 * both inputs behave the same. RangeBase keeps Value within Minimum and Maximum.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Controls;

namespace ixrinia.Controls
{
	public class SpinButton : RangeBase
    {
		private RepeatButton m_UpButton;
		private RepeatButton m_DownButton;

		internal RepeatButton UpButton
        {
			get { return m_UpButton; }
        }

		internal RepeatButton DownButton
        {
			get { return m_DownButton; }
        }

		static SpinButton()
		{
			// The template in Themes/Generic.xaml holds PART_UpButton and PART_DownButton.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinButton), new FrameworkPropertyMetadata(typeof(SpinButton)));
		}

		public void IncrementValue()
        {
			this.Value += this.SmallChange;
        }

		public void DecrementValue()
		{
			this.Value -= this.SmallChange;
		}

		public override void OnApplyTemplate()
        {
			base.OnApplyTemplate();

			// A template without these parts leaves the fields null, and the control then responds
			// only to the keys.
			m_UpButton = Template.FindName("PART_UpButton", this) as RepeatButton;
			m_DownButton = Template.FindName("PART_DownButton", this) as RepeatButton;
			if (m_UpButton != null)
				m_UpButton.Click += new RoutedEventHandler(OnUpClicked);
			if (m_DownButton != null)
				m_DownButton.Click += new RoutedEventHandler(OnDownClicked);
        }

		private void OnUpClicked(object sender, RoutedEventArgs e)
        {
			IncrementValue();
			// Marking the click handled stops it from bubbling to parent controls.
			e.Handled = true;
        }

		private void OnDownClicked(object sender, RoutedEventArgs e)
		{
			DecrementValue();
			e.Handled = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
				case Key.Up:
					// The KeyEventArgs is passed as the routed args, so the handler marks the key
					// itself handled and it doesn't move focus.
					OnUpClicked(this, e);
					e.Handled = true;
					break;

				case Key.Down:
					OnDownClicked(this, e);
					e.Handled = true;
					break;

				default:
					// Every other key keeps the RangeBase behavior.
					base.OnKeyDown(e);
					break;
			}
        }
	}
}
