/*
 * Steps through a given array with one position index that starts at -1, so MoveNext must return
 * true before Current is read. The generic and non-generic Current both read the same slot.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class ArrayGenericEnumerator<ItemType> : IEnumerator<ItemType>, System.IDisposable, System.Collections.IEnumerator
{
    public virtual ItemType Current
    {
        get
        {
            return m_Items[m_Position];
        }
    }

    public virtual object InternalCurrent
    {
        get
        {
            return m_Items[m_Position];
        }
    }

    object System.Collections.IEnumerator.Current
    {
        get
        {
            return InternalCurrent;
        }
    }

    public ArrayGenericEnumerator(ItemType[] items)
    {
        m_Items = items;
        m_Position = -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool MoveNext()
    {
        // Increments before comparing: for a 2-item array, the first two calls move -1 to 0 and
        // then to 1 and return true; the third moves to 2 and returns false.
        return ++m_Position < m_Items.Length;
    }

    public virtual void Reset()
    {
        m_Position = -1;
    }

    private void ReleaseItems()
    {
        m_Items = null;
        m_Position = -1;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseItems();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
}
