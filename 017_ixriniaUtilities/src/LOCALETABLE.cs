/*
 * Holds the first and last entries of a locale table.
 */
namespace ixrinia.Utilities;

internal struct LOCALETABLE
{
    public LOCALEENTRY pFirst;
    public LOCALEENTRY pLast;
}
