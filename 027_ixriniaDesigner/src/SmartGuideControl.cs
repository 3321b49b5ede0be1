/*
 * Draws design-time guide marks over a target control on a canvas: alignment lines with distance
 * labels, equal-spacing arrows, parent-edge bands and gutter lines. A caller places the control
 * with Attach, which adds it to a canvas and positions it as a narrow strip around the guide's
 * snap coordinate. From then until Detach, the strip follows changes to the target's Left, Top,
 * Width and Height. OnRender records the device scale, then picks a drawing routine by guide type
 * and edge, reading the shared SmartGuide and Target state. Guide coordinates live in the target's
 * nearest Canvas and are mapped into this control's local space before drawing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    /// <summary>
    /// One instance shows one SmartGuide for one target. Attach must come before any render, since
    /// the drawing methods dereference SmartGuide and the target's control directly.
    /// </summary>
    public class SmartGuideControl : Control
    {
        /// <summary>
        /// Size of one device pixel in device-independent units, refreshed on each render. At a
        /// device scale of 1.5 it is about 0.667, so a pen of width 2 * 0.5 * DpiFactor is exactly
        /// one physical pixel wide.
        /// </summary>
        private double DpiFactor { get; set; }

        private Color LightGuideColor = Color.FromRgb(185, 198, 212);
        /// <summary>
        /// Color used for every guide line, tick, label and band drawn here.
        /// </summary>
        private Color DarkGuideColor = Color.FromRgb(100, 149, 237);

        public SmartGuideControl()
        {
            Background = Brushes.Transparent;
            // Hit testing is off so mouse input passes through to the designer elements under the
            // guide.
            IsHitTestVisible = false;
            IsTabStop = false;
            UseLayoutRounding = true;
            // Display formatting and aliased rendering suit the small distance labels drawn at
            // pixel scale.
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.Aliased);
        }

        private SmartGuide SmartGuide { get; set; }
        private ControlViewModelBase Target { get; set; }
        /// <summary>
        /// Null while no target is attached; the drawing routines take all geometry from this
        /// visual.
        /// </summary>
        private Control TargetControl => Target?.Control;


        protected override void OnRender(DrawingContext dc)
        {
            // The device transform exists only once the control is connected to a presentation
            // source; until then nothing is drawn.
            var matrix = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;

            if (matrix == null)
                return;

            // Only the horizontal scale M11 is read, and the same factor is used for both axes.
            DpiFactor = 1 / matrix.Value.M11;

            var canvas = TargetControl.FindParent<Canvas>();

            var p1 = TargetControl.TranslatePoint(new Point(0, 0), canvas);
            var p2 = TargetControl.TranslatePoint(new Point(TargetControl.ActualWidth, TargetControl.ActualHeight), canvas);

            var targetRect = new Rect(p1, p2);

            // Ruler and unrecognized types draw nothing.
            switch (SmartGuide.Type)
            {
                case SmartGuideType.Alignment:
                    DrawAlignmentGuide(dc);
                    break;
                case SmartGuideType.EvenSpacing:
                    DrawSpacingGuide(dc);
                    break;
                case SmartGuideType.ParentEdge:
                    DrawParentEdgeGuide(dc);
                    break;
                case SmartGuideType.ParentGutter:
                    DrawParentGutterGuide(dc);
                    break;
                case SmartGuideType.Ruler:
                    break;
                default:
                    break;
            }
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only geometry changes re-size the strip; other notifications are ignored. Names are
            // compared as literal strings.
            if(e.PropertyName == "Left" || e.PropertyName == "Top" || e.PropertyName == "Width" || e.PropertyName == "Height")
                SizeToTarget();
        }

        /// <summary>
        /// The Add must come before SizeToTarget, which measures against Parent. Z-index 4 places
        /// the guide above canvas children with a lower z-index. The handler is subscribed after
        /// the first sizing and keeps the strip current from then on.
        /// </summary>
        public void Attach(Canvas canvas, SmartGuide guide, ControlViewModelBase target)
        {
            SmartGuide = guide;
            Target = target;

            canvas.Children.Add(this);
            SetValue(Canvas.ZIndexProperty, 4);

            SizeToTarget();

            Target.PropertyChanged += OnTargetPropertyChanged;
        }

        public void Detach()
        {
            // Unsubscribing first means later target changes no longer call SizeToTarget, and the
            // target's event no longer references this control.
            Target.PropertyChanged -= OnTargetPropertyChanged;
            (Parent as Canvas).Children.Remove(this);
            Target = null;
        }

        private void DrawAlignmentGuide(DrawingContext dc)
        {
           
            // Left, Right and Center align along X and so draw a vertical line; Top, Bottom and
            // Baseline draw a horizontal one.
            if (SmartGuide.Edge == SmartGuideEdge.Left || SmartGuide.Edge == SmartGuideEdge.Right || SmartGuide.Edge == SmartGuideEdge.Center)
                DrawVerticalAlignmentGuide(dc);
            else
                DrawHorizontalAlignmentGuide(dc);

        }

        /// <summary>
        /// Draws a vertical line in the 6-unit strip, ticks at y2 and y3, and, except for Center, a
        /// label with the y2–y3 distance. The strip starts 4 units left of the snap for Left and 2
        /// for Right. Local x of 3 or 2 therefore puts the line one unit left of the snap for Left
        /// and on it for Right.
        /// </summary>
        private void DrawVerticalAlignmentGuide(DrawingContext dc)
        {
            var y1 = PointFromTarget(new Point(0, SmartGuide.Coord1)).Y;
            var y2 = PointFromTarget(new Point(0, SmartGuide.Coord2)).Y;
            var y3 = PointFromTarget(new Point(0, SmartGuide.Coord3)).Y;
            var y4 = PointFromTarget(new Point(0, SmartGuide.Coord4)).Y;
            var canvas = Parent as Canvas;
            var p = TranslatePoint(new Point(0, y4), canvas);
            var x = SmartGuide.Edge == SmartGuideEdge.Left ? 3 : 2;

            // pw is half a device pixel. Adding it to each guideline lets WPF snap the line's
            // center onto a pixel center, so the one-pixel pen covers a single pixel column or
            // row.
            var pw = 0.5 * DpiFactor;

            var brush = new SolidColorBrush(DarkGuideColor);

            var pen = new Pen(brush, 2 * pw);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;

            var gs = new GuidelineSet();
            gs.GuidelinesX.Add(0 + pw);
            gs.GuidelinesX.Add(x + pw);
            gs.GuidelinesX.Add(4 + pw);
            gs.GuidelinesY.Add(y1 + pw);
            gs.GuidelinesY.Add(y2 + pw);
            gs.GuidelinesY.Add(y3 + pw);
            gs.GuidelinesY.Add(y4 + pw);

            dc.PushGuidelineSet(gs);

            // Center draws only between the two measured points; other edges span the whole y1–y4
            // range.
            if (SmartGuide.Edge == SmartGuideEdge.Center)
                dc.DrawLine(pen, new Point(x, y2), new Point(x, y3));
            else
                dc.DrawLine(pen, new Point(x, y1), new Point(x, y4));

            dc.DrawLine(pen, new Point(0, y2), new Point(4, y2));
            dc.DrawLine(pen, new Point(0, y3), new Point(4, y3));

            if (this.SmartGuide.Edge != SmartGuideEdge.Center)
            {
                // The cast truncates before the subtraction: y2 = 10 and y3 = 58.6 give (int)48.6
                // − 1 = 47.
                var distance = (int)Math.Abs(y3 - y2) - 1;

                var ft = new FormattedText(distance.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 11,
                    brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // For Left the label sits left of the strip, its right side 2 units left of x = 0;
                // otherwise it starts at x = 7. Either way it is centered vertically on y3.
                var tr = new Rect(this.SmartGuide.Edge == SmartGuideEdge.Left ? -2 - ft.Width : 7, y3 - ft.Height / 2, ft.Width, ft.Height);

                // White rounded backing with a 1-unit margin around the text, corner radius 2.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(tr.Left - 1, tr.Top - 1, tr.Width + 2, tr.Height + 2), 2, 2);
                dc.DrawText(ft, tr.TopLeft);
            }

            // Balances the single PushGuidelineSet above.
            dc.Pop();
        }

        /// <summary>
        /// Mirror of the vertical case along X, using a 10-point font. The line sits at local y 3
        /// for Top and 2 otherwise, with 4-unit ticks at x2 and x3. Baseline gets no label; Top
        /// puts it above the strip and other edges put it at y = 7, centered on x3.
        /// </summary>
        private void DrawHorizontalAlignmentGuide(DrawingContext dc)
        {
            var x1 = PointFromTarget(new Point(SmartGuide.Coord1, 0)).X;
            var x2 = PointFromTarget(new Point(SmartGuide.Coord2, 0)).X;
            var x3 = PointFromTarget(new Point(SmartGuide.Coord3, 0)).X;
            var x4 = PointFromTarget(new Point(SmartGuide.Coord4, 0)).X;
            var y = SmartGuide.Edge == SmartGuideEdge.Top ? 3 : 2;

            var pw = 0.5 * DpiFactor;

            var brush = new SolidColorBrush(DarkGuideColor);

            var pen = new Pen(brush, 2 * pw);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;

            var gs = new GuidelineSet();
            gs.GuidelinesX.Add(x1 + pw);
            gs.GuidelinesX.Add(x2 + pw);
            gs.GuidelinesX.Add(x3 + pw);
            gs.GuidelinesX.Add(x4 + pw);
            gs.GuidelinesY.Add(0 + pw);
            gs.GuidelinesY.Add(y + pw);
            gs.GuidelinesY.Add(5 + pw);

            dc.PushGuidelineSet(gs);

            dc.DrawLine(pen, new Point(x1, y), new Point(x4, y));
            dc.DrawLine(pen, new Point(x2, 0), new Point(x2, 4));
            dc.DrawLine(pen, new Point(x3, 0), new Point(x3, 4));

            if (SmartGuide.Edge != SmartGuideEdge.Baseline)
            {
                var distance = (int)Math.Abs(x3 - x2) - 1;

                var ft = new FormattedText(distance.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10,
                    brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                var tr = new Rect(x3 - ft.Width / 2, SmartGuide.Edge == SmartGuideEdge.Top ? -2 - ft.Height : 7, ft.Width, ft.Height);

                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(tr.X - 1, tr.Top - 1, tr.Width + 2, tr.Height + 2), 2, 2);

                dc.DrawText(ft, tr.TopLeft);
            }

            dc.Pop();
        }

        private void DrawSpacingGuide(DrawingContext dc)
        {
            // Here Left, Right and Center measure gaps along X, so they use the horizontal spacing
            // drawing.
            if (SmartGuide.Edge == SmartGuideEdge.Left || SmartGuide.Edge == SmartGuideEdge.Right || SmartGuide.Edge == SmartGuideEdge.Center)
                DrawHorizontalSpacingGuide(dc);
            else
                DrawVerticalSpacingGuide(dc);
        }

        /// <summary>
        /// Draws two gap markers, x1–x2 and x3–x4, on one horizontal line. Each has 14-unit-tall
        /// end bars, a connecting line and arrowheads. The marks are in the local space of a narrow
        /// strip and may extend past its Width and Height; nothing here clips them.
        /// </summary>
        private void DrawHorizontalSpacingGuide(DrawingContext dc)
        {
            var x1 = PointFromTarget(new Point(SmartGuide.Coord1, 0)).X;
            var x2 = PointFromTarget(new Point(SmartGuide.Coord2, 0)).X;
            var x3 = PointFromTarget(new Point(SmartGuide.Coord3, 0)).X;
            var x4 = PointFromTarget(new Point(SmartGuide.Coord4, 0)).X;
            // The line runs through the target's vertical middle in its canvas. For example, Top
            // 40 and height 20 give 50 before mapping.
            var y = PointFromTarget(new Point(0, (double)TargetControl.GetValue(Canvas.TopProperty) + TargetControl.ActualHeight / 2)).Y;

            var pw = 0.5 * DpiFactor;

            var pen = new Pen(new SolidColorBrush(DarkGuideColor), 2 * pw);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;

            var gs = new GuidelineSet();
            gs.GuidelinesX.Add(x1 + pw);
            gs.GuidelinesX.Add(x2 + pw);
            gs.GuidelinesX.Add(x3 + pw);
            gs.GuidelinesX.Add(x4 + pw);
            gs.GuidelinesY.Add(y + pw);
            gs.GuidelinesY.Add(y - 2 + pw);
            gs.GuidelinesY.Add(y + 2 + pw);

            dc.PushGuidelineSet(gs);

            // distance 1
            dc.DrawLine(pen, new Point(x1, y - 7), new Point(x1, y + 7));
            dc.DrawLine(pen, new Point(x2, y - 7), new Point(x2, y + 7));
            dc.DrawLine(pen, new Point(x1, y), new Point(x2, y));

            // Gaps under 10 units get no arrowheads for this first pair.
            if (Math.Abs(x2 - x1) >= 10)
            {
                // d points from x2 toward x1. With x1 = 10 and x2 = 40, d = −1, so the tip lands
                // at 11 and the wings at 13, y ± 2: an arrowhead pointing at the x1 bar. The x2
                // pair mirrors it.
                var d = x1 > x2 ? 1 : -1;
                dc.DrawLine(pen, new Point(x1 - d, y), new Point(x1 - 3 * d, y - 2));
                dc.DrawLine(pen, new Point(x1 - d, y), new Point(x1 - 3 * d, y + 2));
                dc.DrawLine(pen, new Point(x2 + d, y), new Point(x2 + 3 * d, y - 2));
                dc.DrawLine(pen, new Point(x2 + d, y), new Point(x2 + 3 * d, y + 2));
            }

            // distance 2
            dc.DrawLine(pen, new Point(x3, y - 7), new Point(x3, y + 7));
            dc.DrawLine(pen, new Point(x4, y - 7), new Point(x4, y + 7));
            dc.DrawLine(pen, new Point(x3, y), new Point(x4, y));

            if (Math.Abs(x4 - x3) >= 0)
            {
                // Same arrowhead construction for the x3–x4 gap.
                var d = x3 > x4 ? 1 : -1;
                dc.DrawLine(pen, new Point(x3 - d, y), new Point(x3 - 3 * d, y - 2));
                dc.DrawLine(pen, new Point(x3 - d, y), new Point(x3 - 3 * d, y + 2));
                dc.DrawLine(pen, new Point(x4 + d, y), new Point(x4 + 3 * d, y - 2));
                dc.DrawLine(pen, new Point(x4 + d, y), new Point(x4 + 3 * d, y + 2));
            }

            dc.Pop();
        }

        /// <summary>
        /// Vertical counterpart: a vertical line through the target's horizontal middle
        /// (Canvas.Left plus half its width), with 14-unit horizontal bars at y1 through y4.
        /// </summary>
        private void DrawVerticalSpacingGuide(DrawingContext dc)
        {
            var y1 = PointFromTarget(new Point(0, SmartGuide.Coord1)).Y;
            var y2 = PointFromTarget(new Point(0, SmartGuide.Coord2)).Y;
            var y3 = PointFromTarget(new Point(0, SmartGuide.Coord3)).Y;
            var y4 = PointFromTarget(new Point(0, SmartGuide.Coord4)).Y;
            var x = PointFromTarget(new Point((double)TargetControl.GetValue(Canvas.LeftProperty) + TargetControl.ActualWidth / 2, 0)).X;

            var pw = 0.5 * DpiFactor;

            var pen = new Pen(new SolidColorBrush(DarkGuideColor), 2 * pw);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;

            var gs = new GuidelineSet();
            gs.GuidelinesX.Add(x + pw);
            gs.GuidelinesX.Add(x - 2 + pw);
            gs.GuidelinesX.Add(x + 2 + pw);
            gs.GuidelinesY.Add(y1 + pw);
            gs.GuidelinesY.Add(y2 + pw);
            gs.GuidelinesY.Add(y3 + pw);
            gs.GuidelinesY.Add(y4 + pw);

            dc.PushGuidelineSet(gs);

            dc.DrawLine(pen, new Point(x - 7, y1), new Point(x + 7, y1));
            dc.DrawLine(pen, new Point(x - 7, y2), new Point(x + 7, y2));
            dc.DrawLine(pen, new Point(x, y1), new Point(x, y2));

            // Arrowheads for the y1–y2 gap need at least 10 units.
            if (Math.Abs(y2 - y1) >= 10)
            {
                var d = y1 > y2 ? 1 : -1;
                dc.DrawLine(pen, new Point(x, y1 - d), new Point(x - 2, y1 - 3 * d));
                dc.DrawLine(pen, new Point(x, y1 - d), new Point(x + 2, y1 - 3 * d));
                dc.DrawLine(pen, new Point(x, y2 + d), new Point(x - 2, y2 + 3 * d));
                dc.DrawLine(pen, new Point(x, y2 + d), new Point(x + 2, y2 + 3 * d));
            }

            dc.DrawLine(pen, new Point(x - 7, y3), new Point(x + 7, y3));
            dc.DrawLine(pen, new Point(x - 7, y4), new Point(x + 7, y4));
            dc.DrawLine(pen, new Point(x, y3), new Point(x, y4));

            if (Math.Abs(y4 - y3) >= 0)
            {
                var d = y3 > y4 ? 1 : -1;
                dc.DrawLine(pen, new Point(x, y3 - d), new Point(x - 2, y3 - 3 * d));
                dc.DrawLine(pen, new Point(x, y3 - d), new Point(x + 2, y3 - 3 * d));
                dc.DrawLine(pen, new Point(x, y4 + d), new Point(x - 2, y4 + 3 * d));
                dc.DrawLine(pen, new Point(x, y4 + d), new Point(x + 2, y4 + 3 * d));
            }

            dc.Pop();
        }

        /// <summary>
        /// pw is the band thickness in units, not a pen width. A 5-unit band is laid along one side
        /// of AlignRect, full color at that side and fading to transparent inward. Edge values
        /// other than the four sides draw nothing.
        /// </summary>
        private void DrawParentEdgeGuide(DrawingContext dc)
        {
            var pw = 5;
            var ap = PointFromTarget(SmartGuide.AlignRect.TopLeft);
            var bp = PointFromTarget(SmartGuide.AlignRect.BottomRight);

            // Brush points use the default relative mapping, so 0 and 1 span the filled rectangle;
            // each case sets them so the opaque stop sits on the outer side.
            var f = new LinearGradientBrush();
            f.GradientStops.Add(new GradientStop(DarkGuideColor, 0));
            f.GradientStops.Add(new GradientStop(Colors.Transparent, 1));

            switch (SmartGuide.Edge)
            {
                case SmartGuideEdge.Left:
                    f.StartPoint = new Point(0, 0);
                    f.EndPoint = new Point(1, 0);
                    dc.DrawRectangle(f, null, new Rect(ap.X, ap.Y, pw, bp.Y - ap.Y));
                    break;
                case SmartGuideEdge.Right:
                    f.StartPoint = new Point(1, 0);
                    f.EndPoint = new Point(0, 0);
                    dc.DrawRectangle(f, null, new Rect(bp.X - pw, ap.Y, pw, bp.Y - ap.Y));
                    break;
                case SmartGuideEdge.Top:
                    f.StartPoint = new Point(0, 0);
                    f.EndPoint = new Point(0, 1);
                    dc.DrawRectangle(f, null, new Rect(ap.X, ap.Y, bp.X - ap.X, pw));
                    break;
                case SmartGuideEdge.Bottom:
                    f.StartPoint = new Point(0, 1);
                    f.EndPoint = new Point(0, 0);
                    dc.DrawRectangle(f, null, new Rect(ap.X, bp.Y - pw, bp.X - ap.X, pw));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws one line from the outer edge of the nearest LookCanvas ancestor, its margin
        /// included, to the matching side of AlignRect. The line passes through the target's center
        /// on the other axis. AlignRect is translated from this LookCanvas rather than from the
        /// nearest Canvas.
        /// </summary>
        private void DrawParentGutterGuide(DrawingContext dc)
        {
            var canvas = TargetControl.FindParent<LookCanvas>();
            
            if (canvas == null)
                return;

            var pw = 0.5 * DpiFactor;

            var pen = new Pen(new SolidColorBrush(DarkGuideColor), 2 * pw);
            pen.StartLineCap = PenLineCap.Square;
            pen.EndLineCap = PenLineCap.Square;

            var targetCenter = TargetControl.TranslatePoint(new Point(TargetControl.ActualWidth / 2, TargetControl.ActualHeight / 2), this);
            // Extends the canvas bounds outward by its Margin. A margin of 8 on a 200-wide canvas
            // spans −8 to 208 in canvas units.
            var parentRect = new Rect(
                canvas.TranslatePoint(new Point(-canvas.Margin.Left, -canvas.Margin.Top), this),
                canvas.TranslatePoint(new Point(canvas.ActualWidth + canvas.Margin.Right, canvas.ActualHeight + canvas.Margin.Bottom), this));

            var gutterRect = new Rect(canvas.TranslatePoint(SmartGuide.AlignRect.TopLeft, this),
                canvas.TranslatePoint(SmartGuide.AlignRect.BottomRight, this));

            Point p1, p2;

            switch (SmartGuide.Edge)
            {
                case SmartGuideEdge.Left:
                    p1 = new Point(parentRect.Left, targetCenter.Y);
                    p2 = new Point(gutterRect.Left, targetCenter.Y);
                    break;
                case SmartGuideEdge.Right:
                    p1 = new Point(parentRect.Right, targetCenter.Y);
                    p2 = new Point(gutterRect.Right, targetCenter.Y);
                    break;
                case SmartGuideEdge.Top:
                    p1 = new Point(targetCenter.X, parentRect.Top);
                    p2 = new Point(targetCenter.X, gutterRect.Top);
                    break;
                case SmartGuideEdge.Bottom:
                    p1 = new Point(targetCenter.X, parentRect.Bottom);
                    p2 = new Point(targetCenter.X, gutterRect.Bottom);
                    break;
                default:
                    // Returning before PushGuidelineSet keeps push and pop balanced.
                    return;
            }

            var gs = new GuidelineSet();
            // Guidelines are set at p1 only: the Y guideline snaps a horizontal line, the X
            // guideline a vertical one.
            gs.GuidelinesX.Add(p1.X + pw);
            gs.GuidelinesY.Add(p1.Y + pw);

            dc.PushGuidelineSet(gs);

            dc.DrawLine(pen, p1, p2);

            dc.Pop();
        }

        /// <summary>
        /// Places this control in its parent canvas as a strip. The long axis spans Coord1 to
        /// Coord4, and the cross axis is a 6-unit band near SnapTo. It changes nothing until both
        /// guide and target are set, or when the target has no Canvas ancestor.
        /// </summary>
        private void SizeToTarget()
        {
            if (SmartGuide == null || TargetControl == null)
                return;

            // Min and max of Coord1 and Coord4 fill both axes, and the switch then overwrites the
            // cross axis. Example, with identical canvases: Coord1 = 120, Coord4 = 50, SnapTo = 30
            // and Edge Left give Left 26, Top 50, Width 6, Height 70.
            var c1 = new Point(Math.Min(SmartGuide.Coord1, SmartGuide.Coord4), Math.Min(SmartGuide.Coord1, SmartGuide.Coord4));
            var c2 = new Point(Math.Max(SmartGuide.Coord1, SmartGuide.Coord4), Math.Max(SmartGuide.Coord1, SmartGuide.Coord4));
            // SnapTo goes into both coordinates so that either axis can be read after translation.
            var targetSnap = new Point(SmartGuide.SnapTo, SmartGuide.SnapTo);

            var canvas = TargetControl.FindParent<Canvas>();

            if (canvas == null)
                return;

            var parent = Parent as Canvas;

            // Maps from the target's canvas into this control's parent canvas, which need not be
            // the same element.
            c1 = canvas.TranslatePoint(c1, parent);
            c2 = canvas.TranslatePoint(c2, parent);
            targetSnap = canvas.TranslatePoint(targetSnap, parent);

            var r = new Rect(TargetControl.TranslatePoint(new Point(0, 0), parent),
                TargetControl.TranslatePoint(new Point(TargetControl.ActualWidth, TargetControl.ActualHeight), parent));

            // The strip starts 4 units before the snap for Left, Center, Top and Baseline, and 2
            // units before it for Right and Bottom. The local offsets of 2 or 3 in the alignment
            // drawing rely on these positions.
            switch (SmartGuide.Edge)
            {
                case SmartGuideEdge.Left:
                    c1.X = targetSnap.X - 4;
                    c2.X = c1.X + 6;
                    break;
                case SmartGuideEdge.Right:
                    c1.X = targetSnap.X - 2;
                    c2.X = c1.X + 6;
                    break;
                case SmartGuideEdge.Center:
                    c1.X = targetSnap.X - 4;
                    c2.X = c1.X + 6;
                    break;
                case SmartGuideEdge.Top:
                    c1.Y = targetSnap.Y - 4;
                    c2.Y = c1.Y + 6;
                    break;
                case SmartGuideEdge.Bottom:
                    c1.Y = targetSnap.Y - 2;
                    c2.Y = c1.Y + 6;
                    break;
                case SmartGuideEdge.Baseline:
                    c1.Y = targetSnap.Y - 4;
                    c2.Y = c1.Y + 6;
                    break;
                default:
                    // Any other edge value throws, so each SmartGuideEdge member needs a case
                    // here.
                    throw new NotImplementedException();

            }
            // Rounding puts the strip's edges on whole units of the parent canvas.
            c1.X = Math.Round(c1.X);
            c1.Y = Math.Round(c1.Y);
            c2.X = Math.Round(c2.X);
            c2.Y = Math.Round(c2.Y);

            SetValue(Canvas.LeftProperty, c1.X);
            SetValue(Canvas.TopProperty, c1.Y);
            Width = c2.X - c1.X;
            Height = c2.Y - c1.Y;

            // Requests a new OnRender so the drawing reflects the new geometry.
            InvalidateVisual();
        }

        /// <summary>
        /// Maps a point from the target's nearest Canvas ancestor into this control's local
        /// coordinates. The ancestor is looked up on every call and must exist.
        /// </summary>
        private Point PointFromTarget(Point point)
        {
            var targetCanvas = TargetControl.FindParent<Canvas>();
            return targetCanvas.TranslatePoint(point, this);
        }

    }

}
