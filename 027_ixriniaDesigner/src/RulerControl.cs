/*
 * Draws a 15-unit-thick ruler beside a target element, with ticks in pixels scaled by
 * ZoomPercentage and shifted by Offset, or in percent of the target's zoomed size. It labels major
 * ticks and draws a red dashed marker at MousePosition. Every property except TargetSize
 * re-renders on change; the Target's LayoutUpdated triggers a redraw only when the target's far
 * corner moves relative to the ruler. A right-click menu issues DesignerCommands.SetRulerUnits to
 * the parent. Snap rounds a coordinate to the nearest interval of the current units.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ixrinia.Resources;

namespace ixrinia.Designer
{
    #region RulerControl

    /// <summary>
    /// Rendering reads all settings from dependency properties; its only private state is the DPI
    /// factor and the last seen target corner.
    /// </summary>
    public class RulerControl : Control
    {
        // Methods
        public RulerControl()
        {
            // The ruler stays out of tab order but accepts mouse input, which the right-click menu
            // and the cursors need.
            IsTabStop = false;
            IsHitTestVisible = true;
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
            Loaded += OnLoaded;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            // Only the thickness across the ruler is fixed at 15; the length along the target
            // comes from the base measure.
            if (Orientation == Orientation.Horizontal)
                size.Height = 15;
            else
                size.Width = 15;
            return size;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Without a presentation source the device transform is unknown, so nothing is drawn.
            var matrix = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice;
            if (matrix == null)
                return;

            // DIPs per device pixel, e.g. at 144 DPI M11 is 1.5, giving about 0.667, so the pen
            // below is exactly one device pixel wide.
            var unitsPerDot = 1.0 / matrix.Value.M11;
            DpiFactor = unitsPerDot;

            // Half a device pixel; guidelines are placed at coord + offset so one-pixel lines land
            // on the pixel grid instead of blurring over two.
            var offset = 0.5 * DpiFactor;
            var linePen = new Pen(Brushes.Black, offset * 2);
            
            // Fill background
            dc.DrawRectangle(Background, new Pen(Background, 0), new Rect(0, 0, ActualWidth, ActualHeight));

            var extent = Extent;
            if (extent <= 0.0)
                return;

            var target = Target;
            if (target == null)
                return;

            // Calculate viewport
            var viewport = new Rect(Padding.Left, Padding.Top, ActualWidth - Padding.Left, ActualHeight - Padding.Top);
            var targetExtent = (Orientation == Orientation.Horizontal) ? ActualWidth : ActualHeight;

            var guideSet = new GuidelineSet();
            var relativePosition = target.TranslatePoint(new Point(0, 0), this);
            var translateOffset = (Orientation == Orientation.Horizontal) ? relativePosition.X : relativePosition.Y;

            // In percentage mode ticks start at 0. In pixel mode the start is the largest whole
            // interval not beyond the scrolled-off amount, e.g. Offset 250, zoom 200, Interval 10:
            // 250 × 100 / 200 = 125 → 12 whole intervals → start at −120.
            var intervalTimes = 0.0;
            if (Units == RulerUnits.Pixels)
            {
                intervalTimes = -(int)((Offset * 100.0 / ZoomPercentage) / Interval) * Interval;
            }
            // The loop has no condition: it ends only when a tick reaches the far edge or, in
            // percentage mode, after the 100 tick.
            for (var i = intervalTimes; ; i += Interval)
            {
                var intervalCoord = CalculateIntervalCoord(viewport, translateOffset, i);
                // Ticks at or before the ruler's start are skipped, but the loop keeps going until
                // a tick comes into view.
                if (intervalCoord <= 0)
                    continue;

                if (intervalCoord >= targetExtent)
                    break;

                // Tick depth is one eighth of the thickness across: 2 eighths normally, 5 on
                // MinorInterval multiples, 7 on MajorInterval multiples. With 15 units and no
                // padding that is 3.75, 9.375 and 13.125.
                var intervalLength = (Orientation == Orientation.Horizontal) ? viewport.Height / 8 : viewport.Width / 8;
                var intervalIndentation = intervalLength * 2;
                if (i % MinorInterval == 0.0)
                    intervalIndentation = intervalLength * 5;
                if (i % MajorInterval == 0.0)
                    intervalIndentation = intervalLength * 7;

                // The guideline set grows on every tick and is pushed again for each line, then
                // popped right after the draw.
                if (Orientation == Orientation.Horizontal)
                    guideSet.GuidelinesX.Add(intervalCoord + offset);
                else
                    guideSet.GuidelinesY.Add(intervalCoord + offset);
                dc.PushGuidelineSet(guideSet);
                if (Orientation == Orientation.Horizontal)
                    dc.DrawLine(linePen, new Point(intervalCoord, viewport.Bottom), new Point(intervalCoord, viewport.Bottom - intervalIndentation));
                else
                    dc.DrawLine(linePen, new Point(viewport.Right, intervalCoord), new Point(viewport.Right - intervalIndentation, intervalCoord));
                dc.Pop();

                // Labels show the raw interval value in the current culture; "px" is added only to
                // 0 in pixel mode, "%" only to 100 in percentage mode.
                if (i % MajorInterval == 0.0)
                {
                    string text = i.ToString();
                    if (Units == RulerUnits.Pixels && i == 0.0)
                        text += "px";
                    if (Units == RulerUnits.Percentage && i == 100.0)
                        text += "%";
                    var formattedText = new FormattedText(text,
                                                            System.Globalization.CultureInfo.CurrentCulture,
                                                            FlowDirection.LeftToRight,
                                                            new Typeface("Verdana"),
                                                            7,
                                                            Brushes.Black,
                                                            VisualTreeHelper.GetDpi(this).PixelsPerDip);

                    if (Orientation == Orientation.Horizontal)
                    {
                        var textOrigin = new Point(intervalCoord + 2, viewport.Top + 2);
                        dc.DrawText(formattedText, textOrigin);
                    }
                    else
                    {
                        // Rotating −90° about the origin turns the text to run upward, so placing
                        // the origin width + 3 below the tick makes the label end 3 units past it.
                        var textOrigin = new Point(viewport.Left + 1, intervalCoord + formattedText.Width + 3);
                        var textTransform = new RotateTransform(-90);
                        textTransform.CenterX = textOrigin.X;
                        textTransform.CenterY = textOrigin.Y;
                        dc.PushTransform(textTransform);
                        dc.DrawText(formattedText, textOrigin);
                        dc.Pop();
                    }

                }
                // Percentage rulers stop after drawing the 100 tick even when more room remains.
                if (Units == RulerUnits.Percentage && i >= 100.0)
                    break;
            }
            // Offset is added to both mouse coordinates before they are mapped from the target
            // into ruler space.
            var mousePoint = target.TranslatePoint(new Point(MousePosition.X + Offset, MousePosition.Y + Offset), this);
            var mouseCoordExtent = (Orientation == Orientation.Horizontal) ? mousePoint.X : mousePoint.Y;

            // The marker is drawn only while strictly inside the ruler's length, across its full
            // thickness.
            if (mouseCoordExtent > 0 && mouseCoordExtent < targetExtent)
            {
                linePen = new Pen(Brushes.Red, offset * 2);
                linePen.DashStyle = DashStyles.Dash;
                if (Orientation == Orientation.Horizontal)
                {
                    guideSet.GuidelinesX.Add(mouseCoordExtent + offset);
                    dc.PushGuidelineSet(guideSet);
                    dc.DrawLine(linePen, new Point(mouseCoordExtent, 0), new Point(mouseCoordExtent, ActualHeight));
                }
                else
                {
                    guideSet.GuidelinesY.Add(mouseCoordExtent + offset);
                    dc.PushGuidelineSet(guideSet);
                    dc.DrawLine(linePen, new Point(0, mouseCoordExtent), new Point(ActualWidth, mouseCoordExtent));
                }
                dc.Pop();
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // A new menu is built on every right-click, so the check marks always reflect the
            // current Units.
            var pixelsMenuItem = new MenuItem();
            pixelsMenuItem.Header = UIStrings.MenuPixels;
            pixelsMenuItem.IsChecked = Units == RulerUnits.Pixels;
            pixelsMenuItem.Command = DesignerCommands.SetRulerUnits;
            pixelsMenuItem.CommandParameter = RulerUnits.Pixels;
            // Commands are sent to the parent, which must be an IInputElement and is expected to
            // handle SetRulerUnits.
            pixelsMenuItem.CommandTarget = (IInputElement)this.Parent;
            var percentageMenuItem = new MenuItem();
            percentageMenuItem.Header = UIStrings.MenuPercentage;
            percentageMenuItem.IsChecked = Units == RulerUnits.Percentage;
            percentageMenuItem.Command = DesignerCommands.SetRulerUnits;
            percentageMenuItem.CommandParameter = RulerUnits.Percentage;
            percentageMenuItem.CommandTarget = (IInputElement)this.Parent;
            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(pixelsMenuItem);
            contextMenu.Items.Add(percentageMenuItem);
            ContextMenu = contextMenu;
            ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        // Methods
        private double CalculateIntervalCoord(Rect viewport, double translateOffset, double interval)
        {
            double coord;
            if (Units == RulerUnits.Pixels)
            {
                // Pixel ticks: viewport left + Offset + interval × zoom / 100. Example: interval
                // 50, zoom 150, Offset 0, left 0 → 75; with translateOffset 20 the result is 95.
                coord = Math.Round(viewport.Left + (Offset + ((interval / 100.0) * ZoomPercentage)));
            }
            else if (Orientation == Orientation.Horizontal)
            {
                // Percentage ticks ignore Offset: interval percent of the zoomed Extent from the
                // viewport edge, e.g. 25 of Extent 1200 → 300.
                coord = Math.Round(viewport.Left + ((interval * Extent) / 100.0));
            }
            else
            {
                coord = Math.Round(viewport.Top + ((interval * Extent) / 100.0));
            }

            // translateOffset is the target's position relative to the ruler, so ticks line up
            // with the target even when it is not at the ruler's origin.
            return Math.Round(coord + translateOffset);
        }

        private void OnTargetLayoutUpdated(object sender, EventArgs e)
        {
            // Stores the target's bottom-right corner in ruler coordinates; a change in size or in
            // position relative to the ruler both change it.
            var size = Target.TranslatePoint(new Point(Target.ActualWidth, Target.ActualHeight), this);
            // Redrawing only on a real change avoids re-rendering on every layout pass of the
            // target.
            if (!TargetSize.Equals(size))
            {
                TargetSize = size;
                this.InvalidateVisual();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Cursors load once per instance, or never if AddCursor was already set from outside.
            if (AddCursor == null)
            {
                // Load cursors and assign them
                var prefix = "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/";
                // Horizontal and vertical rulers use different cursor files, chosen by Orientation
                // when the ruler is loaded.
                var cursorType = (Orientation == Orientation.Horizontal) ? "GuideH" : "GuideV";
                var path = prefix + cursorType;

                var strm = System.Windows.Application.GetResourceStream(new Uri(path + "Add.cur")).Stream;
                AddCursor = new Cursor(strm);

                strm = System.Windows.Application.GetResourceStream(new Uri(path + "Remove.cur")).Stream;
                // RemoveCursor is loaded here but only AddCursor is applied; RemoveCursor is
                // public for other code to switch to.
                RemoveCursor = new Cursor(strm);
            }
            Cursor = AddCursor;
            // ForceCursor makes the ruler's cursor override cursors set on elements inside it.
            ForceCursor = true;
        }

        // Methods
        public double Snap(double coord)
        {
            // Units other than Pixels or Percentage leave 0, which is what is returned.
            var snappedValue = 0.0;
            switch (Units)
            {
                case RulerUnits.Pixels:
                    // Rounds to the nearest multiple of Interval, e.g. 37 with Interval 10: (37 +
                    // 5) / 10 = 4.2 → 4 → 40. The int cast truncates toward zero, so −37 gives
                    // −3.2 → −3 → −30.
                    snappedValue = (int)((coord + Interval / 2) / Interval) * Interval;
                    break;

                case RulerUnits.Percentage:
                    // The step is one interval's share of the zoomed Extent, e.g. Interval 10,
                    // Extent 400 → 40; coord 61: (61 + 20) / 40 = 2.025 → 2 → 80.
                    var intervalDistance = (Interval * Extent) / 100.0;
                    snappedValue = ((int)((coord + intervalDistance / 2) / intervalDistance)) * intervalDistance;
                    break;
            }
            return Math.Round(snappedValue);
        }

        /// <summary>
        /// Set during each render; no other member reads it.
        /// </summary>
        private double DpiFactor { get; set; }

        /// <summary>
        /// Holds a corner point, not a size; compared in OnTargetLayoutUpdated to detect movement
        /// or resizing.
        /// </summary>
        private Point TargetSize { get; set; }

        public Cursor AddCursor { get; set; }

        public Cursor RemoveCursor { get; set; }

        /// <summary>
        /// The target's width or height scaled by ZoomPercentage, e.g. 800 wide at 150 → 1200; 0
        /// with no target, which stops rendering early.
        /// </summary>
        public double Extent => Target != null ? ((Orientation == Orientation.Horizontal) ? Target.ActualWidth : Target.ActualHeight) / 100 * ZoomPercentage : 0.0;

        // Properties
        public FrameworkElement Target
        {
            get { return (FrameworkElement)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target",
                                                                                      typeof(FrameworkElement),
                                                                                      typeof(RulerControl),
                                                                                      new FrameworkPropertyMetadata(null,
                                                                                          System.Windows.FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                          OnTargetPropertyChanged));

        /// <summary>
        /// Subscribes the ruler to the new target's LayoutUpdated; the old target is unhooked in
        /// the branch where the new value is null.
        /// </summary>
        private static void OnTargetPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var ruler = sender as RulerControl;
                (e.NewValue as FrameworkElement).LayoutUpdated += ruler.OnTargetLayoutUpdated;
            }
            else if (e.OldValue != null)
            {
                var ruler = sender as RulerControl;
                (e.OldValue as FrameworkElement).LayoutUpdated -= ruler.OnTargetLayoutUpdated;
            }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Scroll amount in pixel mode; it also shifts the mouse marker in both modes.
        /// </summary>
        public static DependencyProperty OffsetProperty = DependencyProperty.Register("Offset",
                                                                                      typeof(double),
                                                                                      typeof(RulerControl),
                                                                                      new FrameworkPropertyMetadata(0.0, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        /// <summary>
        /// Spacing between ticks and the step for Snap; MinorInterval and MajorInterval are tested
        /// as multiples of the tick value, so they should be multiples of it to show.
        /// </summary>
        public static DependencyProperty IntervalProperty = DependencyProperty.Register("Interval",
                                                                                         typeof(double),
                                                                                         typeof(RulerControl),
                                                                                         new FrameworkPropertyMetadata(10.0, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public double MinorInterval
        {
            get { return (double)GetValue(MinorIntervalProperty); }
            set { SetValue(MinorIntervalProperty, value); }
        }

        public static DependencyProperty MinorIntervalProperty = DependencyProperty.Register("MinorInterval",
                                                                                              typeof(double),
                                                                                              typeof(RulerControl),
                                                                                              new FrameworkPropertyMetadata(50.0, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public double MajorInterval
        {
            get { return (double)GetValue(MajorIntervalProperty); }
            set { SetValue(MajorIntervalProperty, value); }
        }

        public static DependencyProperty MajorIntervalProperty = DependencyProperty.Register("MajorInterval",
                                                                                              typeof(double),
                                                                                              typeof(RulerControl),
                                                                                              new FrameworkPropertyMetadata(100.0, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
                                                                                           typeof(Orientation),
                                                                                           typeof(RulerControl),
                                                                                           new FrameworkPropertyMetadata(Orientation.Horizontal, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public RulerUnits Units
        {
            get { return (RulerUnits)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        public static DependencyProperty UnitsProperty = DependencyProperty.Register("Units",
                                                                                     typeof(RulerUnits),
                                                                                     typeof(RulerControl),
                                                                                     new FrameworkPropertyMetadata(RulerUnits.Pixels, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public Point MousePosition
        {
            get { return (Point)GetValue(MousePositionProperty); }
            set { SetValue(MousePositionProperty, value); }
        }

        public static DependencyProperty MousePositionProperty = DependencyProperty.Register("MousePosition",
                                                                                             typeof(Point),
                                                                                             typeof(RulerControl),
                                                                                             new FrameworkPropertyMetadata(new Point(0, 0), System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Zoom in percent, where 100 means no scaling; it divides into the pixel-mode start, so it
        /// must not be 0 there.
        /// </summary>
        public int ZoomPercentage
        {
            get { return (int)GetValue(ZoomPercentageProperty); }
            set { SetValue(ZoomPercentageProperty, value); }
        }

        public static DependencyProperty ZoomPercentageProperty = DependencyProperty.Register("ZoomPercentage",
                                                                                         typeof(int),
                                                                                         typeof(RulerControl),
                                                                                         new FrameworkPropertyMetadata(100, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

    }

    #endregion RulerControl
}
