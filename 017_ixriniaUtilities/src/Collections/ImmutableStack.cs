/*
 * A persistent singly linked stack. Push wraps the current stack in a new immutable LinkNode, Pop
 * returns the node beneath it, and stacks built from Empty end at that shared sentinel, so
 * branches pushed from one stack share their common tail.
 */
namespace ixrinia.Utilities.Collections;

public abstract class ImmutableStack<T> : IImmutableStack<T>
{
    public static readonly ImmutableStack<T> Empty = new EmptyNode();

    protected ImmutableStack() {}

    /// <summary>
    /// The receiver is not changed, so older references stay valid;
    /// Empty.Push(1).Push(2).Pop().Peek() returns 1.
    /// </summary>
    public ImmutableStack<T> Push(T element) => new LinkNode(previous: this, element);
    IImmutableStack<T> IImmutableStack<T>.Push(T element) => this.Push(element);

    IImmutableStack<T> IImmutableStack<T>.Pop() => this.Pop();
    public abstract ImmutableStack<T> Pop();
    public abstract T Peek();
    public abstract bool IsEmpty { get; }

    private class EmptyNode : ImmutableStack<T>
    {
        public override ImmutableStack<T> Pop()
        {
            throw new InvalidOperationException("Stack is empty");
        }

        public override T Peek()
        {
            throw new InvalidOperationException("Stack is empty");
        }

        public override bool IsEmpty => true;
    }

    private class LinkNode : ImmutableStack<T>
    {
        readonly ImmutableStack<T> m_Previous;
        readonly T m_Element;

        public LinkNode(ImmutableStack<T> previous, T element)
        {
            m_Previous = previous;
            m_Element = element;
        }

        public override ImmutableStack<T> Pop() => m_Previous;
        public override T Peek() => m_Element;
        public override bool IsEmpty => false;
    }
}
