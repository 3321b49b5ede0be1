/*
 * Value kinds numbered like the Win32 REG_ type codes, with aliases, plus a single create-always
 * write option.
 */
namespace ixrinia.Utilities;

public enum RegistryType
{
    None = 0,
    String = 1,
    StringExpanded = 2,
    Binary = 3,
    Number = 4,
    REG_SZ = String,
    BINARY = Binary,
}

public enum RegistryOption
{
    CreateAlways = 0,
}
