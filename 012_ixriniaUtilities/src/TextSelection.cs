namespace ixrinia.Utilities
{
public class TextSelection
{
/// <summary>
/// SelectAll and SelectNone are shared instances with writable fields, so callers must not modify
/// them.
/// </summary>
public int Start;
public int Length;
/// <summary>
/// Gets the value that represents the whole text to be selected.
/// </summary>
public static TextSelection SelectAll = new TextSelection() { Start = -1, Length = -1 };

/// <summary>
/// Gets the value that represents to select none.
/// </summary>
public static TextSelection SelectNone = new TextSelection() { Start = 0, Length = 0 };

/// <summary>
/// Compares to each of the members of the two TextSelection objects.
/// </summary>
/// <param name="obj">
/// The target <see cref="TextSelection"/> object.
/// </param>
/// <returns>
/// A boolean value indcating whether the two text selections are equal.
/// </returns>
public override bool Equals(object obj)
{
// Equality is by value, so any (0,0) instance counts as SelectNone.
TextSelection textSelection = obj as TextSelection;
if (textSelection == null)
{
return false;
}
return textSelection.Start == Start
&& textSelection.Length == Length;
}

/// <summary>
/// Exclusive ORs each of the values to produce a value.
/// </summary>
/// <returns></returns>
public override int GetHashCode()
{
// For example (2,3) gives 1, while SelectAll and SelectNone both give 0.
return (Start ^ Length);
}
}
}
