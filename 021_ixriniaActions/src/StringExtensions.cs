/*
 * Adds IsBlank to strings by wrapping the string in a Value.
 */
using ixrinia.Objects;

namespace ixrinia.Actions
{
  public static class StringExtensions
  {
    public static bool IsBlank(this string stringValue)
    {
      return new Value(stringValue).IsBlank;
    }
  }
}
