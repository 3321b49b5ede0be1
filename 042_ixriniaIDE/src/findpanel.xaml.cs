using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// Implements a visual search-and-replace facility.
    /// </summary>
    /// <remarks>The parent container is responsible for showing and hiding this control.</remarks>
    public partial class FindPanel : Grid
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public FindPanel()
        {
            // Initialize the XAML
            InitializeComponent();

            // Adjust selecting
            txtFind.GotKeyboardFocus += OnFindGotKeyboardFocus;
        }

        #endregion
        #region Implementation

        #region OnFindGotKeyboardFocus

        /// <summary>
        /// Occurs when the textbox gains focus.
        /// </summary>
        private void OnFindGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Select all when focus comes from outside this panel
            DependencyObject oldFocus = (DependencyObject)e.OldFocus;
            // A null OldFocus means focus arrived from outside the application, which counts as
            // coming from outside the panel. Moving between controls inside the panel keeps the
            // user's partial selection.
            if (oldFocus == null || !IsAncestorOf(oldFocus))
            {
                txtFind.SelectAll();
            }
        }
        
        #endregion

        #endregion
    }
}
