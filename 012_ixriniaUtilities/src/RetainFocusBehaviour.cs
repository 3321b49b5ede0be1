using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.Utilities
{
/// <summary>
/// Provides Attached <see cref="DependencyProperty"/> instances for <see cref="UIElement"/> controls
/// </summary>
public static class RetainFocusBehaviour
{
/// <summary>
/// Identifies the attached AllowFocusOnSelf dependency property.
/// </summary>
public static readonly DependencyProperty AllowFocusOnSelfProperty =
DependencyProperty.RegisterAttached(
"AllowFocusOnSelf",
typeof(bool),
typeof(RetainFocusBehaviour),
new UIPropertyMetadata(true));

/// <summary>
/// Identifies the attached IsRetainFocusEnabled dependency property.
/// </summary>
public static readonly DependencyProperty IsRetainFocusEnabledProperty =
DependencyProperty.RegisterAttached(
"IsRetainFocusEnabled",
typeof(bool),
typeof(RetainFocusBehaviour),
new UIPropertyMetadata(false, OnIsRetainFocusEnabledChanged));

/// <summary>
/// Identifies the attached RetainedFocusedElement dependency property.
/// </summary>
public static readonly DependencyProperty RetainedFocusedElementProperty =
DependencyProperty.RegisterAttached(
"RetainedFocusedElement",
typeof(UIElement),
typeof(RetainFocusBehaviour),
new UIPropertyMetadata(null));

/// <summary>
/// Identifies the attached KeyboardFocusChangedEventHandler dependency property.
/// </summary>
private static readonly DependencyProperty KeyboardFocusChangedEventHandlerProperty =
DependencyProperty.RegisterAttached(
"KeyboardFocusChangedEventHandler",
typeof(KeyboardFocusChangedEventHandler),
typeof(RetainFocusBehaviour),
new UIPropertyMetadata(null));

/// <summary>
/// Gets a value indicating whether the class has an attached keyboard focus event handler.
/// </summary>
private static bool HasAttachedKeyboardGotFocusEvent { get; set; } = false;

/// <summary>
/// Sets the focus on the active <see cref="UIElement"/> in scope.
/// </summary>
/// <param name="scope"><see cref="UIElement"/> to set the focus to.</param>
public static void SetFocusOnActiveElementInScope(UIElement scope)
{
// Reads the RetainedFocusedElement that this class keeps for scope.
IInputElement retainedFocusedElement = GetRetainedFocusedElement(scope);
if (retainedFocusedElement != null)
{
Keyboard.Focus(retainedFocusedElement);
}
else
{
// With nothing remembered, focus moves to the first element inside scope in tab order.
scope.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
}
}

/// <summary>
/// Gets the boolean value to indicate whether the <see cref="UIElement"/> can have focus on itself.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <returns>
/// A boolean value indicating whether the <see cref="UIElement"/> has focus on itself.
/// </returns>
public static bool GetAllowFocusOnSelf(UIElement element)
{
return (bool)element.GetValue(AllowFocusOnSelfProperty);
}

/// <summary>
/// Sets the boolean value to indicate whether the <see cref="UIElement"/> can have focus on itself.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <param name="value">
/// The new boolean value to apply to the target <see cref="UIElement"/>.
/// </param>
public static void SetAllowFocusOnSelf(UIElement element, bool value)
{
element.SetValue(AllowFocusOnSelfProperty, value);
}

/// <summary>
/// Gets the boolean value to indicate whether the <see cref="UIElement"/> can have retain focuses.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <returns>
/// A boolean value indicating whether the <see cref="UIElement"/> can have retain focuses.
/// </returns>
public static bool GetIsRetainFocusEnabled(UIElement element)
{
return (bool)element.GetValue(IsRetainFocusEnabledProperty);
}

/// <summary>
/// Sets the boolean value to indicate whether the <see cref="UIElement"/> can have retain focuses.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <param name="value">
/// The new boolean value to apply to the target <see cref="UIElement"/>.
/// </param>
public static void SetIsRetainFocusEnabled(UIElement element, bool value)
{
element.SetValue(IsRetainFocusEnabledProperty, value);
}

/// <summary>
/// Gets the <see cref="UIElement"/> that is the currently retained.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <returns>
/// The retained <see cref="UIElement"/>.
/// </returns>
public static UIElement GetRetainedFocusedElement(UIElement element)
{
return (UIElement)element.GetValue(RetainedFocusedElementProperty);
}

/// <summary>
/// Sets the given <see cref="UIElement"/> as the retained element.
/// </summary>
/// <param name="element">
/// The dependency object to apply the attached property membeer to.
/// </param>
/// <param name="value">
/// The new <see cref="UIElement"/> to retain.
/// </param>
public static void SetRetainedFocusedElement(UIElement element, UIElement value)
{
element.SetValue(RetainedFocusedElementProperty, value);
}

/// <summary>
/// Called when the value of the IsRetainFocusEnabled property has changed.
/// </summary>
/// <param name="depObj">
/// The <see cref="DependencyObject"/> that recieved the property change.
/// </param>
/// <param name="e">
/// Event data that contains information about the event.
/// </param>
private static void OnIsRetainFocusEnabledChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
{
// The handler is stored per element, so the same delegate instance can be removed later; a new
// lambda would not match it.
KeyboardFocusChangedEventHandler handler = (KeyboardFocusChangedEventHandler)depObj.GetValue(KeyboardFocusChangedEventHandlerProperty);
// Checking for an existing handler stops a repeated true from attaching a second one.
if ((bool)e.NewValue && handler == null)
{
// The lambda captures depObj, so focus is recorded on the element that enabled the behaviour,
// whatever the event's sender.
handler = (sender, args) => OnGotKeyboardFocus(depObj, args);
// The preview event tunnels, so this ancestor sees focus moving into a child even if the child
// handles GotKeyboardFocus.
Keyboard.AddPreviewGotKeyboardFocusHandler(depObj, handler);
depObj.SetValue(KeyboardFocusChangedEventHandlerProperty, handler);
}
else if (handler != null)
{
// Reached when the value becomes false; false with no handler attached does nothing.
Keyboard.RemovePreviewGotKeyboardFocusHandler(depObj, handler);
depObj.SetValue(KeyboardFocusChangedEventHandlerProperty, null);
}
}

/// <summary>
/// Called when the UIElement gets keyboard focus.
/// </summary>
/// <param name="dependencyObject">
/// The <see cref="DependencyObject"/> that recieved the property change.
/// </param>
/// <param name="e">
/// Event data that contains information about the event.
/// </param>
private static void OnGotKeyboardFocus(DependencyObject dependencyObject, KeyboardFocusChangedEventArgs e)
{
IInputElement elementWithFocus = e.NewFocus;
// The public setter only accepts UIElement, so this cast fails only when the property is set on
// some other DependencyObject directly.
UIElement element = (UIElement)dependencyObject;
// A visual focus target is recorded only if it is the element itself or one of its visual
// descendants; a non-visual target goes on to be stored as null below.
if (elementWithFocus is Visual && !element.IsAncestorOf((DependencyObject)elementWithFocus))
{
return;
}
if (GetIsRetainFocusEnabled(element))
{
// With AllowFocusOnSelf false, focus on the element itself keeps the child that was retained
// before.
if (element == elementWithFocus && !GetAllowFocusOnSelf(element))
{
return;
}
// A focus target that is not a UIElement, such as a ContentElement, is stored as null and clears
// the retained element.
SetRetainedFocusedElement(element, elementWithFocus as UIElement);
}
}
}
}
