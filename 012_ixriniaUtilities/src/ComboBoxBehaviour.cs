using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities.UI;

namespace ixrinia.Utilities
{
/// <summary>
/// Provides Attached <see cref="DependencyProperty"/> instances for <see cref="ComboBox"/> controls
/// </summary>
public static class ComboBoxBehaviour
{
/// <summary>
/// Identifies the attached TextSelection dependency property.
/// </summary>
public static readonly DependencyProperty TextSelectionProperty =
DependencyProperty.RegisterAttached(
"TextSelection",
typeof(TextSelection),
typeof(ComboBoxBehaviour),
new FrameworkPropertyMetadata(null,
FrameworkPropertyMetadataOptions.AffectsRender,
OnComboBoxTextSelectionChanged));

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

private static readonly Dictionary<TextSelection, TextBox> elements = new Dictionary<TextSelection, TextBox>();

/// <summary>
/// Called when the value of the <see cref="TextSelectionProperty"/> property has changed on a ComboBox.
/// </summary>
/// <param name="dependancyObject">
/// The <see cref="DependencyObject"/> that recieved the property change.
/// </param>
/// <param name="e">
/// Event data that contains information about the event.
/// </param>
private static void OnComboBoxTextSelectionChanged(DependencyObject dependancyObject, DependencyPropertyChangedEventArgs e)
{
// Only ComboBox targets are accepted; any other element throws.
ComboBox comboBox = dependancyObject as ComboBox;
if (comboBox == null)
{
throw new ArgumentNullException("dependancyObject");
}
// The inner TextBox exists only once the template is applied, so work is deferred to Loaded when
// the ComboBox is not loaded yet.
if (comboBox.IsLoaded)
{
Initialize(comboBox);
}
else
{
// This handler is never removed, so every later Loaded reapplies the current selection, and each
// change made before loading adds it once more.
comboBox.Loaded += (ComboBox_Loaded);
}
}

/// <summary>
/// Called once the ComboBox has been loaded.
/// </summary>
/// <param name="sender">The sender of the routed event.</param>
/// <param name="e">The arguments when subscribing to routed events.</param>
private static void ComboBox_Loaded(object sender, RoutedEventArgs e)
{
Initialize(sender as ComboBox);
}

/// <summary>
/// Applies the TextSelection for to the ComboBox.
/// </summary>
/// <param name="comboBox">
/// The ComboBox to apply the TextSelection for.
/// </param>
private static void Initialize(ComboBox comboBox)
{
// If the applied template contains no TextBox, this throws.
TextBox childTextBox = comboBox.FindVisualChild<TextBox>();
if (childTextBox == null)
{
throw new ArgumentNullException("dependancyObject");
}
// Reads the current value rather than the changed value, so a deferred Loaded applies the latest
// setting.
TextSelection textSelection = GetTextSelection(comboBox);
TextBoxBehaviour.ApplyTextSelection(childTextBox, textSelection);
}
}
}
