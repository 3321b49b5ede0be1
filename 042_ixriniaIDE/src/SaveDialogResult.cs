/*
 * The three answers of a save dialog, Don't Save, Save and Cancel; their resource keys name the
 * button content.
 */
using System;
using ixrinia.Resources;

namespace ixrinia.IDE {
    [Serializable]
    public enum SaveDialogResult {
        [EnumResourceStringKey("EnumSaveDialogResult_DontSaveButtonContent")]
        DontSave,

        [EnumResourceStringKey("EnumSaveDialogResult_SaveButtonContent")]
        Save,

        [EnumResourceStringKey("EnumSaveDialogResult_CancelButtonContent")]
        Cancel
    }
}
