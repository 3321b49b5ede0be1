#nullable enable

using System;

namespace ixrinia.License
{
    /// <summary>
    /// Licence changed event args
    /// </summary>
    public class LicenseChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oldLicense"></param>
        /// <param name="newLicense"></param>
        public LicenseChangedEventArgs(ILicense oldLicense,
                                       ILicense newLicense)
        {
            // When LicenseProvider raises the event, this is the NullLicense if nothing was set
            // before.
            OldLicense = oldLicense;
            // The value just assigned, passed through unchanged.
            NewLicense = newLicense;
        }

        /// <summary>
        /// Old license
        /// </summary>
        public ILicense OldLicense { get; }

        /// <summary>
        /// New license
        /// </summary>
        public ILicense NewLicense { get; }
    }
}
