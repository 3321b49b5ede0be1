/*
 * Registry roots as the predefined Win32 HKEY handle values; all the current-user spellings alias
 * User.
 */
namespace ixrinia.Utilities;

public enum RegistrySection : ulong
{
    ClassesRoot = 0x80000000,
    User = 0x80000001,
    LocalMachine = 0x80000002,
    CurrentUser = User,
    CURRENT_USER = User,
    HKEY_CURRENT_USER = User,
}
