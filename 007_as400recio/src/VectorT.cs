/*
 * A growable list backed by a CArray whose size serves as the capacity, while elementCount_ counts
 * the leading slots in use. Adding to a full vector grows the array by capacityIncrement_, and
 * inserts and removals shift slots through CArray and adjust the count. Only setElementAt compares
 * an index with the count; the indexer and elementAt pass indices straight to CArray.
 */
namespace as400recio
{
	using System;

	public class VectorT<dataType> : Object where dataType:Object
	{

		protected int                 elementCount_;
		protected int                 capacityIncrement_;
		protected CArray<dataType>    data_ = new CArray<dataType>();

		//----------------
		//---  PUBLIC  ---
		//----------------
		public VectorT(int initialCapacity = 10, int capacityIncrement = 10)
		{
			elementCount_ = 0;
			// A zero increment is replaced by 10 so that addElement can still grow a full array.
			if (capacityIncrement == 0)
				capacityIncrement = 10;

			data_.SetSize(initialCapacity, -1);
			capacityIncrement_ = capacityIncrement;
		}

		/// <summary>
		/// Disposes every slot of the backing array, used or not, and skips nulls; it neither
		/// clears the slots nor resets the count.
		/// </summary>
		public override void Dispose()
		{
			for (int i = 0; i < data_.GetSize(); i++)
			{
				IDisposable element = (IDisposable)data_[i];
				if (element != null)
					element.Dispose();
			}
		}

		public void copyInto(CArray<dataType> anArray)
		{
			// Copies only the used slots, so anArray must hold at least size() items.
			int i = elementCount_;
			while (i-- > 0)
			{
				anArray[i] = data_.GetAt(i);
			}
		}

		public void ensureCapacity(int minCapacity)
		{
			if (minCapacity > data_.GetSize())
				data_.SetSize(minCapacity, -1);
		}

		public void setSize(int newSize)
		{
			// Resizes capacity; size() is lowered only when newSize is below elementCount_.
			data_.SetSize(newSize, -1);
			if (newSize < elementCount_)
				elementCount_ = newSize;
		}

		public int capacity()
		{
			return data_.GetSize();
		}

		public int size()
		{
			return elementCount_;
		}

		public bool isEmpty()
		{
			return (elementCount_ == 0);
		}

		public int indexOf(dataType elem)
		{
			return indexOf(elem, 0);
		}

		public int indexOf(dataType elem, int index)
		{
			for (int i = index; i < elementCount_; i++)
			{
				if (Object.Equals(elem, data_.GetAt(i)))
					return i;
			}

			return -1;

		}

		public int lastIndexOf(dataType elem)
		{
			// For an empty vector the start index is -1, so the loop never runs and -1 is
			// returned.
			return lastIndexOf(elem, elementCount_ - 1);
		}

		public int lastIndexOf(dataType elem, int index)
		{
			for (int i = index; i >= 0; i--)
			{
				if (Object.Equals(elem, data_.GetAt(i)))
					return i;
			}
			return -1;
		}

		public dataType elementAt(int index)
		{
			return data_.GetAt(index);
		}

		public dataType this[int index]
		{
			get { return data_.GetAt(index); }
			set { data_.SetAt(index, value); }
		}

		public dataType firstElement()
		{
			// An empty vector yields Object.@null cast to dataType instead of throwing.
			if (elementCount_ == 0)
				return (dataType)Object.@null;

			return data_.GetAt(0);
		}

		public dataType lastElement()
		{
			if (elementCount_ == 0)
				return (dataType)Object.@null;

			return data_.GetAt(elementCount_ - 1);
		}

		public void setElementAt(dataType obj, int index)
		{
			// Rejects indices at or past the count, so only used slots can be overwritten.
			if (index >= elementCount_)
				throw new IllegalArgumentException(index.ToString() + " >= " + elementCount_.ToString());
			data_.SetAt(index, obj);
		}

		public void removeElementAt(int index)
		{
			data_.RemoveAt(index, 1);
			elementCount_--;
		}

		public void insertElementAt(dataType obj, int index)
		{
			data_.InsertAt(index, obj, 1);
			elementCount_++;
			// When unused slots remain after the insert, the last slot is cut off; ensureCapacity
			// then enlarges the array again if the count exceeds its size.
			if (elementCount_ < capacity())
				data_.SetSize(capacity() - 1, -1);
			ensureCapacity(elementCount_);
		}

		public void removeAllElements()
		{
			data_.RemoveAll();
			elementCount_ = 0;
		}

		public void addElement(dataType obj)
		{
			// Grows only when every slot is used, e.g. 10 slots holding 10 elements become 20
			// before the 11th is stored.
			if (elementCount_ >= data_.GetSize())
				data_.SetSize(data_.GetSize() + capacityIncrement_, -1);

			data_.SetAt(elementCount_, obj);
			elementCount_++;
			ensureCapacity(elementCount_);
		}

		public bool removeElement(dataType obj)
		{
			int index = indexOf(obj);
			if (index >= 0)
			{
				removeElementAt(index);
				return true;
			}
			return false;
		}

		public VectorT<dataType> CopyFrom(VectorT<dataType> myVectorT)
		{
			// Copies the other vector's whole backing array, unused slots included, plus its
			// count; capacityIncrement_ is kept, and this is returned for chaining.
			data_.Copy(myVectorT.data_);
			elementCount_ = myVectorT.elementCount_;
			return this;
		}


	}
}
