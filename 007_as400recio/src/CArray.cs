using System;

namespace as400recio
{
	/// <summary>
	/// MFC-style growable array. The indexer returns the element by reference, so an element can
	/// be assigned, or handed to a converter as a ref argument, in place. GetData returns the
	/// backing array, which holds at least GetSize() elements.
	/// </summary>
	public class CArray<T> : CObject
	{
		private T[] m_Data = new T[0];
		private int m_Size;

		public int GetSize()
		{
			return m_Size;
		}

		public int GetCount()
		{
			return m_Size;
		}

		/// <summary>
		/// Grows or shrinks to newSize. New elements are default(T); growBy is the MFC allocation
		/// step and does not change the result.
		/// </summary>
		public void SetSize(int newSize, int growBy = -1)
		{
			if (newSize < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(newSize));
			}
			if (newSize > m_Data.Length)
			{
				Array.Resize(ref m_Data, Math.Max(newSize, m_Data.Length * 2));
			}
			else if (newSize < m_Size)
			{
				Array.Clear(m_Data, newSize, m_Size - newSize);
			}
			m_Size = newSize;
		}

		public ref T this[int index]
		{
			get
			{
				CheckIndex(index);
				return ref m_Data[index];
			}
		}

		public T GetAt(int index)
		{
			CheckIndex(index);
			return m_Data[index];
		}

		public void SetAt(int index, T value)
		{
			CheckIndex(index);
			m_Data[index] = value;
		}

		public T[] GetData()
		{
			return m_Data;
		}

		public int Add(T value)
		{
			SetSize(m_Size + 1);
			m_Data[m_Size - 1] = value;
			return m_Size - 1;
		}

		public int Append(CArray<T> src)
		{
			int oldSize = m_Size;
			int count = src.m_Size;
			SetSize(m_Size + count);
			Array.Copy(src.m_Data, 0, m_Data, oldSize, count);
			return oldSize;
		}

		public void Copy(CArray<T> src)
		{
			if (ReferenceEquals(src, this))
			{
				return;
			}
			SetSize(src.m_Size);
			Array.Copy(src.m_Data, 0, m_Data, 0, src.m_Size);
		}

		/// <summary>
		/// Inserts count copies of value at index; an index past the end grows the array first.
		/// </summary>
		public void InsertAt(int index, T value, int count = 1)
		{
			if (index < 0 || count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			int oldSize = m_Size;
			if (index >= oldSize)
			{
				SetSize(index + count);
			}
			else
			{
				SetSize(oldSize + count);
				Array.Copy(m_Data, index, m_Data, index + count, oldSize - index);
			}
			for (int i = 0; i < count; i++)
			{
				m_Data[index + i] = value;
			}
		}

		public void RemoveAt(int index, int count = 1)
		{
			if (index < 0 || count < 0 || index + count > m_Size)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			Array.Copy(m_Data, index + count, m_Data, index, m_Size - index - count);
			Array.Clear(m_Data, m_Size - count, count);
			m_Size -= count;
		}

		public void RemoveAll()
		{
			SetSize(0);
		}

		private void CheckIndex(int index)
		{
			if ((uint)index >= (uint)m_Size)
			{
				throw new IndexOutOfRangeException();
			}
		}
	}
}
