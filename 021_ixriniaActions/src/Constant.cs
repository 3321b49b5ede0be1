using ixrinia.Runtime;

namespace ixrinia.Actions
{
    /// <summary>
    /// The built-in constant values (BuiltinConstants) the actions compare their parameters with.
    /// </summary>
    public enum Constant
    {
        FTPUploadWait = BuiltinConstants.XFERWAIT_YES,
        HelpContents = BuiltinConstants.HELP_CONTENTS,
        HelpHelpOnHelp = BuiltinConstants.HELP_HELPONHELP,
        HelpKey = BuiltinConstants.HELP_KEY,
        HelpContextPopup = BuiltinConstants.HELP_CONTEXTPOPUP
    }
}
