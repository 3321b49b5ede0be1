namespace ixrinia.Utilities
{
    using System.Windows;

    /// <summary>
    /// Wrapper class that allows us to set <see cref="Window.DialogResultProperty"/> 
    /// from a ViewModel in MVVM
    /// </summary>
    public static class DialogCloser
    {
        #region Fields

        /// <summary>
        /// The attached property (see: http://msdn.microsoft.com/en-us/library/ms749011.aspx)
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(DialogResultChanged));

        #endregion Fields

        #region Methods

        /// <summary>
        /// Internal handler for the attached property
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/>.</param>
        private static void DialogResultChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            // Only a Window reacts; on any other element the value is stored with no effect.
            if (d is Window window)
            {
                // Setting DialogResult closes a window shown with ShowDialog. The handler runs
                // only when the value changes, so assigning the same value again does nothing.
                window.DialogResult = e.NewValue as bool?;
            }
        }

        /// <summary>
        /// Sets the <see cref="DialogResultProperty"/> attached property on a target <see cref="Window"/>.
        /// </summary>
        /// <param name="target">The target <see cref="Window"/>.</param>
        /// <param name="value">If set to <c>true</c> sets the <see cref="Window"/> to a successful response; <c>false</c> sets the <see cref="Window"/> to a unsuccessful response.</param>
        public static void SetDialogResult(Window target,
                                           bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        #endregion Methods
    }
}
