/*
 * Registry subkey path, written as a verbatim string so its backslashes are literal.
 */
namespace ixrinia.Utilities;

public static class RegistryKeys
{
    public const string RegistryPath = @"Software\ixrinia\newlook\11.1";
}
