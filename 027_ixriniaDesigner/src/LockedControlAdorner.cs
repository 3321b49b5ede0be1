/*
 * Overlays a lock glyph on a designer control. The image is loaded once into a static field shared
 * by every instance, falling back to the unknown image, and hit testing is off so the control
 * still gets the mouse.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
  public class LockedControlAdorner : Adorner
  {
    private static ImageSource s_LockImage;

    #region Constructors

    public LockedControlAdorner(UIElement adornedElement) : base(adornedElement)
    {
      if (s_LockImage == null)
        s_LockImage = ResourceHelper.LoadImage("lookLockedGlyphImage", "lookUnknownImage");

      IsHitTestVisible = false;
    }

    #endregion


    #region Overridden methods
    protected override void OnRender(DrawingContext drawingContext)
    {
      if (AdornedElement is FrameworkElement)
      {
        // The glyph sits one pixel up and left of the corner; targets that are not a
        // FrameworkElement get no glyph.
        Point location = new Point(-1, -1);
        Size size = new Size(s_LockImage.Width, s_LockImage.Height);
        drawingContext.DrawImage(s_LockImage, new Rect(location, size));
      }
    }

    #endregion
  }
}
