namespace ixrinia.Designer
{
    /// <summary>
    /// Defines how server validates certificate.
    /// </summary>
    public enum DataLinkCertificate
    {
        /// <summary>Ignore any validation problems with the server certificate.</summary>
        Ignore = 0,
        /// <summary>Validate the certificate using local storage or an authority server.</summary>
        Validate = 1,
        /// <summary>Validate an do not recognize in dialog after local validate.</summary>
        ValidateAndAsk = 2,
    }
}
