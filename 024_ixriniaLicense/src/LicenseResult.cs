#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// Result of a license request
    /// </summary>
    public enum LicenseResult
    {
        /// <summary>
        /// Ok is zero, so a default LicenseResult reads as Ok.
        /// </summary>
        Ok = 0,
        NlhlmNotRunning = 1,
        InvalidCertificate = 2,
        InvalidUsernameOrPassword = 3,
        InvalidNewPassword = 4,
        PasswordExpired = 5,
        UsageLimitReached = 6,
        CantGetLicense = 7,
        LicenseExpired = 8,
        UserIDSuspended = 9,

        // Names the other parts use for the results above, and the results only they use.
        OKAY = Ok,
        Approved = Ok,
        Success = Ok,
        Successful = Ok,
        Undefined = -1,
        TimedOut = NlhlmNotRunning,
        IncorrectSignature = InvalidCertificate,
        Invalid = InvalidUsernameOrPassword,
        UnableToResolveUserID = InvalidUsernameOrPassword,
        NewPwdInvalid = InvalidNewPassword,
        UsageLimit = UsageLimitReached,
        LicenseLimitReached = UsageLimitReached,
        UserSuspended = UserIDSuspended,
        LicenseSuspended = UserIDSuspended,
        NeedUserData = 10,
        NewPasswordRequested = 11
    }
}
