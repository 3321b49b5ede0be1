/*
 * Code-behind for the new-solution window; apart from building its components, it only adds a
 * one-time focus shift to the name box.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.IDE.Dialogs
{
    public partial class NewSolutionDialog : Window, IModalWindowView
    {
        /// <summary>
        /// Stays true after the first location change, so later edits to the location leave focus
        /// where the user put it.
        /// </summary>
        bool m_NewSolutioNnamedChanged = false;

        public NewSolutionDialog()
        {
            InitializeComponent();

            // On the first text change in the location box, focus moves to the name box and its
            // whole text is selected for overwriting.
            newSolutionLocationTextBox.TextChanged += ((object sender, TextChangedEventArgs args) =>
            {
                if (!m_NewSolutioNnamedChanged)
                {
                    newSolutionNameTextBox.Focus();
                    newSolutionNameTextBox.SelectAll();
                    m_NewSolutioNnamedChanged = true;
                }
            });
        }
    }
}
