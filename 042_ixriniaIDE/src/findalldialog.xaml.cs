using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// This is the dialog which is used to search for script and macro items and navigating
    /// to these items.
    /// </summary>
    public partial class FindAllDialog : Window, Utilities.IModelessWindowView, Utilities.IView
    {
        #region Construction

        public FindAllDialog()
        {
            // Initialize the XAML
            InitializeComponent();

            // Focus and select the find text on every show, not only the first, because the dialog
            // is modeless and may be hidden and shown again.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion
        #region Implementation

        #region SetFocusDelegate

        /// <summary>
        /// Delegates setting focus on the find box to avoid a sticky formatting issue which defocuses otherwise.
        /// </summary>
        private delegate void SetFocusDelegate();

        #endregion
        #region OnIsVisibleChanged

        /// <summary>
        /// Occurs after the visible state changes.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Focus must come before SelectAll so the selection lands in the box that now
                // holds the caret; the user can then type over the previous search at once.
                txtFind.Focus();
                txtFind.SelectAll();
            }
        }

        #endregion
        #region OnCancelClicked

        /// <summary>
        /// Occurs when the user clicks on the cancel button.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
        #region OnResultsDoubleClicked

        /// <summary>
        /// Occurs when the user double-clicks on an item in the result list.
        /// </summary>
        private void OnResultsDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click on blank space or a header leaves no selection, so nothing is opened
            // in that case.
            if (lvResults.SelectedItem != null)
            {
                // Retrieve the found location and script/macro
                var foundPosition = lvResults.SelectedItem as FindPosition;
                // The hit's Item is taken to be a Runnable; the script and macro branches below
                // both rely on that.
                var runnable = foundPosition.Item as Runtime.Runnable;

                // Retrieve the points we need to set focus properly
                var dev = Application.Current.MainWindow.DataContext as DeveloperFrameViewModel;

                // Open the script as a view and move its cursor to the selected point
                using (new Utilities.UI.WaitCursor())
                {
                    // Reuse an already open details view for this runnable so a second
                    // double-click does not open a duplicate.
                    IDetailsViewModel item = dev.DetailsPane.Find(runnable);
                    // Scripts are positioned by a character range in the editor, while macros are
                    // positioned by the whole FindPosition, so the two kinds take different paths.
                    if (runnable.IsScript)
                    {
                        if (item == null)
                        {
                            item = dev.ScriptsSelector.CreateDetailsViewModel(runnable);
                        }
                        // Add runs even when the view was found already open, so that the existing
                        // view is shown again.
                        dev.DetailsPane.Add(item);
                        var scriptItem = item as ScriptDetailsViewModel;
                        // The range spans from Offset to Offset + Length; for example, an Offset
                        // of 120 with a Length of 5 selects characters 120 to 125.
                        scriptItem.SelectedCodeRange = new ScintillaNet.Range(foundPosition.Offset, foundPosition.Offset + foundPosition.Length, null);
                    }
                    else
                    {
                        if (item == null)
                        {
                            item = dev.MacrosSelector.CreateDetailsViewModel(runnable);
                        }
                        dev.DetailsPane.Add(item);
                        var macroItem = item as MacroDetailsViewModel;
                        // The macro view receives the whole FindPosition, so the line, column and
                        // argument all travel together.
                        macroItem.FocusPosition = foundPosition;
                    }
                }
            }

            // Marking the event handled stops the double-click from going on to other handlers
            // once the item has been opened.
            e.Handled = true;
        }

        #endregion
        #region SavePosition

        private void SavePosition()
        {
        }

        #endregion

        #endregion
        #region Utilities.IModelessWindowView

        #region Closed

        /// <summary>
        /// Event used when the view is closed.
        /// </summary>
        event System.EventHandler Utilities.IModelessWindowView.Closed
        {
            // Forwards to the window's own Closed event, so the interface sees exactly the same
            // notification as Window.Closed.
            add { Closed += value; }
            remove { Closed -= value; }
        }

        #endregion
        #region Close

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void Utilities.IModelessWindowView.Close()
        {
            // Explicit interface members forward to the Window members of the same name, so code
            // holding only the interface drives the real window.
            Close();
        }

        #endregion
        #region IsVisible

        /// <summary>
        /// Gets a boolean indicating whether the view is visible or not.
        /// </summary>
        bool Utilities.IModelessWindowView.IsVisible
        {
            get { return IsVisible; }
        }
        
        #endregion

        #endregion
        #region Utilities.IView

        #region FindName

        /// <summary>
        /// Given an element name this method returns the element if found.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <returns>The element object or null if the element was not found.</returns>
        object Utilities.IView.FindName(string name)
        {
            // Looks up elements by their x:Name values in the XAML, such as txtFind and lvResults.
            return FindName(name);
        }

        #endregion
        #region DataContext

        /// <summary>
        /// Gets or sets the data context.
        /// </summary>
        object Utilities.IView.DataContext
        {
            get { return DataContext; }
            // Setting this replaces the data context that every binding in the dialog reads from.
            set { DataContext = value; }
        }
        
        #endregion
        #region Loaded

        /// <summary>
        /// Event used to notify interested parties that the view is ready for display.
        /// </summary>
        event RoutedEventHandler Utilities.IView.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }
        
        #endregion
        #region Show

        /// <summary>
        /// Shows the view.
        /// </summary>
        void Utilities.IView.Show()
        {
            Show();
        }
        
        #endregion

        #endregion
    }
}
