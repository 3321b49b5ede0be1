using System;
using ixrinia.License;

namespace ixrinia.IDE
{
    /// <summary>
    /// The licence questions the IDE asks in the form it asks them: a request answered with a
    /// result, and whether a local licence is still before its trial.
    /// </summary>
    public static class LicenseExtensions
    {
        /// <summary>
        /// Requests the licence; a refused request (the licence throws) gives CantGetLicense.
        /// </summary>
        public static LicenseResult RequestResult(this ILicense license)
        {
            try
            {
                license.Request();
                return LicenseResult.Success;
            }
            catch (LicenseException)
            {
                return LicenseResult.CantGetLicense;
            }
            catch (InvalidOperationException)
            {
                return LicenseResult.CantGetLicense;
            }
        }

        /// <summary>
        /// True for a local licence that is neither registered nor has a trial requested or running.
        /// </summary>
        public static bool IsPreTrial(this ILicense license)
        {
            return !license.IsHostLicense && !license.IsRegistered && !license.IsRequested && !license.IsEvaluation;
        }
    }
}
