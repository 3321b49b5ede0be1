/*
 * Which product variant, client, server or both, something applies to.
 */
namespace ixrinia.Utilities
{
    public enum SupportedProduct
    {
        All,
        ClientOnly,
        ServerOnly
    }
}
