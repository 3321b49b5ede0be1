/*
 * Names the three license modes, trial, local and host, each tagged with a resource key for its
 * display text.
 */
using ixrinia.Resources;

namespace ixrinia.IDE {
    public enum LicenseMode {
        [EnumResourceStringKey("EnumLicenseMode_TrialLicense")]
        TrialLicense,

        [EnumResourceStringKey("EnumLicenseMode_LocalLicense")]
        LocalLicense,

        [EnumResourceStringKey("EnumLicenseMode_HostLicense")]
        HostLicense
    }
}
