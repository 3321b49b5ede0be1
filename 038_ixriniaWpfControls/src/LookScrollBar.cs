using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
   /// <summary>
   /// This control is the equivalent of the LookScrollBar control. 
   /// </summary>
   /// <remarks>
   /// The Wpf LookScrollBar control adds the following:
   /// 
   /// <para>
   /// Capability to set a custom Styling.
   /// </para>
   /// </remarks>
   [TemplatePart(Name = "RootElement", Type = typeof(ScrollBar))]
   public class LookScrollBar : System.Windows.Controls.Control
	{
		private ScrollBar m_ScrollBar;

		/// <summary>
		/// Defines the initial value for the <see cref="ChangeCommand"/> property.
		/// </summary>
		public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookScrollBar), new UIPropertyMetadata(null));

		/// <summary>
		/// Defines the initial value for the <see cref="ClickCommand"/> property.
		/// </summary>
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookScrollBar), new UIPropertyMetadata(null));

		/// <summary>
		/// Defines the initial value for the <see cref="DblClickCommand"/> property.
		/// </summary>
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookScrollBar), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="GotFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookScrollBar), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="LostFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookScrollBar), new UIPropertyMetadata(null));

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public LookScrollBar()
		{
		   DefaultStyleKey = typeof(LookScrollBar);

         IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}

		/// <summary>
		/// Gets or sets the command to run to Change 
		/// </summary>
		public ICommand ChangeCommand
		{
			get { return (ICommand)GetValue(ChangeCommandProperty); }
			set { SetValue(ChangeCommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the command to run when this control is clicked.
		/// </summary>
		public ICommand ClickCommand
		{
			get { return (ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the command to run when this control is double-clicked.
		/// </summary>
		public ICommand DblClickCommand
		{
			get { return (ICommand)GetValue(DblClickCommandProperty); }
			set { SetValue(DblClickCommandProperty, value); }
		}

      /// <summary>
      /// Gets or sets the command to run when this control gets focus.
      /// </summary>
      public ICommand GotFocusCommand
      {
         get { return (ICommand)GetValue(GotFocusCommandProperty); }
         set { SetValue(GotFocusCommandProperty, value); }
      }

      /// <summary>
      /// Gets or sets the command to run when this control loses focus.
      /// </summary>
      public ICommand LostFocusCommand
      {
         get { return (ICommand)GetValue(LostFocusCommandProperty); }
         set { SetValue(LostFocusCommandProperty, value); }
      }

		/// <summary>
		/// Builds the visual representation of the control.
		/// </summary>
		public override void OnApplyTemplate()
      {
			base.OnApplyTemplate();

			// If RootElement is missing, only the focus commands can run.
			m_ScrollBar = (ScrollBar)GetTemplateChild("RootElement");

			if (m_ScrollBar != null)
			{
				// Scroll is raised by user actions on the bar, not by setting Value in code. So
				// ChangeCommand runs only for user scrolling.
				m_ScrollBar.Scroll += OnScroll;
				m_ScrollBar.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
				m_ScrollBar.MouseDoubleClick += OnMouseDoubleClick;
			}

		}

      private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (EventHelper.IgnoreFocusEvents)
         {
            return;
         }
         var bHasFocus = (Boolean)e.NewValue;
         if (bHasFocus)
         {
            EventHelper.TriggerEventCommand(this, GotFocusCommand);
         }
         else
         {
            EventHelper.TriggerEventCommand(this, LostFocusCommand);
         }
      }

      private void OnScroll(object sender, ScrollEventArgs e)
      {
         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, ChangeCommand);
         }
      }

		/// <summary>
		/// The press is not marked handled, so the bar still scrolls normally after this preview
		/// handler.
		/// </summary>
		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The outer control takes keyboard focus on each press over it. That runs
			// GotFocusCommand through focus-within unless EventHelper.IgnoreFocusEvents is set.
			if ( IsMouseOver )
			{
				Keyboard.Focus(this);
			}

			// ClickCount 1 keeps the second press of a double-click from also running
			// ClickCommand. That press runs DblClickCommand through MouseDoubleClick instead.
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
   }
}
