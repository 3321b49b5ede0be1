/*
 * Enumerates key roles; Unknown is first, so it is the default value zero.
 */
namespace ixrinia.OpenAccess
{
    public enum KeyPurpose
    {
        Unknown,
        Help,
        PageUp,
        PageDown,
        SubfileFold,
        SubfileUnfold
    }
}
