/*
 * Draws and keeps up a selection frame on a design canvas for one selected control. Attach adds
 * the frame to the canvas, sizes it to the target and subscribes to the target view model's
 * property changes. Detach removes that subscription and takes the frame off the canvas. Property
 * changes update visibility and layout before the base class handles them. PositionGlyphs places
 * the move glyph and any custom glyph next to the sizing rectangle.
 */
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ixrinia.Designer
{
  public class SingleSelectionControl : SelectionControl
  {
    #region Public Properties

    /// <summary>
    /// The constructor hands a SingleSelectionViewModel to the base, and this cast relies on that.
    /// </summary>
    public SingleSelectionViewModel SelectionViewModel => (SingleSelectionViewModel)base.SelectionViewModel;

    public ControlViewModelBase TargetViewModel => SelectionViewModel.TargetViewModel;

    internal virtual Control TargetControl => TargetViewModel?.Control;

    #endregion // Public Properties

    #region Constructors

    public SingleSelectionControl(SingleSelectionViewModel selection) : base(selection) { }

    #endregion // Constructors

    #region Public Members

    public override void Attach(Canvas canvas)
    {
      ControlDesigner cd = SelectionViewModel.Designer.GetControlDesigner(TargetViewModel);

      this.TargetParent = TargetControl != null ? cd.GetParent(TargetControl) : null;
      // The null-safe comparison makes a missing control count as not visible. Hidden, rather than
      // collapsed, is used in that case.
      this.Visibility = TargetControl?.IsVisible == true ? Visibility.Visible : Visibility.Hidden;
      canvas.Children.Add(this);
      // A z-index of 5 draws the frame above canvas children that have a lower index.
      this.SetValue(Panel.ZIndexProperty, 5);

      SizeToTarget();

      // Detach must remove this handler from the same TargetViewModel, so call Attach before
      // Detach.
      TargetViewModel.PropertyChanged += OnTargetPropertyChanged;
    }

    public override void Detach()
    {
      TargetViewModel.PropertyChanged -= OnTargetPropertyChanged;
      if (this.Parent is Canvas canvas)
        canvas.Children.Remove(this);
    }

    public override void SizeToTarget()
    {
      // A stale arrange is forced through a layout pass so the base class sizes the frame to the
      // target's current bounds.
      if (TargetControl != null && !TargetControl.IsArrangeValid)
        TargetControl.UpdateLayout();
      base.SizeToTarget();
    }

    #endregion // Public Members

    #region Private Members

    protected override void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Visible":
          // While hidden fields are shown, the frame ignores the target's Visible value and stays
          // as it is.
          if (!this.SelectionViewModel.Designer.ShowHiddenFields)
            this.Visibility = TargetViewModel.Visible;
          break;
        case "Left":
        case "Top":
        case "Width":
        case "Height":
          // Only size changes invalidate the arrange; position changes go straight to the base
          // handler.
          if (e.PropertyName == "Width" || e.PropertyName == "Height")
            TargetControl?.InvalidateArrange();
          break;
      }
      base.OnTargetPropertyChanged(sender, e);
    }

    protected override void DrawCustomGlyph(DrawingContext dc, Rect rect)
    {
      // Nothing is drawn when there is no control designer or it returns no glyph.
      var glyph = SelectionViewModel.Designer.GetControlDesigner(TargetViewModel)?.GetCustomGlyph(TargetViewModel);
      if (glyph != null)
        dc.DrawImage(glyph, rect);
    }

    protected override void PositionGlyphs()
    {
      // Both rectangles are cleared first, so each early return leaves no glyphs.
      this.MoveGlyphRect = Rect.Empty;
      this.CustomGlyphRect = Rect.Empty;

      if (!this.CanMove)
        return;

      if (Mode.IsSizing)
        return;

      if (this.TargetControl == null)
        return;

      FrameworkElement window = VisualHelper.FindParent<LookPresentationContainer>(TargetControl, null) ?? VisualHelper.FindVisualChild<LookPresentationContainer>(this.Designer, null);
      Rect rectSizing = TranslateRect(SizingRect, this, window);

      // A target 10 units or less in either dimension gets its glyph outside the corner instead of
      // on the top edge. Example: with a 16x16 glyph and a sizing rectangle at (50,40) that is
      // 100x30, the glyph goes to (56,32).
      bool wide = rectSizing.Width <= 10 || rectSizing.Height <= 10;

      Size sizeMoveGlyph = new Size(MoveGlyphImage.Width, MoveGlyphImage.Height);
      Point ptGlyph = wide ? new Point(rectSizing.Left - 3 - sizeMoveGlyph.Width, rectSizing.Top - 3 - sizeMoveGlyph.Height) : new Point(rectSizing.Left + 6, rectSizing.Top - sizeMoveGlyph.Height / 2);
      int offsetSide = 3;

      // A glyph that would sit above y=2 moves to the bottom edge. If it is also left of x=2, it
      // moves to the right side, and offsetSide flips so the custom glyph is placed to its left.
      if (ptGlyph.Y < 2)
      {
        if (ptGlyph.X < 2)
        {
          ptGlyph = wide ? new Point(rectSizing.Right + 3, rectSizing.Bottom + 3) : new Point(rectSizing.Right - 6 - sizeMoveGlyph.Width, rectSizing.Bottom - sizeMoveGlyph.Height / 2);
          offsetSide *= -1;
        }
        else
          ptGlyph = wide ? new Point(rectSizing.Left - 3 - sizeMoveGlyph.Width, rectSizing.Bottom + 3) : new Point(rectSizing.Left + 6, rectSizing.Bottom - sizeMoveGlyph.Height / 2);
      }
      else if (ptGlyph.X < 2)
      {
        ptGlyph = wide ? new Point(rectSizing.Right + 3, rectSizing.Top - 3 - sizeMoveGlyph.Height) : new Point(rectSizing.Right - 6 - sizeMoveGlyph.Width, rectSizing.Top - sizeMoveGlyph.Height / 2);
        offsetSide *= -1;
      }

      // The glyph point is worked out in window coordinates and converted back into this control's
      // coordinates here.
      ptGlyph = window.TranslatePoint(ptGlyph, this);

      if (this.ShowGlyph)
        this.MoveGlyphRect = new Rect(ptGlyph, sizeMoveGlyph);

      var custom = SelectionViewModel.Designer.GetControlDesigner(TargetViewModel)?.GetCustomGlyph(TargetViewModel);
      if (custom != null)
      {
        if (!this.ShowGlyph)
        {
          this.CustomGlyphRect = new Rect(ptGlyph, sizeMoveGlyph);
        }
        else
        {
          // Continuing the example, the custom glyph's X becomes 56 + 3 + 16 = 75.
          ptGlyph = new Point(ptGlyph.X + offsetSide + sizeMoveGlyph.Width * Math.Sign(offsetSide), ptGlyph.Y);
          this.CustomGlyphRect = new Rect(ptGlyph, sizeMoveGlyph);
        }
      }
    }

    #endregion // Private Members
  }  // SingleSelectionControl class
}  // ixrinia.Designer namespace
