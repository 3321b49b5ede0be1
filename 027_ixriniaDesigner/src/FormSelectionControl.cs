/*
 * Selection frame for a form in the designer. The frame covers the whole presentation container,
 * while the form's client area sits inside it, offset by a non-client margin. That margin is
 * measured when the control is created and again whenever the container resizes, and both
 * positioning overrides read it. Attach makes the container the target parent and resizes the
 * frame on every container layout update; Detach removes that layout handler. When the user
 * finishes a resize, the new size is written back to the form's view model, but only if its screen
 * is resizable.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    /// <summary>
    /// A SelectionControl for LookForm-derived objects
    /// </summary>
    public class FormSelectionControl : SingleSelectionControl
    {
        #region Fields...

        /// <summary>
        /// Private backing field
        /// </summary>
        private readonly LookPresentationContainer m_PresentationContainer;
        /// <summary>
        /// Keeps track of the most recently known non-client margin of the Form
        /// </summary>
        private Thickness m_NonClientMargin;

        #endregion
        #region Constructors...

        /// <summary>
        /// The margin is computed right away, so the positioning overrides have a value before the
        /// first resize.
        /// </summary>
        public FormSelectionControl(FormSelectionViewModel formSelectionViewModel, LookPresentationContainer presentationContainer) : base(formSelectionViewModel)
        {
            m_PresentationContainer = presentationContainer;
            m_PresentationContainer.SizeChanged += OnPresentationContainerSizeChanged;
            GetNonClientMargin();
        }

        private void OnPresentationContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            GetNonClientMargin();
        }

        #endregion
        #region Public Properties...

        /// <summary>
        /// Hides the base property with a typed cast, which relies on the constructor having passed
        /// a FormSelectionViewModel to the base.
        /// </summary>
        public new FormSelectionViewModel SelectionViewModel => (FormSelectionViewModel)base.SelectionViewModel;

        public FormViewModel TargetViewModel => SelectionViewModel.TargetViewModel;

        #endregion
        #region Overrides...

        /// <summary>
        /// The target is the form inside the container, not the container itself.
        /// </summary>
        internal override Control TargetControl => m_PresentationContainer.Form;

        public override void Attach(Canvas canvas)
        {
            base.Attach(canvas);

            TargetParent = m_PresentationContainer;
            m_PresentationContainer.LayoutUpdated += OnTargetLayoutUpdated;

            // Z-index 1, below the 6 that GroupSelectionControl uses for itself.
            SetValue(Panel.ZIndexProperty, 1);
        }

        public override void Detach()
        {
            base.Detach();

            m_PresentationContainer.LayoutUpdated -= OnTargetLayoutUpdated;
        }

        #region Positioning...

        /// <summary>
        /// With margin (4,30,4,4) and an actual size of 200x100, the target rect is (4,30,200,100)
        /// and the selection rect is (0,0,208,134).
        /// </summary>
        protected override Rect GetTargetPosition()
        {
            var targetViewModel = TargetViewModel;
            return new Rect(m_NonClientMargin.Left, m_NonClientMargin.Top, targetViewModel.ActualSize.Width, targetViewModel.ActualSize.Height);
        }

        protected override Rect GetSelectionPosition()
        {
            var targetViewModel = this.TargetViewModel;
            return new Rect(0, 0, Math.Max(0, targetViewModel.ActualSize.Width + m_NonClientMargin.Left + m_NonClientMargin.Right), Math.Max(0, targetViewModel.ActualSize.Height + m_NonClientMargin.Top + m_NonClientMargin.Bottom));
        }

        /// <summary>
        /// Empty override: nothing happens for this control while the position is changing, and the
        /// base implementation is not called.
        /// </summary>
        protected override void OnPositionChanging(object sender, SelectionEventArgs e)
        {
        }

        protected override void OnPositionChanged(object sender, SelectionEventArgs e)
        {
            if ((m_PresentationContainer.Form.DataContext as FormViewModel) is FormViewModel targetViewModel)
            {
                // Width and Height are truncated to int, so 208.7 becomes 208. The base handler
                // still runs whether or not the screen is resizable.
                if (targetViewModel.Screen.Resizable)
                {
                    targetViewModel.Width = (int)e.Rect.Width;
                    targetViewModel.Height = (int)e.Rect.Height;
                }
            }

            base.OnPositionChanged(sender, e);
        }

        #endregion
        #endregion
        #region Event Handlers...

        /// <summary>
        /// Size to target when the target's layout has been updated
        /// </summary>
        private void OnTargetLayoutUpdated(object sender, EventArgs e)
        {
            SizeToTarget();
        }
        #endregion
        #region Private Methods...

        /// <summary>
        /// Calculates the target form's non-client margin
        /// </summary>
        private void GetNonClientMargin()
        {
            var form = m_PresentationContainer.Form;
            // TranslatePoint maps the form's client corners into container coordinates. Whatever
            // is left on the right and bottom becomes those margins. For a 208x134 container with
            // the form at (4,30) and 200x100 in size, the bottom-right corner is (204,130), which
            // gives a margin of (4,30,4,4).
            var clientTopLeft = form.TranslatePoint(new Point(0, 0), m_PresentationContainer);
            var clientBottomRight = form.TranslatePoint(new Point(form.ActualWidth, form.ActualHeight), m_PresentationContainer);
            m_NonClientMargin = new Thickness(clientTopLeft.X, clientTopLeft.Y, m_PresentationContainer.ActualWidth - clientBottomRight.X, m_PresentationContainer.ActualHeight - clientBottomRight.Y);
        }
        #endregion

    }
}
