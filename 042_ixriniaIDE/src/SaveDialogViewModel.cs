/*
 * Holds the choice made in a save-or-discard prompt. Each command records Save, DontSave or Cancel
 * in SaveDialogResult, which starts as Cancel, so a prompt closed without running a command reads
 * as cancelled.
 */
using System;

using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class SaveDialogViewModel
    {
        public SaveDialogResult SaveDialogResult { get; private set; }
        public DelegateCommand DontSaveCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public SaveDialogViewModel(EnabledButtons enabledButtons)
        {
            SaveDialogResult = SaveDialogResult.Cancel;

            // Save and Don't Save are enabled only when their flag is set in enabledButtons;
            // Cancel is given no enable check.
            DontSaveCommand = new DelegateCommand(
                new Action<object>((obj) => SaveDialogResult = SaveDialogResult.DontSave),
                new Func<object, bool>((obj) => enabledButtons.HasFlag(EnabledButtons.DontSave)));

            SaveCommand = new DelegateCommand(
                new Action<object>((obj) => SaveDialogResult = SaveDialogResult.Save),
                new Func<object, bool>((obj) => enabledButtons.HasFlag(EnabledButtons.Save)));

            CancelCommand = new DelegateCommand(
                new Action<object>((obj) => SaveDialogResult = SaveDialogResult.Cancel));
        }
    }
}
