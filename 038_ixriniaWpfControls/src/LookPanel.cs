/*
 * Turns mouse and file-drop input on a templated panel into bindable ICommand calls. The
 * constructor subscribes the mouse handlers. Each handler checks EventHelper.IsEventFrom before
 * triggering its command, while the MouseOver and Normal visual states are set on every enter and
 * leave. Drag-over refuses anything that is not a file drop, and OnDrop passes the dropped paths
 * to DropCommand. A press goes to EventHelper.HandleMouseDown, and the result of HandleMouseUp
 * decides whether a release triggers ClickCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "RootElement", Type = typeof(LookBorder))]
	[TemplatePart(Name = "PART_Canvas", Type = typeof(LookCanvas))]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	public class LookPanel : Control
	{
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookPanel), new UIPropertyMetadata(null));
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookPanel), new UIPropertyMetadata(null));
		/// <summary>
		/// The command receives the dropped file paths as string[], or null when the data holds no
		/// file list.
		/// </summary>
		public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(LookPanel), new UIPropertyMetadata(null));
		public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register("MouseEnterCommand", typeof(ICommand), typeof(LookPanel), new UIPropertyMetadata(null));
		public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register("MouseExitCommand", typeof(ICommand), typeof(LookPanel), new UIPropertyMetadata(null));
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

		public LookPanel()
		{
			DefaultStyleKey = typeof(LookPanel);
			// These are bubbling events, so a handler here runs only if no child has already
			// marked the event handled.
			MouseLeftButtonDown += OnMouseLeftButtonDown;
			MouseLeftButtonUp += OnMouseLeftButtonUp;
			MouseDoubleClick += OnMouseDoubleClick;
			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			// Data without a file list gets the None effect and is marked handled, so no drop is
			// offered for it; file drops continue to the base handling.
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
				// Stays null when FileDrop is absent; with it, dropping two files gives a
				// two-element array of paths.
				string[] parameter = null;
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					parameter = (string[])e.Data.GetData(DataFormats.FileDrop);
				}
				EventHelper.TriggerEventCommand(this, DropCommand, parameter);
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			EventHelper.HandleMouseDown(e);
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// ClickCommand fires only for a release that IsEventFrom accepts and that
			// HandleMouseUp does not claim by returning true.
			if (EventHelper.IsEventFrom(this, e) && !EventHelper.HandleMouseUp(e))
			{
				EventHelper.TriggerEventCommand(this, ClickCommand, null);
			}
		}

		private void OnMouseDoubleClick(object sender, RoutedEventArgs e)
		{
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, DblClickCommand, null);
			}
		}

		private void OnMouseEnter(object sender, MouseEventArgs e)
		{
			// The visual state changes on every enter, even when IsEventFrom rejects the event;
			// only the command is gated.
			VisualStateManager.GoToState(this, "MouseOver", useTransitions: true);
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, MouseEnterCommand, null);
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToState(this, "Normal", useTransitions: true);
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, MouseExitCommand, null);
			}
		}
	}
}
