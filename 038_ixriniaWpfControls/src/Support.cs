/*
 * Defines two named support levels: Deprecated and Obsolete.
 */
namespace ixrinia.WpfControls
{
  public enum Support
  {
    Deprecated,
    Obsolete
  }
}
