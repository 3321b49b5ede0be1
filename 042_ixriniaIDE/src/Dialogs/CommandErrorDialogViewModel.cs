/*
 * Holds a description and an error message as two settable strings for a command error dialog.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE.Dialogs
{
    public class CommandErrorDialogViewModel
    {
        public string Description { get; set; }
        public string ErrorMessage { get; set; }
    }
}
