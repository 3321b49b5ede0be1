namespace ixrinia.Utilities
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using ixrinia.Utilities;
    using ixrinia.Utilities.UI;

    /// <summary>
    /// Wrapper around <see cref="System.Windows.MessageBox"/> that does a better job determining
    /// which window is "active" while the program is doing something.  Allows other code to easily
    /// static/dynamic MessageBoxes to be set up for unit testing.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        #region Fields

        private Window m_OwnerWindow;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the prefix to use for captions.
        /// </summary>
        public virtual string CaptionPrefix {  get; }

        /// <summary>
        /// Get the <see cref="System.Windows.Window"/> that is determined to be active within 
        /// the owner window, falling back on the owner window if no children are active, and 
        /// if there is no owner window, falling back on <see cref="System.Windows.Application.MainWindow"/>.
        /// </summary>
        private Window ActiveWindow => OwnerWindow?.OwnedWindows.OfType<Window>().SingleOrDefault(window => window.IsActive)
                                       ?? OwnerWindow;

        /// <summary>
        /// Gets or sets the owner window for this <see cref="MessageBoxService"/>.
        /// </summary>
        public Window OwnerWindow
        {
            // This is resolved on every get, so the current main window is used until an owner is
            // assigned.
            get => m_OwnerWindow ?? Application.Current.MainWindow;
            set => m_OwnerWindow = value;
        }

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public MessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK);
        }

        /// <inheritdoc/>
        public MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            // The default icon is Exclamation and the default button is None.
            return Show(message, caption, buttons, MessageBoxImage.Exclamation);
        }

        /// <inheritdoc/>
        public MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return Show(message, caption, buttons, image, MessageBoxResult.None);
        }

        /// <inheritdoc/>
        public MessageBoxResult Show(string message,
                                     string caption,
                                     MessageBoxButton buttons,
                                     MessageBoxImage image,
                                     MessageBoxResult defaultButton)
        {
            // The prefix is joined with one space, e.g. "App" and "Error" give "App Error".
            if (!string.IsNullOrEmpty(CaptionPrefix)) { caption = $"{CaptionPrefix} {caption}"; }

            // CurrentDispatcher belongs to the calling thread, so this does not move work to
            // another thread. Callers must already own ActiveWindow. ActiveWindow is evaluated
            // twice, once for the test and once as the owner.
            return Dispatcher.CurrentDispatcher.Invoke(() => ActiveWindow != null
                                                                 ? MessageBox.Show(ActiveWindow,
                                                                                   message,
                                                                                   caption,
                                                                                   buttons,
                                                                                   image,
                                                                                   defaultButton)
                                                                 : MessageBox.Show(message,
                                                                                   caption,
                                                                                   buttons,
                                                                                   image,
                                                                                   defaultButton), DispatcherPriority.Background);
        }
        #endregion Methods
    }
}
