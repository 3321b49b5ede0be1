using System;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Check field options as stored in the check field rules record.
    /// </summary>
    [Flags]
    public enum CheckOptionFlags : short
    {
        None                    = 0,
        UseMatchValues          = 1 << 0,
        UseTriState             = 1 << 2
    }

    /// <summary>
    /// Feature policies as stored in the policy record; a cleared bit switches the feature off.
    /// </summary>
    [Flags]
    public enum FeaturePolicyFlags
    {
        None                    = 0,
        PasswordCache           = 1 << 0,
        Clipboard               = 1 << 1,
        Connections             = 1 << 2,
        InternetAddresses       = 1 << 3
    }

    /// <summary>
    /// Choice filtering of combo fields as stored in the combo field rules record.
    /// </summary>
    [Flags]
    public enum ChoiceFilterFlags : short
    {
        None                    = 0,
        SmartChoiceFiltering    = 1 << 0,
        DateFiltering           = 1 << 1,
        NumericRange            = 1 << 2
    }
}
