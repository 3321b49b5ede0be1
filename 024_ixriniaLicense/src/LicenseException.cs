#nullable enable

using ixrinia.Utilities;
using System;

namespace ixrinia.License
{
    /// <summary>
    /// License exception
    /// </summary>
    public class LicenseException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseException() :
            base(StringResource.Load(Resources.Strings.LICENSEEXPIRED))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        public LicenseException(string description) :
            base(description)
        {
        }
    }
}
