namespace ixrinia.License
{
    /// <summary>
    /// Raised when the local licence file cannot be used; ErrorCode is the licence library's error
    /// number.
    /// </summary>
    public class LocalLicenseException : LicenseException
    {
        public LocalLicenseException(string description, int errorCode)
            : base(description)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
