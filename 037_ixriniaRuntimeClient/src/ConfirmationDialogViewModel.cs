/*
 * Holds the fixed values a confirmation dialog shows, all set once in the constructor and
 * read-only afterwards. The shorter constructor uses the shared Cancel string for the cancel
 * button. Icons that are not supplied are loaded from resource images by name.
 */
using System.Windows;
using System.Windows.Media;
using ixrinia.Resources;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// View model for confirmation dialog.
    /// </summary>
    /// <see cref="ConfirmationDialog"/>
    public class ConfirmationDialogViewModel {
        public string Title {
            get;
        }
        public string Message {
            get;
        }
        public string ConfirmButtonContent {
            get;
        }
        public string CancelButtonContent {
            get;
        }
        public bool IsConfirmButtonDefault {
            get;
        }
        public ImageSource IconImage {
            get;
        }
        public ImageSource WindowIcon {
            get;
        }
        public string HelpUrl {
            get;
        }

        /// <summary>
        /// Passes UIStrings.Cancel as the cancel button text and leaves icons and help link unset,
        /// so the icon fallbacks and a null HelpUrl apply.
        /// </summary>
        public ConfirmationDialogViewModel(string title, string message, string confirmButtonContent, bool isConfirmButtonDefault) : this(title, message, confirmButtonContent, UIStrings.Cancel, isConfirmButtonDefault) {
        }

        public ConfirmationDialogViewModel(string title, string message, string confirmButtonContent, string cancelButtonContent, bool isConfirmButtonDefault, ImageSource iconImage = null, ImageSource windowIcon = null, string helpUrl = null) {
            Title = title;
            Message = message;
            ConfirmButtonContent = confirmButtonContent;
            CancelButtonContent = cancelButtonContent;
            IsConfirmButtonDefault = isConfirmButtonDefault;
            // A null argument is replaced by an image loaded from resources, while a supplied
            // image is kept as given.
            IconImage = iconImage ?? ResourceHelper.LoadImage("lookQuestionIcon");
            WindowIcon = windowIcon ?? ResourceHelper.LoadImage("lookDeveloperIcon");
            HelpUrl = helpUrl;
        }
    }
}
