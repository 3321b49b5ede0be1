/*
 * Draws a link glyph at the top-right of a field. The image is loaded once into a static field
 * shared by all instances, with the unknown image as fallback, and hit testing is off so clicks
 * reach the field.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ixrinia.Utilities.UI;


namespace ixrinia.Designer
{
  public class LinkedFieldAdorner : Adorner
  {
    private static ImageSource s_LinkImage;

    #region Constructors

    public LinkedFieldAdorner(UIElement adornedElement) : base(adornedElement)
    {
      if (s_LinkImage == null)
        s_LinkImage = ResourceHelper.LoadImage("lookLinkImage", "lookUnknownImage");

      IsHitTestVisible = false;
    }

    #endregion

    #region Overridden methods

    protected override void OnRender(DrawingContext drawingContext)
    {
      // x is the desired width minus the image width, e.g. 120 − 16 = 104, so the glyph's right
      // edge meets the element's edge.
      Point location = new Point(AdornedElement.DesiredSize.Width - s_LinkImage.Width, 0);
      Size size = new Size(s_LinkImage.Width, s_LinkImage.Height);
      drawingContext.DrawImage(s_LinkImage, new Rect(location, size));
    }

    #endregion
  }
}
