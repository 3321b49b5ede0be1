/*
 * An abstract WPF control that sits on a design canvas over a selected element, draws its frame,
 * handles and glyphs, and turns left-button drags into move or resize rectangles. Pointer hit
 * testing sorts points into handle, body or glyph zones and stores the result in HitTest, which
 * the cursor handler and the press handler then read. A press saves OriginalRect and captures the
 * mouse. Each move builds a candidate rectangle from the drag offset and lets PositionChanging
 * handlers adjust it before PositionChanged is raised and the frame is re-fitted with
 * SizeToTarget. Release raises EndPositioning and resets Mode. Derived classes place and draw the
 * glyphs and may redefine the target position and parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Controls;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using DateTime = System.DateTime;

namespace ixrinia.Designer
{
    /// <summary>
    /// Base for selection frames; derived classes must supply PositionGlyphs and DrawCustomGlyph,
    /// and set TargetParent before SizeToTarget, rendering or dragging can do anything.
    /// </summary>
    public abstract class SelectionControl : Control
    {
        /// <summary>
        /// Margin, in layout units, that SizeToTarget leaves around the target on every side;
        /// HitTestSelection also builds its handle zones from multiples of it.
        /// </summary>
        public const int CueSize = 6;

        /// <summary>
        /// Zone from the most recent hit test, written by HitTestCore and OnMouseLeftButtonDown and
        /// read by OnQueryCursor to pick a cursor.
        /// </summary>
        public SelectionHitTest HitTest { get; set; }
        /// <summary>
        /// When set, a hit on the body or move glyph shows ChangeParentCursor ahead of every other
        /// cursor choice.
        /// </summary>
        public bool IsChangingParents { get; set; }

        public bool CanMove { get { return this.SelectionViewModel.CanMove; } }
        /// <summary>
        /// Sizing needs both the view model's permission and ShowSizingCues, so hiding the cues
        /// also turns off size handles in hit testing and freezes width and height during drags.
        /// </summary>
        public bool CanSize 
        { 
            get
            {
                if (!this.ShowSizingCues)
                {
                    return false;
                }
                return this.SelectionViewModel.CanSize;
            } 
        }

        public bool CanLasso { get { return this.SelectionViewModel.CanLasso; } }

        public bool ShowGlyph { get { return this.SelectionViewModel.ShowGlyph; } }

        /// <summary>
        /// Cached move glyph image, shared by all instances and loaded on first use through
        /// MoveGlyphImage.
        /// </summary>
        private static ImageSource s_MoveGlyphImage;

        /// <summary>
        /// Cache for the Designer property, filled the first time the enclosing DesignerView is
        /// looked up.
        /// </summary>
        private DesignerView m_Designer;

        /// <summary>
        /// Shared cursors, created lazily by MoveCursor and ChangeParentCursor.
        /// </summary>
        private static Cursor s_MoveCursor;
        private static Cursor s_ChangeParentCursor;

        /// <summary>
        /// The drag mode. AffectsRender redraws the control on each change, so the cues switch as
        /// soon as a drag starts or ends.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode",
            typeof(SelectionMode),
            typeof(SelectionControl),
            new FrameworkPropertyMetadata(new SelectionMode(), FrameworkPropertyMetadataOptions.AffectsRender, OnModePropertyChanged));

        /// <summary>
        /// Defaults to true; false hides sizing cues and glyphs in OnRender and makes CanSize
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShowSizingCuesProperty = DependencyProperty.Register(
            "ShowSizingCues",
            typeof(bool),
            typeof(SelectionControl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

        public SelectionMode Mode
        {
            get { return (SelectionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        private static void OnModePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowSizingCues
        {
            get { return (bool)GetValue(ShowSizingCuesProperty); }
            set { SetValue(ShowSizingCuesProperty, value); }
        }

        /// <summary>
        /// Binds the control to its selection view model, which also becomes the DataContext, and
        /// redraws whenever the model's CanSize changes, because CanSize picks which cues OnRender
        /// draws.
        /// </summary>
        public SelectionControl(SelectionViewModel selection)
        {
            this.SelectionViewModel = selection;
            this.DataContext = selection;
            this.SelectionViewModelObserver = new PropertyObserver<SelectionViewModel>(selection);
            this.SelectionViewModelObserver.RegisterHandler(p => p.CanSize, obj =>
            {
                this.InvalidateVisual();
            });

            // Start with no zone hit and no drag under way, so the first render draws the resting
            // cues.
            this.Mode = new SelectionMode(SelectionHitTest.None);
            this.HitTest = SelectionHitTest.None;

            // A transparent rather than null background keeps the whole control hit-testable.
            this.Background = Brushes.Transparent;
            this.IsHitTestVisible = true;
            this.IsTabStop = false;
            this.SnapsToDevicePixels = true;
            this.Focusable = false;

            // Input is handled through events on the control itself; the press, move and release
            // handlers share ClickPoint, OriginalRect, TargetRect and Mode between them.
            this.QueryCursor += this.OnQueryCursor;
            this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.MouseMove += this.OnMouseMove;

            // reduce effects of anti-aliasing when rendering the designer.
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.Aliased);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            
        }

        // HitTestCore is overridden to return a PointHitTestResult whenever the previous hit test 
        // detects that the hitpoint is within the control boundaries. This is a workaround for the
        // fact that setting the Background to null causes the control to no longer be hit test visible.
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // While a drag holds the capture, every point counts as a hit so moves outside the
            // frame keep arriving; HitTest keeps the zone from the press.
            if (this.IsMouseCaptured)
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            // Hit testing updates HitTest as a side effect, which OnQueryCursor reads afterwards;
            // points outside every zone fall through to the default test.
            this.HitTest = HitTestSelection(hitTestParameters.HitPoint);
            if (this.HitTest != SelectionHitTest.None)
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return base.HitTestCore(hitTestParameters);
        }

        /// <summary>
        /// Draws the border first, then either the resting sizing handles or, during a drag or when
        /// sizing is not allowed, the corner ticks plus the size rulers while resizing; glyphs come
        /// last so they sit on top.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Without a presentation source (not yet connected to a window) there is no device
            // transform, so nothing is drawn.
            var matrix = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;
            if (matrix == null)
            {
                return;
            }

            // DpiFactor is the size of one device pixel in layout units; at 150% scaling M11 is
            // 1.5, giving about 0.667, so pens of width 2 * 0.5 * DpiFactor are exactly one device
            // pixel wide.
            this.DpiFactor = 1.0/matrix.Value.M11;

            this.DrawSelectionBorder(dc);

            // Resting state with sizing allowed shows the grab handles; otherwise only corner
            // ticks are shown.
            if (this.CanSize && !this.Mode.IsMoving && !this.Mode.IsSizing)
            {
                this.DrawSizingCues(dc);
            }
            else
            {
                if (this.CanMove || this.CanSize)
                {
                    this.DrawSelectionCues(dc);
                }
                if (this.Mode.IsSizing)
                {
                    // The ruler is measured against the view model's current position, mapped from
                    // TargetParent into this control's coordinates so it lines up with SizingRect.
                    var targetRect = GetTargetPosition();
                    Point p1 = this.TargetParent.TranslatePoint(targetRect.TopLeft, this);
                    Point p2 = this.TargetParent.TranslatePoint(targetRect.BottomRight, this);
                    Rect adjustedTargetRect = new Rect(p1, p2);
                    this.DrawRightSizeRuler(dc, adjustedTargetRect);
                    this.DrawBottomSizeRuler(dc, adjustedTargetRect);
                }
            }

            if (this.ShowSizingCues)
            {
                // PositionGlyphs runs on each render before the glyph rectangles are read, so hit
                // tests between renders see the rectangles from the last render; an empty
                // rectangle means that glyph is not drawn.
                this.PositionGlyphs();
                if (!this.MoveGlyphRect.IsEmpty)
                {
                    this.DrawMoveGlyph(dc, this.MoveGlyphRect);
                }
                if (!this.CustomGlyphRect.IsEmpty)
                {
                    this.DrawCustomGlyph(dc, this.CustomGlyphRect);
                }
            }
        }


        /// <summary>
        /// Light color paints the outer frame, dark color the inner border, corner ticks and
        /// rulers, the cue colors the grab handles, and the middle color the outline of the edge
        /// handles.
        /// </summary>
        private readonly Color SelectionBorderLightColor = Color.FromRgb(185, 198, 212);
        private readonly Color SelectionBorderDarkColor = Color.FromRgb(100, 149, 237);
        private readonly Color SelectionCueBorderColor = Color.FromRgb(116, 142, 170);
        private readonly Color SelectionCueFillColor = Color.FromRgb(203, 216, 221);
        private readonly Color SelectionMiddleCueColor = Color.FromRgb(184, 184, 184);

        private void OnQueryCursor(object sender, QueryCursorEventArgs e)
        {
            // A cursor already set on the designer takes precedence, so the event is left
            // unhandled.
            if (Designer.Cursor != null)
            {
                return;
            }

            switch (this.HitTest)
            {
                case SelectionHitTest.SizeLeft:
                case SelectionHitTest.SizeRight:
                    e.Cursor = Cursors.SizeWE;
                    e.Handled = true;
                    break;
                case SelectionHitTest.SizeTop:
                case SelectionHitTest.SizeBottom:
                    e.Cursor = Cursors.SizeNS;
                    e.Handled = true;
                    break;
                case SelectionHitTest.SizeTopLeft:
                case SelectionHitTest.SizeBottomRight:
                    e.Cursor = Cursors.SizeNWSE;
                    e.Handled = true;
                    break;
                case SelectionHitTest.SizeTopRight:
                case SelectionHitTest.SizeBottomLeft:
                    e.Cursor = Cursors.SizeNESW;
                    e.Handled = true;
                    break;
                case SelectionHitTest.Control:
                case SelectionHitTest.MoveGlyph:
                    // For body and move-glyph hits the order is: changing parents, then an arrow
                    // on the body when lassoing is possible (the move glyph still gets the move
                    // cursor), then the move cursor if moving is allowed, else an arrow.
                    if (this.IsChangingParents)
                    {
                        e.Cursor = ChangeParentCursor;
                    }
                    else if (this.CanLasso && this.HitTest == SelectionHitTest.Control)
                    {
                        e.Cursor = Cursors.Arrow;
                    }
                    else if (this.CanMove)
                    {
                        e.Cursor = MoveCursor;
                    }
                    else
                    {
                        e.Cursor = Cursors.Arrow;
                    }
                    e.Handled = true;
                    break;
                default:
                    base.OnQueryCursor(e);
                    break;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickPoint is taken in TargetParent coordinates, the same space later moves are
            // measured in, so the drag offset can be added directly to OriginalRect.
            this.ClickPoint = e.GetPosition(this.TargetParent);
            this.ClickTime = DateTime.Now;
            // SnapCount counts how often PositionChanging handlers altered the rectangle during
            // this drag; it feeds the snapping hint in OnMouseMove.
            this.SnapCount = 0;

            // The zone is recomputed at the exact press point rather than trusting the last hit
            // test, and the new Mode is derived from it.
            this.HitTest = HitTestSelection(e.GetPosition(this));
            this.Mode = new SelectionMode(this.HitTest);
            this.HasMoved = false;

            // Focus goes to the designer view, not this control, which is not focusable.
            Keyboard.Focus(this.Designer);

            // A press on the move glyph always starts a drag; any other press is first offered to
            // the control's own designer, which can claim it and stop positioning here.
            if (this.HitTest != SelectionHitTest.MoveGlyph)
            {
                if (this.Designer.IsHandledByControlDesigner(e))
                {
                    return;
                }
            }

            // Only moving or sizing modes begin a drag; the original rectangle must be saved
            // before capture because every move computes from it.
            if (this.Mode.IsMoving || this.Mode.IsSizing)
            {                
                this.SaveOriginalRect();
                this.CaptureMouse();

                SelectionEventArgs args = new SelectionEventArgs
                {
                    Mode = this.Mode,
                    Rect = this.OriginalRect,
                    CursorPosition = e.GetPosition((IInputElement)this.Parent)
                };
                this.OnBeginPositioning(this, args);
                e.Handled = true;
            }
        }

        public event SelectionEventHandler BeginPositioning;
        public event SelectionEventHandler EndPositioning;
        public event SelectionEventHandler PositionChanging;
        public event SelectionEventHandler PositionChanged;

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a drag that captured the mouse raises EndPositioning; the event is marked
            // handled even when no drag was active.
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
                SelectionEventArgs args = new SelectionEventArgs
                {
                    Mode = this.Mode,
                    Rect = this.TargetRect,
                    CursorPosition = e.GetPosition((IInputElement)this.Parent)
                };
                // EndPositioning receives TargetRect, the last rounded rectangle before any
                // handler adjustment. UpdateTargetParent then runs, and Mode is reset last so
                // handlers still see the drag mode.
                this.OnEndPositioning(this, args);
                this.UpdateTargetParent();
                this.Mode = new SelectionMode();
            }
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Measured in TargetParent coordinates to match ClickPoint.
            Point movePoint = e.GetPosition(this.TargetParent);

            if (this.IsMouseCaptured)
            {
                // A move that lands exactly on the press point is swallowed, so a plain click
                // never raises position events.
                if (!this.HasMoved)
                {
                    if (movePoint.Equals(this.ClickPoint))
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        this.HasMoved = true;
                    }
                }

                // All geometry starts again from OriginalRect on every move, so repeated events
                // never accumulate rounding or snapping.
                var delta = movePoint - this.ClickPoint;
                var left = this.OriginalRect.Left;
                var top = this.OriginalRect.Top;
                var width = this.OriginalRect.Width;
                var height = this.OriginalRect.Height;

                // Shift locks the drag to its dominant axis, Ctrl only suppresses the snapping
                // hint further down, and Alt keeps the aspect ratio while sizing.
                var snapToAxis = false;
                var snapToMultiple = false;
                var sizeProportional = false;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    snapToAxis = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    snapToMultiple = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    sizeProportional = true;
                }

                if (snapToAxis)
                {
                    // Axis lock keeps the larger component: a delta of (12, -5) becomes (12, 0);
                    // on a tie X is zeroed.
                    if (Math.Abs(delta.X) > Math.Abs(delta.Y))
                    {
                        delta.Y = 0;
                    }
                    else
                    {
                        delta.X = 0;
                    }
                }

                if (this.Mode.IsMoving)
                {
                    left += delta.X;
                    top += delta.Y;
                }

                else
                {
                    if (this.Mode.IsSizingLeft)
                    {
                        // Dragging the left edge past the right edge clamps at zero width: width
                        // 50 and delta.X 70 give width - delta.X = -20, so delta.X becomes 50,
                        // left moves by 50 and width ends at 0.
                        if (width - delta.X < 0)
                        {
                            delta.X += (width - delta.X);
                        }
                        left += delta.X;
                        width -= delta.X;
                    }
                    // Same clamp for the top edge, keeping the bottom edge fixed.
                    if (this.Mode.IsSizingTop)
                    {
                        if (height - delta.Y < 0)
                        {
                            delta.Y += (height - delta.Y);
                        }
                        top += delta.Y;
                        height -= delta.Y;
                    }
                    if (this.Mode.IsSizingRight)
                    {
                        // Right and bottom sizing recompute from OriginalRect, clamped at zero,
                        // since those edges do not move the origin.
                        width = Math.Max(0, this.OriginalRect.Width + delta.X);
                    }
                    if (this.Mode.IsSizingBottom)
                    {
                        height = Math.Max(0, this.OriginalRect.Height + delta.Y);
                    }

                    if (sizeProportional)
                    {
                        // Proportional sizing applies only with exactly one selection; the larger
                        // scale factor wins. Original 100x50 dragged to 150x50 gives factors 1.5
                        // and 1, so the result is 150x75. A zero original side yields factor 0 for
                        // that axis.
                        if (this.SelectionViewModel.Designer.Selections.Count == 1)
                        {
                            double factorX = 0;
                            double factorY = 0;
                            if (this.OriginalRect.Width > 0)
                            {
                                factorX = width / this.OriginalRect.Width;
                            }
                            if (this.OriginalRect.Height > 0)
                            {
                                factorY = height / this.OriginalRect.Height;
                            }
                            var factor = Math.Max(factorX, factorY);
                            width = this.OriginalRect.Width * factor;
                            height = this.OriginalRect.Height * factor;
                        }
                    }
                }

                // Safety clamp so the Rect constructor below never sees a negative size.
                width = Math.Max(width, 0);
                height = Math.Max(height, 0);

                // Disallowed move or size is undone after the arithmetic, so a body drag on a
                // non-movable selection raises no change.
                if (!this.CanMove)
                {
                    left = this.OriginalRect.Left;
                    top = this.OriginalRect.Top;
                }

                if (!this.CanSize)
                {
                    width = this.OriginalRect.Width;
                    height = this.OriginalRect.Height;
                }

                // The rect is rounded to whole units before it is compared and raised, so
                // sub-pixel mouse motion that rounds back to the current TargetRect raises no events.
                Rect testRect = RoundRect(new Rect(left, top, width, height));

                // TargetRect holds the pre-adjustment rectangle, so comparisons on later moves are
                // made against what the mouse produced, not what snapping returned.
                if (!testRect.Equals(this.TargetRect))
                {
                    this.TargetRect = testRect;

                    // allow next event to change bounds...
                    SelectionEventArgs args = new SelectionEventArgs
                    {
                        Mode = this.Mode,
                        Rect = testRect,
                        CursorPosition = e.GetPosition((IInputElement)this.Parent)
                    };
                    this.OnPositionChanging(this, args);

                    // A handler that changed args.Rect is treated as a snap; its rectangle
                    // replaces the candidate for PositionChanged.
                    if (!args.Rect.Equals(testRect))
                    {
                        testRect = args.Rect;
                        this.SnapCount++;

                        if (!snapToMultiple)
                        {
                            // More than four snaps within five seconds of the press, without Ctrl
                            // held, show the snapping hint.
                            if (this.SnapCount > 4)
                            {
                                var allowed = this.ClickTime.AddSeconds(5);
                                if (allowed.Ticks > DateTime.Now.Ticks)
                                {
                                    HintAssistant.Current.Show("HintDesignerPreventSnap");
                                }
                            }
                        }
                    }

                    // The same args object is reused, with all three fields reset so
                    // PositionChanged reports the adjusted rectangle.
                    args.Mode = this.Mode;
                    args.Rect = testRect;
                    args.CursorPosition = e.GetPosition((IInputElement)this.Parent);
                    this.OnPositionChanged(this, args);

                    // Re-fit the frame to the target's new position, then force a layout pass so
                    // the frame follows within this same mouse event.
                    this.SizeToTarget();

                    this.UpdateLayout();
                }

                e.Handled = true;
            }
            else
            {
                // Without a drag, moves are offered to the control's designer, and marked handled
                // if it takes them.
                if (this.Designer.IsHandledByControlDesigner(e))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Re-fits the frame when any of the four position or size properties changes; other
        /// properties are ignored.
        /// </summary>
        protected virtual void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Left" ||
                e.PropertyName == "Top" ||
                e.PropertyName == "Width" ||
                e.PropertyName == "Height")
            {
                this.SizeToTarget();
            }
        }


        protected virtual void OnBeginPositioning(object sender, SelectionEventArgs e)
        {
            if (this.BeginPositioning != null)
            {
                this.BeginPositioning(this, e);
            }
        }

        protected virtual void OnEndPositioning(object sender, SelectionEventArgs e)
        {
            if (this.EndPositioning != null)
            {
                this.EndPositioning(this, e);
            }
        }

        protected virtual void OnPositionChanging(object sender, SelectionEventArgs e)
        {
            if (this.PositionChanging != null)
            {
                this.PositionChanging(this, e);
            }
        }

        /// <summary>
        /// Lets code outside this class raise PositionChanged with its own arguments, bypassing the
        /// mouse path.
        /// </summary>
        internal void FirePositionChanged(SelectionEventArgs e)
        {
            this.OnPositionChanged(this, e);
        }

        protected virtual void OnPositionChanged(object sender, SelectionEventArgs e)
        {
            if (this.PositionChanged != null)
            {
                this.PositionChanged(this, e);
            }   
        }

        /// <summary>
        /// The control must be added to the canvas first, because SizeToTarget does nothing unless
        /// Parent is a Canvas. Z-index 5 places it above siblings with a lower z-index.
        /// </summary>
        public virtual void Attach(Canvas canvas)
        {
            canvas.Children.Add(this);
            this.SetValue(Canvas.ZIndexProperty, 5);
            this.SizeToTarget();
        }

        public virtual void Detach()
        {
            // Removing from a parent that is not a Canvas is a no-op.
            var canvas = this.Parent as Canvas;
            canvas?.Children.Remove(this);
        }

        /// <summary>
        /// Places the control so SizingRect covers the target. A target mapped to (100,50)-(180,90)
        /// on the canvas gives Canvas.Left 94, Top 44, size 92x52, and SizingRect (6,6,80,40) in
        /// local coordinates.
        /// </summary>
        public virtual void SizeToTarget()
        {
            if (this.TargetParent == null)
            {
                return;
            }

            var designcanvas = this.Parent as Canvas;
            if (designcanvas == null)
            {
                return;
            }

            // A stale layout on the parent would give outdated translations, so it is refreshed
            // first.
            if (!this.TargetParent.IsMeasureValid || !this.TargetParent.IsArrangeValid)
            {
                this.TargetParent.UpdateLayout();
            }

            // The frame follows the selection position, while TargetRect follows the target
            // position; the two are the same unless a derived class overrides one of them.
            Rect parentPosition = GetSelectionPosition();

            Point translatedLocation = this.TargetParent.TranslatePoint(parentPosition.TopLeft, designcanvas);
            Point translatedLocation2 = this.TargetParent.TranslatePoint(parentPosition.BottomRight, designcanvas);

            this.SetValue(Canvas.LeftProperty, translatedLocation.X - SelectionControl.CueSize);
            this.SetValue(Canvas.TopProperty, translatedLocation.Y - SelectionControl.CueSize);
            this.Width = Math.Max(0, translatedLocation2.X - translatedLocation.X) + SelectionControl.CueSize * 2;
            this.Height = Math.Max(0, translatedLocation2.Y - translatedLocation.Y) + SelectionControl.CueSize * 2;
            this.SizingRect = new Rect(SelectionControl.CueSize, SelectionControl.CueSize, translatedLocation2.X - translatedLocation.X, translatedLocation2.Y - translatedLocation.Y);
            this.TargetRect = GetTargetPosition();
        }

        /// <summary>
        /// Called at drag start; OnMouseMove measures every offset against this rectangle.
        /// </summary>
        public void SaveOriginalRect()
        {
            this.OriginalRect = GetTargetPosition();
        }

        /// <summary>
        /// Position of the target in TargetParent coordinates, as reported by the view model.
        /// </summary>
        protected virtual Rect GetTargetPosition()
        {
            return this.SelectionViewModel.GetPosition();
        }

        protected virtual Rect GetSelectionPosition()
        {
            return GetTargetPosition();
        }

        /// <summary>
        /// Degenerate rectangles under one unit get no border.
        /// </summary>
        private void DrawSelectionBorder(DrawingContext dc)
        {
            if (this.SizingRect.Width < 1 || this.SizingRect.Height < 1)
            {
                return;
            }

            var lightBrush = new SolidColorBrush(this.SelectionBorderLightColor);
            var darkBrush = new SolidColorBrush(this.SelectionBorderDarkColor);

            // Guidelines at half a device pixel snap each one-pixel line onto pixel centres,
            // keeping the border crisp instead of blurred over two pixels.
            double subPixel = 0.5 * this.DpiFactor;

            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(this.SizingRect.Left + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right - 1 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Top + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom - 1 + subPixel);

            dc.PushGuidelineSet(guidelines);

            if (this.SizingRect.Width > 0)
            {
                if (this.SizingRect.Height > 0)
                {
                    // The dark inner border is drawn inset by one unit on the right and bottom so
                    // its stroke stays inside SizingRect.
                    dc.DrawRectangle(
                        Brushes.Transparent,
                        new Pen(darkBrush, subPixel * 2),
                        new Rect(
                            this.SizingRect.Left,
                            this.SizingRect.Top,
                            this.SizingRect.Width - 1,
                            this.SizingRect.Height - 1));
                }
            }
            dc.Pop();

            // A second guideline set shifted one unit outward aligns the light outer frame that
            // wraps the dark border.
            var guidelines2 = new GuidelineSet();
            guidelines2.GuidelinesX.Add(this.SizingRect.Left - 1 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Right + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Top - 1 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Bottom + subPixel);
            dc.PushGuidelineSet(guidelines2);

            // outside frame
            dc.DrawRectangle(
                Brushes.Transparent,
                new Pen(lightBrush, subPixel * 2),
                new Rect(
                    this.SizingRect.Left - 1,
                    this.SizingRect.Top - 1,
                    this.SizingRect.Width + 1,
                    this.SizingRect.Height + 1));
            dc.Pop();
        }

        /// <summary>
        /// Draws three-unit L-shaped ticks pointing outward from each corner; nothing is drawn
        /// unless moving is allowed.
        /// </summary>
        private void DrawSelectionCues(DrawingContext dc)
        {
            if (!this.CanMove)
            {
                return;
            }

            var round = PenLineCap.Square;
            double subPixel = 0.5 * this.DpiFactor;
            Pen pen = new Pen(new SolidColorBrush(this.SelectionBorderDarkColor), subPixel * 2)
            {
                StartLineCap = round,
                EndLineCap = round
            };
            var guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(this.SizingRect.Left + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Left -3 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right - 1 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right - 1 + 3 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Top + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Top - 3 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom - 1 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom - 1 + 3 + subPixel);
            dc.PushGuidelineSet(guidelines);

            // top left
            dc.DrawLine(pen,
                new Point(this.SizingRect.Left, this.SizingRect.Top),
                new Point(this.SizingRect.Left - 3, this.SizingRect.Top));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Left, this.SizingRect.Top),
                new Point(this.SizingRect.Left, this.SizingRect.Top - 3));

            // top right
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right - 1, this.SizingRect.Top),
                new Point(this.SizingRect.Right - 1 + 3, this.SizingRect.Top));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right - 1, this.SizingRect.Top),
                new Point(this.SizingRect.Right - 1, this.SizingRect.Top - 3));

            // bottom left
            dc.DrawLine(pen,
                new Point(this.SizingRect.Left, this.SizingRect.Bottom - 1),
                new Point(this.SizingRect.Left - 3, this.SizingRect.Bottom - 1));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Left, this.SizingRect.Bottom - 1),
                new Point(this.SizingRect.Left, this.SizingRect.Bottom - 1 + 3));

            // bottom right
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right - 1, this.SizingRect.Bottom - 1),
                new Point(this.SizingRect.Right - 1 + 3, this.SizingRect.Bottom - 1));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right - 1, this.SizingRect.Bottom - 1),
                new Point(this.SizingRect.Right - 1, this.SizingRect.Bottom - 1 + 3));
            dc.Pop();
        }

        /// <summary>
        /// Draws the resting grab handles: filled corner squares with outlines just outside
        /// SizingRect, then rounded edge handles at the midpoints.
        /// </summary>
        private void DrawSizingCues(DrawingContext dc)
        {
            Rect rect;
            double subPixel = 0.5 * this.DpiFactor;

            var cueBorderBrush = new SolidColorBrush(this.SelectionCueBorderColor);
            var cueFillBrush = new SolidColorBrush(this.SelectionCueFillColor);
            Pen pen = new Pen(cueBorderBrush, subPixel * 2)
            {
                StartLineCap = PenLineCap.Square,
                EndLineCap = PenLineCap.Square
            };

            var guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(this.SizingRect.Left + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Left - 5 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right - 1 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right + 4 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Top + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Top - 5 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom - 1 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom + 4 + subPixel);
            dc.PushGuidelineSet(guidelines);

            // Every handle that touches the left or top edge is drawn only when moving is allowed;
            // the bottom-right, middle-right and middle-bottom handles are drawn regardless.
            if (this.CanMove)
            {
                // top left
                rect = new Rect(this.SizingRect.Left - 4, this.SizingRect.Top - 4, 4, 4);
                dc.DrawRectangle(cueFillBrush, null, rect);
                // Inflating by one unit turns the 4x4 fill into a 6x6 outline box; the shortened
                // segment ends leave the corner pixels open.
                rect.Inflate(1,1);
                dc.DrawLine(pen, new Point(rect.Right-2, rect.Bottom-1), new Point(rect.Left, rect.Bottom-1));
                dc.DrawLine(pen, new Point(rect.Left, rect.Bottom-1), new Point(rect.Left, rect.Top));
                dc.DrawLine(pen, new Point(rect.Left, rect.Top), new Point(rect.Right-1, rect.Top));
                dc.DrawLine(pen, new Point(rect.Right-1, rect.Top), new Point(rect.Right-1, rect.Bottom-2));

                // top right
                rect = new Rect(this.SizingRect.Right, this.SizingRect.Top - 4, 4, 4);
                dc.DrawRectangle(cueFillBrush, null, rect);
                rect.Inflate(1, 1);
                dc.DrawLine(pen, new Point(rect.Left, rect.Bottom-2), new Point(rect.Left, rect.Top));
                dc.DrawLine(pen, new Point(rect.Left, rect.Top), new Point(rect.Right-1, rect.Top));
                dc.DrawLine(pen, new Point(rect.Right-1, rect.Top), new Point(rect.Right-1, rect.Bottom-1));
                dc.DrawLine(pen, new Point(rect.Right-1, rect.Bottom-1), new Point(rect.Left+1, rect.Bottom - 1));

                // bottom left
                rect = new Rect(this.SizingRect.Left - 4, this.SizingRect.Bottom, 4, 4);
                dc.DrawRectangle(cueFillBrush, null, rect);
                rect.Inflate(1, 1);
                dc.DrawLine(pen, new Point(rect.Right-1, rect.Top+1), new Point(rect.Right-1, rect.Bottom-1));
                dc.DrawLine(pen, new Point(rect.Right-1, rect.Bottom-1), new Point(rect.Left, rect.Bottom-1));
                dc.DrawLine(pen, new Point(rect.Left, rect.Bottom-1), new Point(rect.Left, rect.Top));
                dc.DrawLine(pen, new Point(rect.Left, rect.Top), new Point(rect.Right-2, rect.Top));
            }

            // bottom right
            rect = new Rect(this.SizingRect.Right, this.SizingRect.Bottom, 4, 4);
            dc.DrawRectangle(cueFillBrush, null, rect);
            rect.Inflate(1,1);
            dc.DrawLine(pen, new Point(rect.Left+1, rect.Top), new Point(rect.Right-1, rect.Top));
            dc.DrawLine(pen, new Point(rect.Right-1, rect.Top), new Point(rect.Right-1, rect.Bottom-1));
            dc.DrawLine(pen, new Point(rect.Right-1, rect.Bottom-1), new Point(rect.Left, rect.Bottom-1));
            dc.DrawLine(pen, new Point(rect.Left, rect.Bottom-1), new Point(rect.Left, rect.Top+1));

            dc.Pop();

            // New guidelines for the midpoint handles, which sit further out than the corner
            // squares and at the centre of each side.
            var guidelines2 = new GuidelineSet();
            guidelines2.GuidelinesX.Add(this.SizingRect.Left - 3 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Left - 7 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Right + 2 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Right + 6 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Left + this.SizingRect.Width / 2 - 2 + subPixel);
            guidelines2.GuidelinesX.Add(this.SizingRect.Left + this.SizingRect.Width / 2 + 2 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Top - 3 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Top - 7 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Bottom + 2 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Bottom + 6 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Top + this.SizingRect.Height / 2 - 2 + subPixel);
            guidelines2.GuidelinesY.Add(this.SizingRect.Top + this.SizingRect.Height / 2 + 2 + subPixel);
            dc.PushGuidelineSet(guidelines2);

            Pen pen2 = new Pen(new SolidColorBrush(this.SelectionMiddleCueColor), subPixel * 2);


            // middle-left
            if (this.CanMove)
            {
                dc.DrawRoundedRectangle(cueFillBrush, pen2,
                    new Rect(this.SizingRect.Left - 7, this.SizingRect.Top + this.SizingRect.Height / 2 - 2, 4, 4), 2, 2);

                // middle-top
                dc.DrawRoundedRectangle(cueFillBrush, pen2,
                    new Rect(this.SizingRect.Left + this.SizingRect.Width / 2 - 2, this.SizingRect.Top - 7, 4, 4), 2, 2);
            }

            // middle-right
            dc.DrawRoundedRectangle(cueFillBrush, pen2,
                new Rect(this.SizingRect.Right + 2, this.SizingRect.Top + this.SizingRect.Height / 2 - 2, 4, 4), 2, 2);

            // middle-bottom
            dc.DrawRoundedRectangle(cueFillBrush, pen2,
                new Rect(this.SizingRect.Left + this.SizingRect.Width / 2 - 2, this.SizingRect.Bottom + 2, 4, 4), 2, 2);
            dc.Pop();
        }

        /// <summary>
        /// Draws a height ruler right of the frame: ticks at the target's top and bottom from
        /// Right+8 to Right+29, joined by a vertical line at Right+25.
        /// </summary>
        private void DrawRightSizeRuler(DrawingContext dc, Rect targetRect)
        {
            double subPixel = 0.5 * this.DpiFactor;

            var darkBrush = new SolidColorBrush(this.SelectionBorderDarkColor);
            var round = PenLineCap.Square;
            Pen pen = new Pen(darkBrush, subPixel * 2)
            {
                StartLineCap = round,
                EndLineCap = round
            };
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(this.SizingRect.Right + 8 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right + 25 + subPixel);
            guidelines.GuidelinesX.Add(this.SizingRect.Right + 29 + subPixel);
            guidelines.GuidelinesY.Add(targetRect.Top - 1 + subPixel);
            guidelines.GuidelinesY.Add(targetRect.Bottom + subPixel);
            dc.PushGuidelineSet(guidelines);
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right + 8, targetRect.Top - 1),
                new Point(this.SizingRect.Right + 29, targetRect.Top - 1));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right + 8, targetRect.Bottom),
                new Point(this.SizingRect.Right + 29, targetRect.Bottom));
            dc.DrawLine(pen,
                new Point(this.SizingRect.Right + 25, targetRect.Top - 1),
                new Point(this.SizingRect.Right + 25, targetRect.Bottom));
            dc.Pop();

            // The label shows the view model's current height, not the drag rectangle, formatted
            // with the invariant culture so it always uses a period as the decimal separator.
            var rect = GetTargetPosition();
            var ft = new FormattedText(
                rect.Height.ToString(CultureInfo.InvariantCulture),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                11,
                darkBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // The label is rotated 90 degrees about a centre near the ruler's bottom end, on a
            // white rounded background padded by two units on each side.
            var rotateCenter = new Point(this.SizingRect.Right + 19 + ft.Height / 2, targetRect.Bottom - 5 - ft.Width / 2);
            var lt = new RotateTransform(90, rotateCenter.X, rotateCenter.Y);
            dc.PushTransform(lt);
            dc.DrawRoundedRectangle(Brushes.White, null, new Rect(rotateCenter.X - ft.Width / 2 - 2, rotateCenter.Y - ft.Height / 2 - 2, ft.Width + 4, ft.Height + 4), 2, 2);
            dc.DrawText(ft, new Point(rotateCenter.X - ft.Width / 2, rotateCenter.Y - ft.Height / 2));

            dc.Pop();
        }

        /// <summary>
        /// Draws a width ruler below the frame: ticks at the target's left and right from Bottom+8
        /// to Bottom+29, joined by a horizontal line at Bottom+25.
        /// </summary>
        private void DrawBottomSizeRuler(DrawingContext dc, Rect targetRect)
        {
            double subPixel = 0.5 * this.DpiFactor;

            var darkBrush = new SolidColorBrush(this.SelectionBorderDarkColor);
            var round = PenLineCap.Square;
            Pen pen = new Pen(darkBrush, subPixel * 2)
            {
                StartLineCap = round,
                EndLineCap = round
            };

            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(targetRect.Left - 1 + subPixel);
            guidelines.GuidelinesX.Add(targetRect.Right + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom + 8 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom + 25 + subPixel);
            guidelines.GuidelinesY.Add(this.SizingRect.Bottom + 29 + subPixel);
            dc.PushGuidelineSet(guidelines);
            dc.DrawLine(pen,
                new Point(targetRect.Left - 1, this.SizingRect.Bottom + 8),
                new Point(targetRect.Left - 1, this.SizingRect.Bottom + 29));
            dc.DrawLine(pen,
                new Point(targetRect.Right, this.SizingRect.Bottom + 8),
                new Point(targetRect.Right, this.SizingRect.Bottom + 29));
            dc.DrawLine(pen,
                new Point(targetRect.Left - 1, this.SizingRect.Bottom + 25),
                new Point(targetRect.Right, this.SizingRect.Bottom + 25));
            dc.Pop();

            var rect = GetTargetPosition();
            var ft = new FormattedText(
                rect.Width.ToString(CultureInfo.InvariantCulture),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                11,
                darkBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The width label is right-aligned against the target's right edge on a white rounded
            // background.
            dc.DrawRoundedRectangle(Brushes.White, null, new Rect(targetRect.Right - 7 - ft.Width, this.SizingRect.Bottom + 17, ft.Width + 4, ft.Height + 4), 2, 2);
            dc.DrawText(ft, new Point(targetRect.Right - 5 - ft.Width, this.SizingRect.Bottom + 20));
        }

        /// <summary>
        /// Maps a rectangle between elements by its two corners and rounds them, so the result
        /// keeps whole-unit edges.
        /// </summary>
        protected Rect TranslateRect(Rect rect, FrameworkElement from, FrameworkElement to)
        {
            Point location1 = from.TranslatePoint(new Point(rect.Left, rect.Top), to);
            Point location2 = from.TranslatePoint(new Point(rect.Right, rect.Bottom), to);

            // Anti-aliasing causes a 1-pixel gap to appear when the element is moved
            // because we are not translating the exact pixel position. The following
            // rounding removes this from happening.
            location1.X = Math.Round(location1.X);
            location1.Y = Math.Round(location1.Y);
            location2.X = Math.Round(location2.X);
            location2.Y = Math.Round(location2.Y);

            return new Rect(location1.X, location1.Y, location2.X - location1.X, location2.Y - location1.Y);
        }

        /// <summary>
        /// Rounds left, top, width and height separately with Math.Round's default
        /// round-half-to-even rule: (10.4, 3.6, 20.5, 7.5) becomes (10, 4, 20, 8).
        /// </summary>
        protected Rect RoundRect(Rect rect)
        {
            return new Rect(Math.Round(rect.Left), Math.Round(rect.Top), Math.Round(rect.Width), Math.Round(rect.Height));
        }

        private void DrawMoveGlyph(DrawingContext dc, Rect rect)
        {
            dc.DrawImage(MoveGlyphImage, rect);
        }

        /// <summary>
        /// Classifies a point in local coordinates. Glyphs win first, then anything outside the
        /// CueSize margin is None. Without sizing the inner rectangle is Control; otherwise border
        /// bands map to edge or corner handles, checked top, bottom, left, right in that order.
        /// </summary>
        private SelectionHitTest HitTestSelection(Point point)
        {
            if (this.MoveGlyphRect.Contains(point))
            {
                return SelectionHitTest.MoveGlyph;
            }
            if (this.CustomGlyphRect.Contains(point))
            {
                return SelectionHitTest.CustomGlyph;
            }

            // With CueSize 6 (CueSize / 2 is integer 3) and SizingRect (6,6,100,40): outerLeft 0,
            // leftEdge 9, leftCorner 15, outerRight 112, rightEdge 103, rightCorner 97.
            double outerLeft = this.SizingRect.Left - CueSize;
            double leftEdge = outerLeft + CueSize + CueSize / 2;
            double leftCorner = leftEdge + CueSize;
            double outerRight = this.SizingRect.Right + CueSize;
            double rightEdge = outerRight - CueSize - CueSize / 2;
            double rightCorner = rightEdge - CueSize;
            double outerTop = this.SizingRect.Top - CueSize;
            double topEdge = outerTop + CueSize + CueSize / 2;
            double topCorner = topEdge + CueSize;
            double outerBottom = this.SizingRect.Bottom + CueSize;
            double bottomEdge = outerBottom - CueSize - CueSize / 2;
            double bottomCorner = bottomEdge - CueSize;

            // On narrow targets the zones are pulled back from the centre: for width 4 (Left 6,
            // Right 10, centre 8), leftEdge and leftCorner become 6 and rightEdge and rightCorner
            // 10, so X between 6 and 10 falls through to Control.
            double centerX = this.SizingRect.Left + this.SizingRect.Width / 2;
            leftEdge = Math.Min(leftEdge, centerX - 2);
            leftCorner = Math.Min(leftCorner, centerX - 2);
            rightCorner = Math.Max(rightCorner, centerX + 2);
            rightEdge = Math.Max(rightEdge, centerX + 2);

            double centerY = this.SizingRect.Top + this.SizingRect.Height / 2;
            topEdge = Math.Min(topEdge, centerY - 2);
            topCorner = Math.Min(topCorner, centerY - 2);
            bottomCorner = Math.Max(bottomCorner, centerY + 2);
            bottomEdge = Math.Max(bottomEdge, centerY + 2);

            var parentRect = new Rect(outerLeft, outerTop, outerRight - outerLeft, outerBottom - outerTop);
            if (!parentRect.Contains(point))
            {
                return SelectionHitTest.None;
            }

            if (!this.CanSize)
            {
                if (!this.SizingRect.Contains(point))
                {
                    return SelectionHitTest.None;
                }
                return SelectionHitTest.Control;
            }

            // For FormSelectionControl, points in the left or top bands count as the body, so
            // those edges and corners never yield a sizing zone.
            if (this is FormSelectionControl)
            {
                if (point.X <= leftCorner ||
                    point.Y <= topCorner)
                {
                    return SelectionHitTest.Control;
                }
            }

            if (point.Y <= topEdge)  // TopGroup
            {
                if (point.X <= leftCorner)
                {
                    return SelectionHitTest.SizeTopLeft;
                }
                if (point.X >= rightCorner)
                {
                    return SelectionHitTest.SizeTopRight;
                }
                return SelectionHitTest.SizeTop;
            }
            if (point.Y >= bottomEdge)  // BottomGroup
            {
                if (point.X <= leftCorner)
                {
                    return SelectionHitTest.SizeBottomLeft;
                }
                if (point.X >= rightCorner)
                {
                    return SelectionHitTest.SizeBottomRight;
                }
                return SelectionHitTest.SizeBottom;
            }
            if (point.X <= leftEdge)  // LeftGroup
            {
                if (point.Y <= topCorner)
                {
                    return SelectionHitTest.SizeTopLeft;
                }
                if (point.Y >= bottomCorner)
                {
                    return SelectionHitTest.SizeBottomLeft;
                }
                return SelectionHitTest.SizeLeft;
            }
            if (point.X >= rightEdge)  // RightGroup
            {
                if (point.Y <= topCorner)
                {
                    return SelectionHitTest.SizeTopRight;
                }
                if (point.Y >= bottomCorner)
                {
                    return SelectionHitTest.SizeBottomRight;
                }
                return SelectionHitTest.SizeRight;
            }
            return SelectionHitTest.Control;
        }

        /// <summary>
        /// Kept in a property so the observer and its CanSize handler stay referenced for the
        /// control's lifetime.
        /// </summary>
        private PropertyObserver<SelectionViewModel> SelectionViewModelObserver { get; }

        public SelectionViewModel SelectionViewModel { get; }

        protected DesignerView Designer
        {
            // Walks up the visual tree once and caches the DesignerView found.
            get { return this.m_Designer ?? (this.m_Designer = VisualHelper.FindParent<DesignerView>(this, null)); }
        }

        /// <summary>
        /// Element whose coordinate space drag offsets and target rectangles are measured in.
        /// </summary>
        internal virtual FrameworkElement TargetParent { get; set; }

        private double DpiFactor { get; set; }

        public Point ClickPoint { get; private set; }
        public Rect OriginalRect { get; private set; }
        /// <summary>
        /// Target rectangle in TargetParent coordinates: set by SizeToTarget and updated during
        /// drags to the last rounded candidate.
        /// </summary>
        protected Rect TargetRect { get; set; }
        private DateTime ClickTime { get; set; }

        private int SnapCount { get; set; }

        /// <summary>
        /// Target area in this control's local coordinates, offset by CueSize; all drawing and hit
        /// zones are built from it.
        /// </summary>
        protected Rect SizingRect { get; set; }
        protected Rect MoveGlyphRect { get; set; }

        protected static ImageSource MoveGlyphImage
        {
            get
            {
                // Loaded once with a fallback image resource and shared by every instance.
                return SelectionControl.s_MoveGlyphImage
                       ?? (SelectionControl.s_MoveGlyphImage =
                           ResourceHelper.LoadImage("lookMoveGlyphImage", "lookUnknownImage"));
            }
        }

        /// <summary>
        /// False from press until the pointer first moves away from ClickPoint.
        /// </summary>
        private bool HasMoved { get; set; }

        protected abstract void DrawCustomGlyph(DrawingContext dc, Rect rect);

        protected Rect CustomGlyphRect { get; set; }

        protected abstract void PositionGlyphs();

        /// <summary>
        /// Runs after EndPositioning when a drag ends; derived classes can re-evaluate which
        /// element is the target's parent.
        /// </summary>
        internal virtual void UpdateTargetParent()
        {
        }

        public static Cursor MoveCursor
        {
            get
            {
                // A null result from CreateCursor is not cached, so the resource lookup repeats on
                // the next access.
                return s_MoveCursor
                       ?? (s_MoveCursor =
                           CreateCursor(
                               new Uri(
                                   "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/Move.cur")));
            }
        }

        public static Cursor ChangeParentCursor
        {
            get
            {
                return s_ChangeParentCursor
                       ?? (s_ChangeParentCursor =
                           CreateCursor(
                               new Uri(
                                   "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/ChangeParent.cur")));
            }
        }

        private static Cursor CreateCursor(Uri uri)
        {
            // A missing resource yields null instead of an exception.
            var stream = Application.GetResourceStream(uri)?.Stream;
            if (stream == null)
            {
                return null;
            }
            return new Cursor(stream);
        }
    }
}
