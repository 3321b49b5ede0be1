/*
 * Declares a WPF control that takes its look from the default style keyed to its own type.
 */
using ixrinia.IDE;
using ixrinia.Objects;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
  public class FormScreenShotView : Control
  {
    public FormScreenShotView()
    {
      this.DefaultStyleKey = typeof(FormScreenShotView);
    }
  }
}
