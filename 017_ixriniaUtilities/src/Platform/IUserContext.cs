/*
 * Exposes the name of a user context.
 */
namespace ixrinia.Utilities.Platform;

public interface IUserContext
{
    string Name { get; }
}
