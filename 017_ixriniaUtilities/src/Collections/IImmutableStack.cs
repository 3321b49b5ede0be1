namespace ixrinia.Utilities.Collections;

/// <summary>
/// Interface for abstract immutable stack collection.
/// Provides the minimal interface for a non-mutable stack collection.
/// See https://en.wikipedia.org/wiki/Stack_%28abstract_data_type%29
/// </summary>
public interface IImmutableStack<T>
{
    /// <summary>
    /// Push and Pop return new stacks and leave the receiver unchanged.
    /// </summary>
    IImmutableStack<T> Push(T element);
    IImmutableStack<T> Pop();
    /// <summary>
    /// Peek on an empty stack is not valid; check IsEmpty first.
    /// </summary>
    T Peek();
    bool IsEmpty { get; }
}
