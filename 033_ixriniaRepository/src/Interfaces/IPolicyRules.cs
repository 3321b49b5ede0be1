/*
 * Policy rules: a session limit, on/off switches for four features, and the stored
 * FeaturePolicyFlags value.
 */
namespace ixrinia.Repository.Interfaces
{
    public interface IPolicyRules
    {
        int MaxSessions { get; }
        bool PasswordCacheFeature { get; }
        bool ClipboardFeature { get; }
        bool ConnectionsFeature { get; }
        bool InternetAddressesFeature { get; }
        FeaturePolicyFlags FeaturePolicyFlags { get; }
    }
}
