using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// Shows validation errors for the bound elements under this decorator's parent as tooltips, a
    /// focus popup or a MessageBar. Errors come from an IDataValidator DataContext, or else from
    /// IDataErrorInfo, re-checked on property changes.
    /// </summary>
    public class ErrorProvider : Decorator
    {
        private object m_ItemDataContext;
        private List<ElementBinding> m_AllBindings;
        private ElementBinding m_FirstVisibleError;
        private ErrorPopup m_ErrorPopup;
        private ElementBinding m_ErrorPopupBinding;

        public static readonly DependencyProperty MessageBarProperty = DependencyProperty.Register("MessageBar", typeof(MessageBar), typeof(ErrorProvider), new FrameworkPropertyMetadata(null));

        private List<ElementBinding> AllBindings
        {
            // Built once on first use and never refreshed, so elements or bindings added to the
            // tree later are not watched.
            get => m_AllBindings ?? (m_AllBindings = EnumerateBindings());
        }

        public MessageBar MessageBar
        {
            get => (MessageBar)GetValue(MessageBarProperty);
            set => SetValue(MessageBarProperty, value);
        }

        private class ElementBinding
        {
            public FrameworkElement Element { get; set; }
            public DependencyProperty Property { get; set; }
            public Binding Binding { get; set; }
            public string Message { get; set; }
            public int ValidationRulesErrorCount { get; set; }

            /// <summary>
            /// A PasswordBox is looked up under "Password" whatever its binding path, so the error
            /// dictionary and the IDataErrorInfo indexer must use that key for it.
            /// </summary>
            public string PropertyName =>
                Element is PasswordBox
                ? "Password" // The password's binding path is set to PasswordValidationRule only when validation is performed. Because of this it won't be listed in the IDataValidator validation result so we have to change the binding path.
                : Binding.Path.Path;
        }

        /// <summary>
        /// Errors shown by the last validation pass. Each has an IsVisibleChanged handler attached
        /// until the next pass detaches it.
        /// </summary>
        private List<ElementBinding> m_PreviousErrors = new List<ElementBinding>();
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        public ErrorProvider() : base()
        {
            m_ItemDataContext = null;
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Remove events from the old DataContext
            if (e.OldValue is IDataValidator oldValidator)
            {
                // The old DataContext is unhooked before the new one is stored, so events from a
                // context no longer shown cannot redraw errors.
                WeakEventManager<IDataValidator, ValidationArgs>.RemoveHandler(oldValidator, nameof(IDataValidator.ValidationOccurred), OnValidationOccurred);
            }
            else if (e.OldValue is INotifyPropertyChanged oldSource)
            {
                PropertyChangedEventManager.RemoveHandler(oldSource, OnPropertyChanged, string.Empty);
            }

            // Stored before hooking and validating, because Validate reads this field rather than
            // DataContext.
            m_ItemDataContext = e.NewValue;

            // Register validation event if the new DataContext uses IDataValidator
            if (e.NewValue is IDataValidator newValidator)
            {
                WeakEventManager<IDataValidator, ValidationArgs>.AddHandler(newValidator, nameof(IDataValidator.ValidationOccurred), OnValidationOccurred);

                // Validate returns early until the control is loaded, so this only counts when the
                // DataContext changes after load.
                Validate();
            }
            // Register property change event if the item is an INotifyPropertyChanged
            else if (e.NewValue is INotifyPropertyChanged newSource)
            {
                PropertyChangedEventManager.AddHandler(newSource, OnPropertyChanged, string.Empty);

                Validate();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once; later validations come from DataContext and property change events.
            Loaded -= OnLoaded;
            Validate();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name reaches the reflection lookup below, which throws if two
            // properties share the name.
            if (e.PropertyName == "IsChanged")
            {
                return; // IsChanged is set to true in a lot of times that the property it's not really changed.
            }

            // Names that match no public property, such as an empty name meaning "all changed",
            // find nothing and trigger no validation.
            if (e.PropertyName == null)
            {
                return;
            }
            var propertyInfo = m_ItemDataContext.GetType().GetProperty(e.PropertyName);
            if (propertyInfo != null)
            {
                // Validate all error controls if the changed property is editable.
                // For example setting the SelectedIndex of a ComboBox does not necessarily mean that the SelectedItem has changed.
                if (propertyInfo.CanWrite)
                {
                    Validate();
                }
                // For read-only properties, only the ones that implement IEnumerable are validated.
                else if (propertyInfo.PropertyType.GetInterfaces().Any(typeof(IEnumerable).Equals))
                {
                    Validate();
                }
            }
        }

        private void OnValidationOccurred(object sender, ValidationArgs args)
        {
            Validate(args.Errors);
        }

        private void OnErrorElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the errors are being reshown too early then VisualTreeHelper.GetParent(this) becomes null.
            // Until we find a better solution we will delay validation to the next dispatcher operation.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                // Only the first matching previous error is updated for the sender.
                foreach (var error in m_PreviousErrors)
                {
                    if (sender == error.Element)
                    {
                        // Showing again marks the binding invalid, because hiding cleared it.
                        if ((bool)e.NewValue)
                        {
                            ShowError(error, markInvalid: true);
                        }
                        else
                        {
                            HideError(error, clearInvalid: true);
                        }
                        break;
                    }
                }
            }));
        }

        private void OnErrorElementIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the errors are being reshown too early then VisualTreeHelper.GetParent(this) becomes null.
            // Until we find a better solution we will delay validation to the next dispatcher operation.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(HideErrorPopup));
        }

        public bool Validate()
        {
            // Check that this element is fully initialized before doing validation.
            // The IsInitialized field is set to false when it begins initializing
            // and to true when its fully initialized. This is unfortunately not 
            // the state were using to identify if a FrameworkElement is completely 
            // loaded so IsInitialized cannot be used in this case but it's better
            // to check something than nothing at all which we did before.
            if (!IsLoaded)
            {
                return true;
            }

            // Custom error information using the IDataValidator interface
            if (m_ItemDataContext is IDataValidator validator)
            {
                // An IDataValidator's own error set takes priority over IDataErrorInfo.
                return Validate(validator.Errors);
            }

            // Traditional error information using the IDataErrorInfo interface
            if (m_ItemDataContext is IDataErrorInfo)
            {
                // Get the validation errors that have not been discovered before.
                var newErrors = new List<ElementBinding>();

                foreach (var elementBinding in AllBindings)
                {
                    string propertyName = elementBinding.PropertyName;
                    string errorMessage = ((IDataErrorInfo)m_ItemDataContext)[propertyName];

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        // Keeps only the first error per element; bindings are visited in tree and
                        // reflection order, so that order decides which message wins when one
                        // element has several bound properties with errors.
                        var existingError = newErrors
                            .Where(error => error.Element == elementBinding.Element)
                            .SingleOrDefault();

                        if (existingError == null)
                        {
                            elementBinding.Message = errorMessage;
                            newErrors.Add(elementBinding);
                        }
                    }
                }

                UpdateBindingsWithErrors(newErrors);

                return newErrors.Count == 0;
            }

            // If the DataContext doesn't implement any supported error provider interface
            // we do a simple always-valid validation.
            return true;
        }

        public bool Validate(IDictionary<string, string> validationErrors)
        {
            if (!IsLoaded)
            {
                return true;
            }

            // Get the validation errors that have not been discovered before.
            var newErrors = new List<ElementBinding>();
            foreach (var elementBinding in AllBindings)
            {
                // A missing key leaves errorMessage null, which counts as valid.
                validationErrors.TryGetValue(elementBinding.PropertyName, out string errorMessage);

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    var existingError = newErrors
                        .Where(error => error.Element == elementBinding.Element)
                        .SingleOrDefault();

                    if (existingError == null)
                    {
                        elementBinding.Message = errorMessage;
                        newErrors.Add(elementBinding);
                    }
                }
            }

            UpdateBindingsWithErrors(newErrors);

            return newErrors.Count == 0;
        }

        private void UpdateBindingsWithErrors(List<ElementBinding> newErrors)
        {
            // Reset the message for the first error element and update it on each pass while element still valid.
            m_FirstVisibleError = null;

            // Old errors are hidden before new ones are shown. An element still in error keeps its
            // binding, is not hidden, and is marked again with the new message.
            HideOldErrors(newErrors);
            ShowNewErrors(newErrors);

            // The list is replaced, not merged, so an error that is gone now is dropped here after
            // HideOldErrors cleared it.
            m_PreviousErrors = newErrors;

            UpdateMessageBar(newErrors);
        }

        public FrameworkElement GetFirstInvalidElement()
        {
            return m_FirstVisibleError?.Element;
        }

        private List<ElementBinding> EnumerateBindings()
        {
            // Get all bindings
            var bindings = new List<ElementBinding>();

            // Searches from Parent, not this decorator, so siblings of the decorator inside the
            // same parent are included.
            FindBindingsRecursively(Parent,
                (element, binding, dp) => {
                    EnumerateBinding(bindings, element, binding, dp);
                });

            return bindings;
        }

        private void EnumerateBinding(List<ElementBinding> bindings, FrameworkElement element, Binding binding, DependencyProperty dp)
        {
            // Bindings without a path cannot be matched to a property name and are skipped.
            if (binding.Path == null)
            {
                return; // If the path is not set, we will do nothing.
            }

            var elementBinding = new ElementBinding() {
                Element = element,
                Property = dp,
                Binding = binding
            };

            AddValidationRulesHandler(elementBinding);

            bindings.Add(elementBinding);
        }

        private void AddValidationRulesHandler(ElementBinding elementBinding)
        {
            // Only bindings with their own ValidationRules get the handler, so rule errors show
            // without waiting for a Validate call.
            if (elementBinding.Binding.ValidationRules.Count == 0)
            {
                return;
            }

            // Needed to support complex ValidationRule such as CustomValidationRule.
            Validation.AddErrorHandler(elementBinding.Element, (sender, args) => {
                if (args.Action == ValidationErrorEventAction.Added)
                {
                    elementBinding.Message = args.Error.ErrorContent.ToString();
                    elementBinding.ValidationRulesErrorCount++;
                    ShowError(elementBinding, markInvalid: false);
                }
                else
                {
                    elementBinding.ValidationRulesErrorCount--;
                    if (elementBinding.ValidationRulesErrorCount <= 0)
                    {
                        HideError(elementBinding, clearInvalid: false);
                    }
                }
            });
        }

        /// <summary>
        /// Iterate all fields and properties, and when certain elements are found with bindings call the specified callback.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            // Iterate through all members of the element and try to get the value if the member is a dependency property.
            // Search the DependencyProperty fields and properties directly, these are normally in the normal element types.
            foreach (var inputElement in element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                // Only process dependency properties that are readable.
                DependencyProperty dp = null;
                if (inputElement.MemberType == MemberTypes.Field)
                {
                    var fi = (FieldInfo)inputElement; // Don't use generic member info on FieldInfo because it doen't contain the FieldType property! :(
                    if (typeof(DependencyProperty).IsAssignableFrom(fi.FieldType))
                    {
                        dp = (DependencyProperty)fi.GetValue(element);
                    }
                }
                else if (inputElement.MemberType == MemberTypes.Property)
                {
                    var pi = (PropertyInfo)inputElement;
                    if (typeof(DependencyProperty).IsAssignableFrom(pi.PropertyType))
                    {
                        dp = (DependencyProperty)pi.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    Binding binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        // Element must be a FrameworkElement so properties like DataContext and Focusable can be used (if either of those isn't set the default value is used).
                        if (element is FrameworkElement frameworkElement && frameworkElement.Focusable && !(element is ListBoxItem))
                        {
                            if (!(element is TextBox textBox && textBox.IsReadOnly) &&
                                !(dp.Name == nameof(UIElement.IsEnabled) || dp.Name == nameof(FrameworkElement.HorizontalAlignment) || dp.Name == nameof(FrameworkElement.VerticalAlignment)) &&
                                ((FrameworkElement)element).DataContext == DataContext)
                            {
                                callbackDelegate((FrameworkElement)element, binding, dp);
                            }
                        }
                    }
                }
            }

            // We do not want to recursively look through contentelements such as Run and LineBreak, those would cause errors.
            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                var numVisualChildren = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < numVisualChildren; i++)
                {
                    DependencyObject dependencyObjectChild = VisualTreeHelper.GetChild(element, i);
                    FindBindingsRecursively(dependencyObjectChild, callbackDelegate);
                }
            }
        }

        private void ShowError(ElementBinding elementBinding, bool markInvalid = true)
        {
            if (markInvalid)
            {
                BindingExpression be = elementBinding.Element.GetBindingExpression(elementBinding.Property);
                if (be != null)
                {
                    // A ValidationError is created by hand so that Validation.HasError and the
                    // error template apply to errors that come from the data object.
                    var validationError = new ValidationError(new ExceptionValidationRule(), be, elementBinding.Message, null);
                    Validation.MarkInvalid(be, validationError);
                }
            }

            // A focused element gets the popup. Otherwise a tooltip is used, but only when there
            // is no MessageBar, because the bar shows the message instead.
            if (elementBinding.Element.IsKeyboardFocusWithin)
            {
                CreateErrorPopup(elementBinding);
            }
            else if (MessageBar == null)
            {
                elementBinding.Element.ToolTip = CreateErrorToolTip(elementBinding.Message);

                // Zero delays make the error tooltip appear at once on hover.
                ToolTipService.SetInitialShowDelay(elementBinding.Element, 0);
                ToolTipService.SetBetweenShowDelay(elementBinding.Element, 0);
            }
        }

        private void HideError(ElementBinding elementBinding, bool clearInvalid = true)
        {
            if (clearInvalid)
            {
                BindingExpression be = elementBinding.Element.GetBindingExpression(elementBinding.Property);
                if (be != null)
                {
                    Validation.ClearInvalid(be);
                }
            }

            if (MessageBar == null)
            {
                // Clears any tooltip on the element, including one set outside this class.
                elementBinding.Element.ToolTip = null;
            }
            if (m_ErrorPopupBinding == elementBinding)
            {
                HideErrorPopup();
            }
        }

        private void CreateErrorPopup(ElementBinding elementBinding)
        {
            // Clean up error message
            string message = elementBinding.Message.Trim();

            // Reuse existing popup or create a new one
            if (m_ErrorPopup == null)
            {
                m_ErrorPopup = new ErrorPopup();
            }
            else if (m_ErrorPopupBinding.Element != elementBinding.Element)
            {
                m_ErrorPopupBinding.Element.IsKeyboardFocusWithinChanged -= OnErrorElementIsKeyboardFocusWithinChanged;
            }

            // Setup the popup
            m_ErrorPopup.MinWidth = 150;
            m_ErrorPopup.MaxWidth = 500;
            m_ErrorPopup.Text = message;

            // Update placement if the element is different
            if (m_ErrorPopupBinding == null || m_ErrorPopupBinding.Element != elementBinding.Element)
            {
                m_ErrorPopupBinding = elementBinding;

                m_ErrorPopup.Placement = PlacementMode.Bottom;
                m_ErrorPopup.PlacementTarget = elementBinding.Element;

                // Add event to know when to hide
                elementBinding.Element.IsKeyboardFocusWithinChanged += OnErrorElementIsKeyboardFocusWithinChanged;
            }
            m_ErrorPopup.IsOpen = true;
        }

        private void HideErrorPopup()
        {
            if (m_ErrorPopup != null)
            {
                m_ErrorPopup.IsOpen = false;

                // The popup is discarded rather than reused, so the next CreateErrorPopup builds a
                // new one and attaches the handler again.
                m_ErrorPopup = null;
                m_ErrorPopupBinding = null;
            }
        }

        private ToolTip CreateErrorToolTip(string errorMessage)
        {
            // Clean up error message
            errorMessage = errorMessage.Trim();

            // Create image
            var img = new Image()
            {
                Source = ResourceHelper.LoadImage("lookErrorImage", "lookUnknownImage"),
                Stretch = Stretch.None,
                Margin = new Thickness(3, 3, 3, 3)
            };

            // Create text
            var txt = new TextBlock()
            {
                FontFamily = SystemFonts.MessageFontFamily,
                FontSize = SystemFonts.MessageFontSize,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Text = errorMessage,
                Margin = new Thickness(3, 3, 3, 3)
            };

            // Create container
            var container = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            container.Children.Add(img);
            container.Children.Add(txt);

            // Return new tooltip
            return new ToolTip() {
                UseLayoutRounding = true,
                Content = container
            };
        }

        private void UpdateMessageBar(List<ElementBinding> newErrors)
        {
            // Deferred so the message bar updates after the current validation and layout work; it
            // shows only the first error of the pass.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback((_) => {
                if (MessageBar != null)
                {
                    if (newErrors.Count > 0)
                    {
                        MessageBar.ShowError(newErrors[0].Message);
                    }
                    else
                    {
                        MessageBar.Text = null;
                    }
                }
            }), null);
        }

        private void ShowNewErrors(List<ElementBinding> newErrors)
        {
            // Show the errors that are new.
            foreach (var error in newErrors)
            {
                // Hidden elements are not shown, but keep the handler so the error appears when
                // they become visible.
                if (error.Element.IsVisible)
                {
                    ShowError(error, markInvalid: true);

                    // Set the first error element to this if not already set.
                    if (m_FirstVisibleError == null)
                    {
                        m_FirstVisibleError = error;
                    }
                }

                // Detached again in HideOldErrors on the next pass, so each element has at most
                // one of these handlers.
                error.Element.IsVisibleChanged += OnErrorElementIsVisibleChanged;
            }
        }

        private void HideOldErrors(List<ElementBinding> newErrors)
        {
            // Only clear data for controls that still exist in the new DataContext/DataErrorInfo
            // if this is done we could possibly end up showing an error before the
            // element is loaded and available causing VisualTreeHelper.GetParent to return
            // null which causes crap to happen (e.g. InvalidOperationException).
            // If clear data it should be done on the next event loop so that everything
            // is loaded before the validation is performed.

            foreach (var error in m_PreviousErrors)
            {
                error.Element.IsVisibleChanged -= OnErrorElementIsVisibleChanged;

                // Hide all the old errors that got resolved from the last time.
                if (!newErrors.Contains(error))
                {
                    HideError(error, clearInvalid: true);
                }
            }
        }
    }
}
