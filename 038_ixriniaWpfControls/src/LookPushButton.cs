using ixrinia.Fields;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace ixrinia.WpfControls
{
    /// <summary>
	/// This control is the equivalent of the LookPushButton control.
	/// </summary>
	/// <remarks>
	/// The Wpf LookPushButton control adds the following:
	/// 
	/// <para>
	/// Capability to set a custom Styling.
	/// </para>
	/// </remarks>
	[TemplatePart(Name = "RootElement", Type = typeof(LookBorder))]
	[TemplatePart(Name = "PART_LayoutGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_Image", Type = typeof(LookImage))]
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
   public class LookPushButton : Button
   {
      /// <summary>		
      /// Identifies the <see cref="PictureSize"/> dependency property.
      /// </summary> 
      public static readonly DependencyProperty PictureSizeProperty = DependencyProperty.Register("PictureSize",
                                                                                   typeof(PictureSize),
                                                                                   typeof(LookPushButton),
                                                                                   new FrameworkPropertyMetadata(PictureSize.Original,
                                                                                                                 FrameworkPropertyMetadataOptions.AffectsArrange));

      /// <summary>
      /// Defines the initial value for the <see cref="TakeFocusOnClick"/> property.
      /// </summary>
      public static readonly DependencyProperty TakeFocusOnClickProperty = DependencyProperty.Register("TakeFocusOnClick", typeof(bool), typeof(LookPushButton), new UIPropertyMetadata(false));


      /// <summary>
      /// Identifies the <see cref="ClickCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookPushButton), new UIPropertyMetadata(null));



      /// <summary>
      /// Identifies the <see cref="GotFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookPushButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="LostFocusCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookPushButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="MouseEnterCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register("MouseEnterCommand", typeof(ICommand), typeof(LookPushButton), new UIPropertyMetadata(null));

      /// <summary>
      /// Identifies the <see cref="MouseExitCommand"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register("MouseExitCommand", typeof(ICommand), typeof(LookPushButton), new UIPropertyMetadata(null));

      private LookTextBlock m_TextBlock;
	   private LookImage m_Image;

	   /// <summary>
	   /// Default Constructor.
	   /// </summary> 
	   public LookPushButton()
	   {
		   // This picks the style keyed on LookPushButton instead of Button's default style.
		   DefaultStyleKey = typeof(LookPushButton);
         Click += OnClick;
	      PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
	      MouseEnter += OnMouseEnter;
	      MouseLeave += OnMouseLeave;
         IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
	   }

      /// <summary>
		/// Get or sets the picture size.
		/// </summary>
		public PictureSize PictureSize
		{
			get { return (PictureSize)GetValue(PictureSizeProperty); }
			set { SetValue(PictureSizeProperty, value); }
		}

      public LookTextBlock TextBlockElement
      {
         get { return m_TextBlock; }
      }

      /// <summary>
      /// Gets or sets the TakeFocusOnClick property. If true, upon clicking on the button, the 
      /// focus is given to the button.
      /// </summary>
      public bool TakeFocusOnClick
      {
         get { return (bool)GetValue(TakeFocusOnClickProperty); }
         set { SetValue(TakeFocusOnClickProperty, value); }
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
      /// Gets or sets the command to run when the mouse enters this control's boundaries.
      /// </summary>
      public ICommand MouseEnterCommand
      {
         get { return (ICommand)GetValue(MouseEnterCommandProperty); }
         set { SetValue(MouseEnterCommandProperty, value); }
      }

      /// <summary>
      /// Gets or sets the command to run when the mouse exits this control's boundaries.
      /// </summary>
      public ICommand MouseExitCommand
      {
         get { return (ICommand)GetValue(MouseExitCommandProperty); }
         set { SetValue(MouseExitCommandProperty, value); }
      }

      #region AutomationPeer

      /// <summary>
      /// Internal <see cref="PushButtonAutomationPeer"/> class
      /// </summary>
      private class PushButtonAutomationPeer : ButtonAutomationPeer, IValueProvider
      {
         public PushButtonAutomationPeer(LookPushButton owner) : base(owner) { }

         /// <summary>
         /// Returns that this is a control element.
         /// </summary> 
         protected override bool IsControlElementCore()
         { return true; }

         protected override bool IsContentElementCore()
         { return true; }

         public override object GetPattern(PatternInterface patternInterface)
         {
            // Automation clients get the Value pattern, backed by this peer. All other patterns,
            // Invoke included, come from ButtonAutomationPeer.
            return patternInterface == PatternInterface.Value ? this : base.GetPattern(patternInterface);
         }

       

         /// <summary>
         /// Returns the LookPushButton's name string.
         /// </summary>
         /// <returns>The LookPushButton's name string.</returns>
         protected override string GetNameCore()
         {
            return Value;
         }

         public bool IsReadOnly
         {
            get
            {
               return true;
            }
         }

         public string Value
         {
            get
            {
               // TextBlockElement is null until OnApplyTemplate finds PART_TextBlock. Until then,
               // and when the text is null, the value and name are an empty string.
               return ((LookPushButton)Owner).TextBlockElement?.Text ?? string.Empty;
            }
         }

         public void SetValue(string value)
         {
            // IsReadOnly is always true, so setting the value through automation always throws.
            throw new InvalidOperationException();
         }
      }
      #endregion

      public override void OnApplyTemplate()
	   {
		   base.OnApplyTemplate();
         // "as" leaves a field null when the template lacks the part or it has another type. Every
         // later use checks for null.
         m_TextBlock = GetTemplateChild("PART_TextBlock") as LookTextBlock;
         m_Image = GetTemplateChild("PART_Image") as LookImage;
	   }

		/// <summary>
		/// An image with a PictureSize other than Original gets an explicit size, so it can scale
		/// to the button. With Original, the size is cleared so the image sizes to its content.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// The base arrange runs first, so the layout grid's ActualWidth and ActualHeight come
			// from this pass.
			var desiredSize = base.ArrangeOverride(arrangeBounds);

			if (m_Image != null)
			{
				if (m_Image.PictureSize != PictureSize.Original)
				{
					var sizeToSetOnImage = arrangeBounds;
					if (GetTemplateChild("PART_LayoutGrid") is Grid layoutGrid)
						sizeToSetOnImage = new Size(Math.Min(layoutGrid.ActualWidth, arrangeBounds.Width), Math.Min(layoutGrid.ActualHeight, arrangeBounds.Height));

					m_Image.Width = sizeToSetOnImage.Width;
					m_Image.Height = sizeToSetOnImage.Height;

					return desiredSize;
				}
				// NaN is WPF's auto size, which undoes an explicit size from an earlier pass.
				m_Image.Width = Double.NaN;
				m_Image.Height = Double.NaN;
			}

			return desiredSize;
		}

      protected override AutomationPeer OnCreateAutomationPeer()
      {
         return new PushButtonAutomationPeer(this);
      }

      private void OnClick(object sender, RoutedEventArgs e)
      {
         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, ClickCommand);
         }
      }

      /// <summary>
      /// Marking the press handled stops ButtonBase's own mouse-down handling, including its focus
      /// change. So this handler does the press itself: it focuses only on request, captures the
      /// mouse and sets IsPressed. ButtonBase's mouse-up handling then raises Click on release.
      /// </summary>
      private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Handle to make sure focus isn't hijacked (remove this to see the issue).
         e.Handled = true;

         // TakeFocusOnClick defaults to false here, so by default a click leaves keyboard focus
         // where it was.
         if (TakeFocusOnClick)
         {
            Focus();
         }

         if (e.ButtonState == MouseButtonState.Pressed)
         {
            // Capture lets the release reach this button even if the pointer has left it. If
            // capture fails, IsPressed stays false and no Click follows.
            CaptureMouse();

            if (IsMouseCaptured)
            {
               if (e.ButtonState == MouseButtonState.Pressed)
               {
                  if (!IsPressed)
                  {
                     IsPressed = true;
                  }
               }
               else
               {
                  ReleaseMouseCapture();
               }
            }
         }
      }

      private void OnMouseEnter(object sender, MouseEventArgs e)
      {
         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, MouseEnterCommand);
         }
      }

      private void OnMouseLeave(object sender, MouseEventArgs e)
      {
         if (EventHelper.IsEventFrom(this, e))
         {
            EventHelper.TriggerEventCommand(this, MouseExitCommand);
         }
      }

      /// <summary>
      /// Focus-within counts the button and its template children. Moving focus between them does
      /// not run the commands again.
      /// </summary>
      private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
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
