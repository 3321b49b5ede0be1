/*
 * Wraps a templated ProgressBar and turns its events into calls of bindable ICommand properties
 * through EventHelper. The focus handler is attached in the constructor, so GotFocusCommand and
 * LostFocusCommand work whether or not the template supplies a bar. The value-change, click and
 * double-click handlers are attached only in OnApplyTemplate, and only when the template part
 * named "RootElement" is found. Focus commands are skipped while EventHelper.IgnoreFocusEvents is
 * set. Bar events raise their commands only when EventHelper.IsEventFrom accepts them for this
 * control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "RootElement", Type = typeof(ProgressBar))]
	public class LookProgressBar : Control
	{
		#region Dependency Properties

		/// <summary>
		/// Each command defaults to null and is handed to EventHelper.TriggerEventCommand with this
		/// control as the first argument.
		/// </summary>
		public static readonly DependencyProperty ChangeCommandProperty =
			DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookProgressBar),
				new UIPropertyMetadata(null)
			);

		public static readonly DependencyProperty ClickCommandProperty =
			DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookProgressBar),
				new UIPropertyMetadata(null)
			);

		public static readonly DependencyProperty DblClickCommandProperty =
			DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookProgressBar),
				new UIPropertyMetadata(null)
			);

		public static readonly DependencyProperty GotFocusCommandProperty =
			DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookProgressBar),
				new UIPropertyMetadata(null)
			);

		public static readonly DependencyProperty LostFocusCommandProperty =
			DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookProgressBar),
				new UIPropertyMetadata(null)
			);

		public ICommand ChangeCommand
		{
			get => (ICommand)GetValue(ChangeCommandProperty);
			set => SetValue(ChangeCommandProperty, value);
		}

		public ICommand ClickCommand
		{
			get => (ICommand)GetValue(ClickCommandProperty);
			set => SetValue(ClickCommandProperty, value);
		}

		public ICommand DblClickCommand
		{
			get => (ICommand)GetValue(DblClickCommandProperty);
			set => SetValue(DblClickCommandProperty, value);
		}

		public ICommand GotFocusCommand
		{
			get => (ICommand)GetValue(GotFocusCommandProperty);
			set => SetValue(GotFocusCommandProperty, value);
		}

		public ICommand LostFocusCommand
		{
			get => (ICommand)GetValue(LostFocusCommandProperty);
			set => SetValue(LostFocusCommandProperty, value);
		}

		#endregion

		#region Members

		/// <summary>
		/// Template bar whose events feed the commands; it stays null until OnApplyTemplate finds
		/// the part.
		/// </summary>
		ProgressBar m_ProgressBar;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="LookProgressBar"/> class.
		/// </summary>
		public LookProgressBar()
		{
			// WPF looks up the theme style keyed on this type, and that style's template supplies
			// the RootElement part.
			DefaultStyleKey = typeof(LookProgressBar);
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A missing part gives null and no bar handlers are attached, so only the focus
			// commands can fire; a part of another type makes the cast throw.
			m_ProgressBar = (ProgressBar)GetTemplateChild("RootElement");
			if (m_ProgressBar != null)
			{
				m_ProgressBar.ValueChanged += OnValueChanged;
				m_ProgressBar.MouseLeftButtonDown += OnMouseLeftButtonDown;
				m_ProgressBar.MouseDoubleClick += OnMouseDoubleClick;
			}
		}
		#endregion

		#region Private Methods

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The flag is checked first, so while it is set neither the got-focus nor the
			// lost-focus command runs.
			if (EventHelper.IgnoreFocusEvents)
				return;

			// True means keyboard focus is now on this control or one of its descendants; false
			// means it has left them all.
			if ((bool)e.NewValue)
			{
				// has focus
				EventHelper.TriggerEventCommand(this, GotFocusCommand);
			}
			else
			{
				// lost focus
				EventHelper.TriggerEventCommand(this, LostFocusCommand);
			}
		}

		private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, ChangeCommand);
			}
		}

		/// <summary>
		/// A double click raises two button-down events with ClickCount 1 and then 2, so
		/// ClickCommand runs once for the first press and MouseDoubleClick raises DblClickCommand
		/// for the second.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// We need to let the mouse double click (which is a bonafide click)
			//  thru to the double click command
			if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
			{
				EventHelper.TriggerEventCommand(this, ClickCommand);
			}
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, DblClickCommand);
			}
		}
		#endregion
	}
}
