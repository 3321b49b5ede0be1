/*
 * Shows a templated image that acts as a clickable picture, exposing the template's image part as
 * ImageElement. It maps mouse, focus and file-drop events to bindable ICommand properties. All
 * handlers are subscribed in the constructor, and each command goes through EventHelper only when
 * IsEventFrom accepts the event. IsPressed is set on a left press and cleared on the release.
 * TakeFocusOnClick lets a press take keyboard focus, and IsHyperlink switches the cursor to a hand
 * while the pointer is over the control. Drag-over refuses anything that is not a file drop, as in
 * LookPanel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "RootElement", Type = typeof(LookBorder))]
	[TemplatePart(Name = "PART_Image", Type = typeof(LookImage))]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	public class LookPictureBox : Control
	{
		/// <summary>
		/// Affects only the cursor: when true, entering the control shows a hand.
		/// </summary>
		public static readonly DependencyProperty IsHyperlinkProperty = DependencyProperty.Register("IsHyperlink", typeof(bool), typeof(LookPictureBox), new PropertyMetadata(false));
		/// <summary>
		/// Set true on a left-button press and false on the release, whether or not the release
		/// triggers ClickCommand.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(LookPictureBox), new PropertyMetadata(false));
		/// <summary>
		/// When true, a left press calls Keyboard.Focus on the control itself.
		/// </summary>
		public static readonly DependencyProperty TakeFocusOnClickProperty = DependencyProperty.Register("TakeFocusOnClick", typeof(bool), typeof(LookPictureBox), new PropertyMetadata(false));
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register("MouseEnterCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register("MouseExitCommand", typeof(ICommand), typeof(LookPictureBox), new UIPropertyMetadata(null));
		/// <summary>
		/// Null until OnApplyTemplate runs, and still null afterwards if PART_Image is missing or
		/// is not a LookImage, because it is read with an as cast.
		/// </summary>
		private LookImage m_Image;
		public LookImage ImageElement => m_Image;

		public bool IsHyperlink
		{
			get
			{
				return (bool)GetValue(IsHyperlinkProperty);
			}
			set
			{
				SetValue(IsHyperlinkProperty, value);
			}
		}

		public bool IsPressed
		{
			get
			{
				return (bool)GetValue(IsPressedProperty);
			}
			set
			{
				SetValue(IsPressedProperty, value);
			}
		}

		public bool TakeFocusOnClick
		{
			get
			{
				return (bool)GetValue(TakeFocusOnClickProperty);
			}
			set
			{
				SetValue(TakeFocusOnClickProperty, value);
			}
		}

		public ICommand ClickCommand
		{
			get
			{
				return (ICommand)GetValue(ClickCommandProperty);
			}
			set
			{
				SetValue(ClickCommandProperty, value);
			}
		}

		public ICommand DblClickCommand
		{
			get
			{
				return (ICommand)GetValue(DblClickCommandProperty);
			}
			set
			{
				SetValue(DblClickCommandProperty, value);
			}
		}

		public ICommand DropCommand
		{
			get
			{
				return (ICommand)GetValue(DropCommandProperty);
			}
			set
			{
				SetValue(DropCommandProperty, value);
			}
		}

		public ICommand GotFocusCommand
		{
			get
			{
				return (ICommand)GetValue(GotFocusCommandProperty);
			}
			set
			{
				SetValue(GotFocusCommandProperty, value);
			}
		}

		public ICommand LostFocusCommand
		{
			get
			{
				return (ICommand)GetValue(LostFocusCommandProperty);
			}
			set
			{
				SetValue(LostFocusCommandProperty, value);
			}
		}

		public ICommand MouseEnterCommand
		{
			get
			{
				return (ICommand)GetValue(MouseEnterCommandProperty);
			}
			set
			{
				SetValue(MouseEnterCommandProperty, value);
			}
		}

		public ICommand MouseExitCommand
		{
			get
			{
				return (ICommand)GetValue(MouseExitCommandProperty);
			}
			set
			{
				SetValue(MouseExitCommandProperty, value);
			}
		}

		public LookPictureBox()
		{
			DefaultStyleKey = typeof(LookPictureBox);
			// Focus and mouse handlers are wired here, so they work before and independent of any
			// template.
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
			MouseLeftButtonDown += OnMouseLeftButtonDown;
			MouseLeftButtonUp += OnMouseLeftButtonUp;
			MouseDoubleClick += OnMouseDoubleClick;
			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			m_Image = GetTemplateChild("PART_Image") as LookImage;
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			// Data without a file list gets the None effect and is marked handled, so only file
			// drops are offered.
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
			else
			{
				base.OnPreviewDragOver(e);
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			if (EventHelper.IsEventFrom(this, e))
			{
				// Stays null without FileDrop data; otherwise it holds one path per dropped file.
				string[] parameter = null;
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					parameter = (string[])e.Data.GetData(DataFormats.FileDrop);
				}
				EventHelper.TriggerEventCommand(this, DropCommand, parameter);
			}
		}

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unlike LookNumericCombo, focus changes here keep no bindable flag and select
			// nothing; they only switch the visual state and trigger the command, unless
			// EventHelper.IgnoreFocusEvents is set.
			if (!EventHelper.IgnoreFocusEvents)
			{
				if ((bool)e.NewValue)
				{
					VisualStateManager.GoToState(this, "Focused", useTransitions: true);
					EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
				}
				else
				{
					VisualStateManager.GoToState(this, "Unfocused", useTransitions: true);
					EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
				}
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// IsPressed is set before HandleMouseDown and without an IsEventFrom check, so a press
			// anywhere in the control counts.
			IsPressed = true;
			EventHelper.HandleMouseDown(e);
			if (TakeFocusOnClick)
			{
				// Keyboard.Focus takes effect only if the control is focusable.
				Keyboard.Focus(this);
			}
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Cleared before the click check, so the flag resets even when HandleMouseUp claims
			// the release or IsEventFrom rejects it.
			IsPressed = false;
			if (EventHelper.IsEventFrom(this, e) && !EventHelper.HandleMouseUp(e))
			{
				EventHelper.TriggerEventCommand(this, ClickCommand, null);
			}
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, DblClickCommand, null);
			}
		}

		private void OnMouseEnter(object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToState(this, "MouseOver", useTransitions: true);
			if (EventHelper.IsEventFrom(this, e))
			{
				// The hand cursor is set only for hyperlinks, but leaving always restores Arrow,
				// whatever IsHyperlink is.
				if (IsHyperlink)
				{
					Cursor = Cursors.Hand;
				}
				EventHelper.TriggerEventCommand(this, MouseEnterCommand, null);
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToState(this, "Normal", useTransitions: true);
			if (EventHelper.IsEventFrom(this, e))
			{
				Cursor = Cursors.Arrow;
				EventHelper.TriggerEventCommand(this, MouseExitCommand, null);
			}
		}
	}
}
