using ixrinia.Fields;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace ixrinia.WpfControls
{
    /// <summary>
	/// This control is the equivalent of the LookRadioButton control.
	/// </summary>
	/// <remarks>
	/// The Wpf LookRadioButton control adds the following:
	/// 
	/// <para>
	/// Capability to set a custom Styling.
	/// </para>
	/// </remarks>
	[TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
    public class LookRadioButton : Control
   {
      /// <summary>
      /// Defines the initial value for the <see cref="GroupName"/> property.
      /// </summary>
      public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(LookRadioButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Defines the initial value for the <see cref="TakeFocusOnClick"/> property.
      /// </summary>
      public static readonly DependencyProperty TakeFocusOnClickProperty = DependencyProperty.Register("TakeFocusOnClick", typeof(bool), typeof(LookRadioButton), new UIPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="Text"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LookRadioButton), new PropertyMetadata("Caption", OnTextPropertyChanged));

      /// <summary>
      /// Identifies the <see cref="ChangeCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookRadioButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="ClickCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookRadioButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="DblClickCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookRadioButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="GotFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookRadioButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="LostFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookRadioButton), new UIPropertyMetadata(null));

      private RadioButton m_RadioButton;

      private bool m_DoubleClicked;

      public LookTextBlock TextBlockElement { get; private set; }

      /// <summary>
      /// Gets or sets the GroupName property. This defines the name in radio-button group
      /// the control has membership in.
      /// </summary>
      public string GroupName
      {
         get { return (string)GetValue(GroupNameProperty); }
         set { SetValue(GroupNameProperty, value); }
      }

      /// <summary>
      /// Gets or sets the TakeFocusOnClick property. If true, upon clicking on the radio button, the 
      /// focus is given to the radio button. Otherwise, the focus remains as it was just before the click.
      /// </summary>
      public bool TakeFocusOnClick
      {
         get { return (bool)GetValue(TakeFocusOnClickProperty); }
         set { SetValue(TakeFocusOnClickProperty, value); }
      }

      /// <summary>
      /// Get or sets the text value.
      /// </summary>
      public string Text
      {
         get { return (string)GetValue(TextProperty); }
         set { SetValue(TextProperty, value); }
      }

      private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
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
      /// Default Constructor.
      /// </summary>
      public LookRadioButton()
      {
         DefaultStyleKey = typeof(LookRadioButton);
         IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
      }

      /// <summary>
      /// Builds the visual representation of the control.
      /// </summary>
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // A direct cast throws when a part exists with another type. A missing radio part leaves
         // every command except the focus ones unwired.
         m_RadioButton = (RadioButton)GetTemplateChild("PART_RadioButton");
         TextBlockElement = (LookTextBlock)GetTemplateChild("PART_TextBlock");

         if (m_RadioButton != null)
         {
            // Both Checked and Unchecked run ChangeCommand. When a group's selection moves, the
            // old and new buttons each run their own command.
            m_RadioButton.Checked += OnChange;
            m_RadioButton.Unchecked += OnChange;
            m_RadioButton.Click += OnClick;
            // The flag is set before the radio button reacts to the press. That way the focus
            // change caused by the click runs no focus commands when TakeFocusOnClick is false.
            // EventHelper.IgnoreFocusEvents is also read by LookScrollBar, so its focus commands
            // are skipped while the flag is set.
            m_RadioButton.PreviewMouseLeftButtonDown += delegate (object s, MouseButtonEventArgs e)
            {
               EventHelper.IgnoreFocusEvents = !TakeFocusOnClick;
            };
            m_RadioButton.MouseDoubleClick += OnDoubleClick;
            // Clearing the flag on mouse leave keeps it from staying set when the button is
            // released elsewhere and no Click arrives.
            m_RadioButton.MouseLeave += delegate (object s, MouseEventArgs e)
            {
               EventHelper.IgnoreFocusEvents = false;
            };
         }

         // If this outer control already had focus when the template was applied, focus moves to
         // the inner radio button so it receives the keyboard.
         if (IsFocused)
         {
            Keyboard.Focus(m_RadioButton);
         }
      }

      private void OnChange(object sender, RoutedEventArgs e)
      {
         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, ChangeCommand);
         }
      }

      private void OnClick(object sender, RoutedEventArgs e)
      {
         // A double-click raises Click for both presses. After MouseDoubleClick, the second Click
         // is swallowed, so a double-click runs ClickCommand once and DblClickCommand once.
         if (m_DoubleClicked)
         {
            m_DoubleClicked = false;
            return;
         }

         // The flag is cleared here because the click's own focus change has already happened.
         EventHelper.IgnoreFocusEvents = false;

         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, ClickCommand);
         }
      }

      private void OnDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // The flag is set before the source check, so the next Click is swallowed even when
         // DblClickCommand does not run.
         m_DoubleClicked = true;

         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, DblClickCommand);
         }
      }

      private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Focus changes made while the flag is set are dropped, not run later.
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
   }
}
