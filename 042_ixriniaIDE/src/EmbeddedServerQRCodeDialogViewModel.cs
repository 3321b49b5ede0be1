namespace ixrinia.IDE
{
    /// <summary>
    /// Carries only the link the dialog turns into a QR code.
    /// </summary>
    class EmbeddedServerQRCodeDialogViewModel
    {
        /// <summary>
        /// URL of the Mobile client
        /// </summary>
        public string URL { get; set; }
    }
}
