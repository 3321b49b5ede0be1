namespace ixrinia.Runtime
{
    /// <summary>
    /// Action parameter control types
    /// </summary>
    public enum ActionParameterControl : uint
    {
        /// <summary>
        /// The values match the FieldMask bits of ActionParameterFlags: Mle is 0x100 and Combo is
        /// 0x200.
        /// </summary>
        EntryField = 0,
        MultiLineEntry = 256,
        ComboBox = 512
    }
}
