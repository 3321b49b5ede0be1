namespace ixrinia.License
{
    using System;

    /// <summary>
    /// Flags used in the IsValid method.
    /// </summary>
    [Flags]
    public enum LicenseFlags : uint
    {
        /// <summary>
        ///  the EXPIRED.
        /// </summary>
        EXPIRED = 1,
        /// <summary>
        ///  the EVALUATION.
        /// </summary>
        EVALUATION = 2,
        /// <summary>
        ///  the REGISTERED.
        /// </summary>
        REGISTERED = 4,
        /// <summary>
        ///  the REQUESTED.
        /// </summary>
        REQUESTED = 16,
        /// <summary>
        ///  the HOST.
        /// </summary>
        HOST = 0x010000,
        /// <summary>
        ///  the CLIENT.
        /// </summary>
        CLIENT = 0x020000,
        /// <summary>
        ///  the ILOOK.
        /// </summary>
        ILOOK = 0x040000,
        /// <summary>
        ///  the LITECLIENT.
        /// </summary>
        LITECLIENT = 0x080000,
        /// <summary>
        ///  the SMARTCLIENT.
        /// </summary>
        SMARTCLIENT = 0x100000,
        /// <summary>
        ///  the SOARCHITECT.
        /// </summary>
        SOARCHITECT = 0x800000,
        /// <summary>
        ///  the DEVELOPERAPI.
        /// </summary>
        DEVELOPERAPI = 0x40000000,
        /// <summary>
        ///  the REFRESH.
        /// </summary>
        REFRESH = 0x80000000,
        /// <summary>
        /// The names ixrinia.nlhlm tests: a host licence is needed (HOST), for the lite client
        /// (LITECLIENT) or for soarchitect (SOARCHITECT).
        /// </summary>
        WORKSTATION_SECURITY_CONTROL = HOST,
        CASH_TABLE_RESERVATION = LITECLIENT,
        PLATINUM5_LICENSE = SOARCHITECT,
    }
}
