using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities
{
/// <summary>
/// Provides Attached <see cref="DependencyProperty"/> instances for <see cref="TextBox"/> controls
/// </summary>
public static class TextBoxBehaviour
{
/// <summary>
/// Identifies the attached TextSelection dependency property.
/// </summary>
public static readonly DependencyProperty TextSelectionProperty =
DependencyProperty.RegisterAttached(
"TextSelection",
typeof(TextSelection),
typeof(TextBoxBehaviour),
new FrameworkPropertyMetadata(null, OnTextBoxTextSelectionChanged));

/// <summary>
/// Sets the TextSelection for the given element.
/// </summary>
/// <param name="element">
/// The element <see cref="UIElement"/> to set the TextSelection for.
/// </param>
/// <param name="value">
/// The TextSelection to apply.
/// </param>
public static void SetTextSelection(UIElement element, TextSelection value)
{
element.SetValue(TextSelectionProperty, value);
}

/// <summary>
/// Gets the TextSelection for the given element.
/// </summary>
/// <param name="element">
/// The element <see cref="UIElement"/> to get the TextSelection for.
/// </param>
/// <returns>
/// The TextSelection for the given element.
/// </returns>
public static TextSelection GetTextSelection(UIElement element)
{
return (TextSelection)element.GetValue(TextSelectionProperty);
}

/// <summary>
/// Called when the value of the <see cref="TextSelection"/> property has changed on a TextBox.
/// </summary>
/// <param name="dependencyObject">
/// The <see cref="DependencyObject"/> that recieved the property change.
/// </param>
/// <param name="e">
/// Event data that contains information about the event.
/// </param>
private static void OnTextBoxTextSelectionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
{
TextBox textBox = dependencyObject as TextBox;
if (textBox == null)
{
throw new ArgumentNullException("dependencyObject");
}
// Any value that is not a TextSelection becomes null, which ApplyTextSelection treats as select
// none.
TextSelection textSelection = e.NewValue as TextSelection;
if (textBox.Dispatcher != null)
{
// Dispatcher.Invoke is synchronous: on the UI thread it runs inline, and from another thread it
// blocks until the selection is applied.
textBox.Dispatcher.Invoke((Action)delegate
{
ApplyTextSelection(textBox, textSelection);
});
}
}

/// <summary>
/// Applies the text selection to the control.
/// </summary>
/// <param name="textBox">The text box to be updated.</param> 
/// <param name="textSelection">The text bos text selection.</param>
public static void ApplyTextSelection(TextBox textBox, TextSelection textSelection)
{
// Null and any (0,0) value both place the caret at the end without taking focus, so caret position
// 0 cannot be requested this way.
if (textSelection == null || textSelection.Equals(TextSelection.SelectNone))
{
//select none => position cursor to the end
textBox.Select(textBox.Text.Length, 0);
return;
}
// Every other value takes keyboard focus.
textBox.Focus();
// SelectAll is (-1,-1), so it must be tested before the Length <= 0 branch, which would otherwise
// catch it.
if (TextSelection.SelectAll.Equals(textSelection))
{
textBox.SelectAll();
}
else if (textSelection.Length <= 0)
{
// Caret only. Start must lie inside the text or the caret goes to 0; for example Start 10 or Start
// 4 on a 4-character text both give 0.
if (textSelection.Start >= 0 && textSelection.Start < textBox.Text.Length)
{
textBox.CaretIndex = textSelection.Start;
}
else
{
textBox.CaretIndex = 0;
}
}
else
{
if (textSelection.Start >= 0)
{
textBox.Select(textSelection.Start, textSelection.Length);
}
}
}
}
}
