/*
 * A disposable object that also reports whether it has been disposed.
 */
namespace ixrinia.Utilities;

public interface IDisposed : IDisposable
{
    bool Disposed { get; }
}
