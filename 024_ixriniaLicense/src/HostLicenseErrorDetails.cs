#nullable enable

using System;

namespace ixrinia.License
{
    /// <summary>
    /// Host license error details
    /// </summary>
    public struct HostLicenseErrorDetails
    {
        /// <summary>
        /// Exception
        /// </summary>
        public (string type,
            string message,
            string stack)[]? Exception
        {
            // Tuple element names are not kept at run time, so Newtonsoft.Json reads and writes
            // the keys as Item1, Item2 and Item3.
            get; set;
        }
    }
}
