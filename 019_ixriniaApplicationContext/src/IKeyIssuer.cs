/*
 * Sends one key with modifiers, returning whether it was accepted.
 */
namespace ixrinia.ApplicationContext
{
    public interface IKeyIssuer
    {
        bool IssueKey(KeyPlusModifiers keyPlusModifiers);
    }
}
