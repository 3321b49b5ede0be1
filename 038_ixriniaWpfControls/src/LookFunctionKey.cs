using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using ixrinia.Utilities.UI;
using ixrinia.Objects;
using ixrinia.Configuration;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Look Control: Look button that fires the specified event.
    /// </summary>
    [TemplatePart(Name = "RootElement", Type = typeof (Border))]
    [TemplatePart(Name = "PART_TextBlock", Type = typeof (TextBlock))]
    [TemplatePart(Name = "PART_Image", Type = typeof (Image))]
    [TemplatePart(Name = "FocusVisualElement", Type = typeof (Rectangle))]
    [TemplatePart(Name = "DisabledVisualElement", Type = typeof (Rectangle))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookFunctionKey : ButtonBase
    {
        #region Private Fields
        /// <summary>
        /// Both stay null until OnApplyTemplate runs, and stay null if the template has no part of
        /// that name, so callers must allow for null.
        /// </summary>
        private Border m_RootElement = null;
        private TextBlock m_TextBlock = null;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// A key with no OutputKey set keeps the default "{Enter}".
        /// </summary>
        public static readonly DependencyProperty OutputKeyProperty = DependencyProperty.Register(
            "OutputKey", typeof (string), typeof (LookFunctionKey), new PropertyMetadata("{Enter}"));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (LookFunctionKey), new PropertyMetadata("Text"));
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the output key.
        /// This is the key (or keystrokes) that are sent to the host, such as "{F1}", "{Enter}", "{Esc}", or other keystroke codes.
        /// </summary>
        /// <value>The output key keystroke code.</value>
        public string OutputKey
        {
            get { return (string) GetValue(OutputKeyProperty); }
            set { SetValue(OutputKeyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text on the function key button.
        /// </summary>
        /// <value>The text to display on the function key button.</value>
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets a reference to the text block element.
        /// Mainly used with unit testing as a way to verify the text block value
        /// is what is expected for a particular test case.
        /// </summary>
        /// <value>The text block element.</value>
        public TextBlock TextBlockElement
        {
            get { return m_TextBlock; }
        }
        #endregion

        #region Constructors
        static LookFunctionKey()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LookFunctionKey),
                                                     new FrameworkPropertyMetadata(typeof (LookFunctionKey)));
        }

        public LookFunctionKey()
        {
            DefaultStyleKey = typeof(LookFunctionKey);
            // Handlers are attached once per instance in the constructor, so re-applying the
            // template does not add them twice.
            Click += new RoutedEventHandler(OnClick);
            MouseEnter += new MouseEventHandler(OnMouseEnter); // need to know when the mouse hovers over the button to change the state.
            MouseLeave += new MouseEventHandler(OnMouseLeave); // need to know when the mouse leaves the control to change the state.
            GotFocus += new RoutedEventHandler(OnGotFocus);
            LostFocus += new RoutedEventHandler(OnLostFocus);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method that allows overriding the desired size (height or width) of a custom control.
        /// Used to enforce the size of the control based on the height/width of the template root element.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // base.MeasureOverride has already measured the template, so the root element's
            // DesiredSize is current; before the template is applied the base size is returned
            // unchanged.
            Size ret = base.MeasureOverride(availableSize);

            if (m_RootElement != null)
            {
                ret.Height = m_RootElement.DesiredSize.Height;
                ret.Width = m_RootElement.DesiredSize.Width;
            }

            return ret;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var ret = base.ArrangeOverride(arrangeBounds);

            return ret;
        }

        /// <summary>
        /// This overload is always called when the template is applied
        /// to this button.  This is where elements from the template can be
        /// captured and stored in variables.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // These are direct casts, so a template part of the wrong type throws
            // InvalidCastException instead of leaving the field null.
            m_RootElement = (Border) GetTemplateChild("RootElement");
            m_TextBlock = (TextBlock) GetTemplateChild("PART_TextBlock");
        }
        #endregion

        #region Event Handlers
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FunctionKeyAutomationPeer(this);
        }

        /// <summary>
        /// The click reaches the host only through a FunctionKeyViewModel DataContext; any other
        /// DataContext, or none, makes the click do nothing here.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as FunctionKeyViewModel)?.FireOnClick();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        /// <summary>
        /// On release the state goes back to MouseOver while the pointer is still over the key,
        /// otherwise to Normal, matching the enter and leave handlers.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            if (IsPressed)
            {
                VisualStateManager.GoToState(this, "Pressed", true);
            }
            else
            {
                if (IsMouseOver)
                {
                    VisualStateManager.GoToState(this, "MouseOver", true);
                }
                else
                {
                    VisualStateManager.GoToState(this, "Normal", true);
                }
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // While EventHelper.IgnoreFocusEvents is set, focus changes leave the visual state as
            // it is. "Focused" and "Unfocused" are not among the declared states, and a template
            // without them is left unchanged because GoToState returns false rather than throwing.
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            VisualStateManager.GoToState(this, "Focused", true);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            VisualStateManager.GoToState(this, "Unfocused", true);
        }
        #endregion

        #region Class Members
        /// <summary>
        /// Automation peer that exposes the key as a Button with both the Invoke and the Value
        /// pattern, each served by this object.
        /// </summary>
        private class FunctionKeyAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider, IValueProvider
        {
            public FunctionKeyAutomationPeer(LookFunctionKey owner)
                : base(owner)
            {
            }

            protected override string GetClassNameCore()
            {
                return "FunctionKey";
            }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Button;
            }

            /// <summary>
            /// The automation name is the text shown in the template's text block, not the Text
            /// property, so it is null before the template is applied.
            /// </summary>
            protected override string GetNameCore()
            {
                return Value;
            }

            public override object GetPattern(PatternInterface patternInterface)
            {
                if (patternInterface == PatternInterface.Invoke
                    || patternInterface == PatternInterface.Value)
                {
                    return this;
                }

                return base.GetPattern(patternInterface);
            }

            #region IInvokeProvider implementation
            public void Invoke()
            {
                ((LookFunctionKey) Owner)?.OnClick();
            }
            #endregion

            #region IValueProvider implementation
            public bool IsReadOnly
            {
                get { return true; }
            }

            public string Value
            {
                // Null when the owner is not a LookFunctionKey or its template has no
                // PART_TextBlock.
                get { return (Owner as LookFunctionKey)?.m_TextBlock?.Text; }
            }

            /// <summary>
            /// The value is read-only, as IsReadOnly reports, so any attempt to set it throws.
            /// </summary>
            public void SetValue(string value)
            {
                throw new InvalidOperationException();
            }
            #endregion
        }
        #endregion
    }
}
