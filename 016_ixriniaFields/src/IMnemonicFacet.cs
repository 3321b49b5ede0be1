namespace ixrinia.Fields
{
    /// <summary>
    /// Shared by menu and option buttons; Mnemonic is read-only, so only UseMnemonic is settable
    /// here.
    /// </summary>
    public interface IMnemonicFacet
    {
        /// <summary>
        /// Gets or sets the flag to indicate the use of mnemonics on the button/radio button
        /// </summary>
        bool UseMnemonic { get; set; }
        /// <summary>
        /// Char that is displayed as mnemonic
        /// </summary>
        char Mnemonic { get; }
    }
}
