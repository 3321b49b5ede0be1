/*
 * Declares one operation for controls that can adjust their own size.
 */
namespace ixrinia.WpfControls
{
  internal interface IWindowedControl
  {
    void AdjustSize();
  }
}
