using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{ 
    /// <summary>
    /// This is the <see cref="Control" /> that represents a line on a <see cref="RulerControl" />.
    /// </summary>
    public class RulerGuideControl : Control
    {
        #region Public and Internal Properties
        /// <summary>
        /// Determines whether the cursor is within the area of the control on the ruler.
        /// </summary>
        public Boolean IsOnRuler { get; private set; }
        /// <summary>
        /// Determines whether the cursor is outside the control on the forms workspace.
        /// </summary>
        public Boolean IsOutsideWorkspace { get; private set; }
        #endregion

        #region Private properties
        /// <summary>
        /// Factor to adjust the size of line and text based on the DPI settings.
        /// </summary>
        private Double DpiFactor { get; set; }
        /// <summary>
        /// <see cref="Canvas"/> control.
        /// </summary>
        private Canvas Canvas { get; set; }
        /// <summary>
        /// The <see cref="Form"/> being designed.
        /// </summary>
        private LookForm Form { get; set; }
        /// <summary>
        /// <see cref="RulerControl"/> that the cursor is being dragged from.
        /// </summary>
        private RulerControl FromRulerControl { get; set; }
        /// <summary>
        /// <see cref="RulerControl"/> high-light where the cursor snapped to.
        /// </summary>
        private RulerControl SnapRulerControl { get; set; }
        /// <summary>
        /// The <see cref="RulerGuide"/> that this control of anchored to.
        /// </summary>
        private RulerGuide RulerGuide { get; set; }
        /// <summary>
        /// Determines if the guide is being moved to a new coordinate or the guide is being removed.
        /// </summary>
        private Boolean IsNewGuide { get; set; }

        /// <summary>
        /// <see cref="Cursor"/> that is used to indicate the guideline can be moved.
        /// </summary>
        private Cursor MoveCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> that is used to indicate the guideline can be added.
        /// </summary>
        private Cursor AddCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> that is used to indicate the guideline can be removed.
        /// </summary>
        private Cursor RemoveCursor { get; set; }
        #endregion

        static RulerGuideControl()
        {
            //
            // Horizontal cursor.
            //
            String cursor = "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/";
            // The cursors are loaded once per type and shared by every instance. A missing
            // resource makes the static constructor fail for the whole type.
            RulerGuideControl.HorizontalMoveCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideH.cur")).Stream);
            RulerGuideControl.HorizontalAddCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideHAdd.cur")).Stream);
            RulerGuideControl.HorizontalRemoveCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideHRemove.cur")).Stream);

            //
            // Vertical cursor.
            //
            RulerGuideControl.VerticalMoveCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideV.cur")).Stream);
            RulerGuideControl.VerticalAddCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideVAdd.cur")).Stream);
            RulerGuideControl.VerticalRemoveCursor = new Cursor(Application.GetResourceStream(new Uri(cursor + "GuideVRemove.cur")).Stream);
        }
        /// <summary>
        /// Creates an instance of <see cref="RulerGuideControl"/>.
        /// </summary>
        public RulerGuideControl()
        {
            //
            // Transparent background so the whole area is hit-testable.
            //
            Background = Brushes.Transparent;

            //
            // Must have these, otherwise the ruler control locks up.
            //
            IsHitTestVisible = true;
            IsTabStop = false;
            SnapsToDevicePixels = true;

            //
            // Capture when mouse is moved.
            //
            IsNewGuide = true;
            // A fresh control starts as a new guide on its ruler. This gives the add cursor and
            // nothing drawn until the pointer leaves the ruler.
            IsOnRuler = true;
            IsOutsideWorkspace = false;
            
            //
            // Performance tweaks.
            //
            SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            //
            // Events.
            //
            DataContextChanged += OnDataContextChanged;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
        }
        /// <summary>
        /// Makes control accessible via mouse.
        /// </summary>
        /// <param name="hitTestParameters"></param>
        /// <returns></returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // The whole rectangle counts as a hit, including the transparent margin around the
            // dashed line. This lets the user grab the thin guide.
            Rect bounds = new Rect(0, 0, ActualWidth, ActualHeight);

            if (bounds.Contains(hitTestParameters.HitPoint))
                return new PointHitTestResult(this, hitTestParameters.HitPoint);

            return base.HitTestCore(hitTestParameters);
        }
        /// <summary>
        /// Draws the guide depending if x and y are the same or different.
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            // The control has no presentation source until it is connected to a visible window.
            // Rendering is skipped until then, so DpiFactor stays unset.
            Matrix? dpi = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;

            if (dpi == null)
                return;

            // TransformToDevice.M11 is device pixels per DIP, so at 144 DPI (M11 = 1.5) the factor
            // is 0.667, and a pen of 2 * 0.5 * DpiFactor is exactly one device pixel wide.
            DpiFactor = 1d / dpi.Value.M11;
            DrawRulerGuide(dc);
        }
        /// <summary>
        /// Takes the guide from the data context and sets the cursors for its orientation.
        /// </summary>
        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;
            // Orientation decides which of the three cursor pairs is used. It is read once here,
            // when the guide is assigned.
            RulerGuide = DataContext as RulerGuide;

            MoveCursor = RulerGuide.Orientation == Orientation.Horizontal ? RulerGuideControl.HorizontalMoveCursor : RulerGuideControl.VerticalMoveCursor;
            AddCursor = RulerGuide.Orientation == Orientation.Horizontal ? RulerGuideControl.HorizontalAddCursor : RulerGuideControl.VerticalAddCursor;
            RemoveCursor = RulerGuide.Orientation == Orientation.Horizontal ? RulerGuideControl.HorizontalRemoveCursor : RulerGuideControl.VerticalRemoveCursor;
            Cursor = MoveCursor;
        }
        /// <summary>
        /// Captures the mouse to be used.
        /// </summary>
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Capture keeps MouseMove and MouseLeftButtonUp coming to this control while the
            // pointer is over the ruler or outside the canvas.
            CaptureMouse();
            InvalidateVisual();

            e.Handled = true;
        }
        /// <summary>
        /// Releases the mouse.
        /// </summary>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // Moved is raised only for a release that ends a drag this control captured. A stray
            // button-up is ignored.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                InvalidateVisual();

                //
                // Fire the event.
                //
                if (Moved != null)
                    Moved(this, new EventArgs());

                e.Handled = true;
            }
        }
        /// <summary>
        /// Keeps the line tracking on the mouse and updates the DataContext to the correct coordinate.
        /// </summary>
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                //
                // Grab form mouse so it does not matter where we drag the guideline to and rest of the calculations are based on the form.
                //
                Point position = e.GetPosition(Form.Client);
                // The coordinate is rounded to whole units before it is snapped, so an unsnapped
                // (Ctrl) drop still lands on an integer.
                Point fixedPosition = new Point()
                {
                    X = Math.Round(position.X),
                    Y = Math.Round(position.Y)
                };
                
                //
                // Set the coordinate of the guide line.
                // 
                if (RulerGuide.Orientation == Orientation.Horizontal)
                    RulerGuide.Coord = fixedPosition.Y;
                else
                    RulerGuide.Coord = fixedPosition.X;

                // Holding either Ctrl key keeps the raw rounded coordinate. Without Ctrl,
                // SnapRulerControl decides the final value.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    RulerGuide.Coord = SnapRulerControl.Snap(RulerGuide.Coord);

                //
                // Update the position.
                //
                UpdatePosition();

                //
                // Find out of cursor is on the ruler.
                //
                Rect onRulerBounds = new Rect(0d, 0d, FromRulerControl.ActualWidth, FromRulerControl.ActualHeight);
                // The ruler area is cut off where the form begins. The form's (1,1) point, mapped
                // into ruler coordinates, gives that edge. Math.Max keeps the size at 0 when the
                // form lies before the ruler.
                Point translatedPoint = Form.TranslatePoint(new Point(1, 1), FromRulerControl);

                if (RulerGuide.Orientation == Orientation.Horizontal)
                    onRulerBounds.Height = Math.Max(0, translatedPoint.Y);
                else
                    onRulerBounds.Width = Math.Max(0, translatedPoint.X);

                position = e.GetPosition(FromRulerControl);
                IsOnRuler = onRulerBounds.Contains(position);

                // Once the cursor leaves the ruler, the guide is no longer new for the rest of
                // this control's life. Coming back onto the ruler then shows the remove cursor
                // instead of the add cursor.
                if (!IsOnRuler)
                    IsNewGuide = false;

                //
                // Find out of cursor is within the forms workspace.
                //
                Rect insideWorkspace = new Rect(0, 0, Canvas.ActualWidth, Canvas.ActualHeight);
                position = e.GetPosition(Canvas);
                IsOutsideWorkspace = !insideWorkspace.Contains(position);

                //
                // Update the cursor.
                //
                if (IsOutsideWorkspace)
                    Cursor = Cursors.No;
                else if (IsNewGuide)
                    Cursor = AddCursor;
                else if (IsOnRuler)
                    Cursor = RemoveCursor;
                else
                    Cursor = MoveCursor;

                e.Handled = true;
            }
        }
        /// <summary>
        /// Handles when the window of the form is being moved.
        /// </summary>
        private void OnFormLayoutUpdated(Object sender, EventArgs e)
        {
            Point positionRelativeToForm = TranslatePoint(new Point(ActualWidth, ActualHeight), Form);
            // LayoutUpdated fires on any layout pass, including ones caused by UpdatePosition
            // changing Width and Height. Repositioning only when the form-relative corner actually
            // moves stops that feedback.
            if (positionRelativeToForm != m_PositionRelativeToForm)
            {
                m_PositionRelativeToForm = positionRelativeToForm;
                UpdatePosition();
            }
        }
        /// <summary>
        /// Attaches the control to the canvas panel.
        /// </summary>
        /// <param name="canvas">Canvas panel that the form is in.</param>
        /// <param name="form">Form that is being rendered.</param>
        /// <param name="fromRuler">Ruler that the cursor is being dragged from.</param>
        /// <param name="snapRuler">Ruler that is receiving the snap animation.</param>
        public void Attach(Canvas canvas, LookForm form, RulerControl fromRuler, RulerControl snapRuler)
        {
            Canvas = canvas;
            Form = form;
            FromRulerControl = fromRuler;
            SnapRulerControl = snapRuler;

            canvas.Children.Add(this);
            // ZIndex 2 stacks the guide above canvas children that keep the default 0.
            SetValue(Panel.ZIndexProperty, 2);
            UpdatePosition();

            // Subscribed last, after the control is placed, so the first layout pass compares
            // against a valid position. Detach must remove this handler.
            Form.LayoutUpdated += OnFormLayoutUpdated;
        }
        /// <summary>
        /// Detaches the control when the cursor is moved off the ruler.
        /// </summary>
        public void Detach()
        {
            // Unhooking first stops layout passes caused by the removal from reaching a control
            // that no longer has a Canvas.
            Form.LayoutUpdated -= OnFormLayoutUpdated;

            (Parent as Canvas).Children.Remove(this);
            // Canvas is cleared, so UpdatePosition must not run after Detach.
            Canvas = null;
        }
        /// <summary>
        /// Draws the control on the rule or the form itself depending where the mouse is.
        /// </summary>
        /// <param name="dc">Drawing canvas.</param>
        private void DrawRulerGuide(DrawingContext dc)
        {
            // Nothing is drawn while the pointer is on the ruler or outside the workspace, so the
            // line disappears there during a drag.
            if (IsOutsideWorkspace || IsOnRuler)
                return;

            Double left, top, right, bottom;
            // The line spans to the form's far edge in this control's coordinates. The 1 is taken
            // off so it ends inside the form.
            Point bounds = Form.TranslatePoint(new Point(Form.ActualWidth, Form.ActualHeight), this);

            if (RulerGuide.Orientation == Orientation.Horizontal)
            {
                left = 0;
                right = bounds.X - 1d;
                // The line sits HitTestMargin in from the edge. This puts it in the middle of the
                // 2 * 2 + 1 = 5 unit thick strip set by UpdatePosition.
                top = bottom = HitTestMargin;
            }
            else
            {
                right = left = HitTestMargin;
                top = 0;
                bottom = bounds.Y - 1d;
            }

            // Guidelines are offset by half a device pixel so the one-pixel line falls on a pixel
            // centre instead of blurring across two pixels.
            Double adjust = 0.5 * DpiFactor;

            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(105, 161, 191));

            Pen pen = new Pen(brush, adjust * 2);
            pen.DashStyle = DashStyles.Dash;

            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(left + adjust);
            guidelines.GuidelinesY.Add(top + adjust);
            guidelines.GuidelinesX.Add(right + adjust);
            guidelines.GuidelinesY.Add(bottom + adjust);
            dc.PushGuidelineSet(guidelines);
            dc.DrawLine(pen, new Point(left, top), new Point(right, bottom));
            dc.Pop();

            // The coordinate label is shown only while dragging. It is placed 10 units past the
            // pointer along the line so the cursor does not cover it.
            if (IsMouseCaptured)
            {
                // 10000 * 16 / 15000 gives an em size of about 10.67 for the coordinate label.
                Double width = 10000d * 16 / 15000;
                // Coord is rounded or snapped by OnMouseMove, so "#,0" drops no fraction it could
                // have kept.
                FormattedText text = new FormattedText(RulerGuide.Coord.ToString("#,0"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), width, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                Point mouse = Mouse.GetPosition(this);

                if (RulerGuide.Orientation == Orientation.Horizontal)
                {
                    dc.DrawRoundedRectangle(brush, null, new Rect(mouse.X + 10, bottom - (text.Height / 2) - 2, text.Width + 4, text.Height + 4), 2d, 2d);
                    dc.DrawText(text, new Point(mouse.X + 12, bottom - (text.Height / 2)));
                }
                else
                {
                    dc.DrawRoundedRectangle(brush, null, new Rect(right - (text.Width / 2) - 2, mouse.Y + 10, text.Width + 4, text.Height + 4), 2d, 2d);
                    dc.DrawText(text, new Point(right - (text.Width / 2), mouse.Y + 12));
                }
            }
        }
        /// <summary>
        /// Updates the position of the control based on the anchor.
        /// </summary>
        private void UpdatePosition()
        {
            // Coord is in form client units. Both axes are mapped, and only the one that matches
            // the orientation is used.
            Point origin = Form.Client.TranslatePoint(new Point(RulerGuide.Coord, RulerGuide.Coord), Canvas);
            Point rulerLeft = Form.TranslatePoint(new Point(0, 0), Canvas);
            Point rulerRight = Form.TranslatePoint(new Point(Form.ActualWidth, Form.ActualHeight), Canvas);

            if (RulerGuide.Orientation == Orientation.Horizontal)
            {
                // The strip starts HitTestMargin before the guide so the line sits at its centre.
                Point start = new Point(rulerLeft.X, origin.Y - HitTestMargin);
                Point end = new Point(rulerRight.X, origin.Y - HitTestMargin);

                SetValue(Canvas.LeftProperty, start.X);
                SetValue(Canvas.TopProperty, start.Y);

                // Math.Max keeps Width at 0 when the form's far edge maps before its near edge.
                Width = Math.Max(0, end.X - start.X);
                // This gives a 5 unit hit strip: 2 on each side plus 1 for the line.
                Height = HitTestMargin * 2d +1d;
            }
            else
            {
                Point start = new Point(origin.X - HitTestMargin, rulerLeft.Y);
                Point end = new Point(origin.X - HitTestMargin, rulerRight.Y);

                SetValue(Canvas.LeftProperty, start.X);
                SetValue(Canvas.TopProperty, start.Y);

                Width = HitTestMargin * 2d + 1d;
                Height = Math.Max(0, end.Y - start.Y);
            }

            InvalidateVisual();
        }

        #region Private members
        private Point m_PositionRelativeToForm;
        #endregion
        #region Public and Internal Events
        /// <summary>
        /// Occurs if the control is released from a mouse down drag operation.
        /// </summary>
        public event EventHandler Moved;
        /// <summary>
        /// <see cref="Cursor"/> used to indicate horizontal move operation.
        /// </summary>
        public static Cursor HorizontalMoveCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> used to indicate vertical move operation.
        /// </summary>
        public static Cursor VerticalMoveCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> used to indicate horizontal add operation.
        /// </summary>
        public static Cursor HorizontalAddCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> used to indicate vertical add operation.
        /// </summary>
        public static Cursor VerticalAddCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> used to indicate horizontal remove operation.
        /// </summary>
        public static Cursor HorizontalRemoveCursor { get; set; }
        /// <summary>
        /// <see cref="Cursor"/> used to indicate vertical remove operation.
        /// </summary>
        public static Cursor VerticalRemoveCursor { get; set; }
        #endregion
        #region Private constants
        /// <summary>
        /// The margin the size of the control is to be in case the mouse cursor is to be near the control but not exactly.
        /// </summary>
        private const Double HitTestMargin = 2d;
        #endregion
    }
}
