using System;
using System.Collections.Generic;
using System.Linq;

namespace as400recio
{
    /// <summary>
    /// (C native of java/util/Vector)
    /// The Vector class implements a growable array of objects. Like an array, 
    /// it contains components that can be accessed using an integer index. 
    /// However, the size of a Vector can grow or shrink as needed to 
    /// accommodate adding and removing items after the Vector has been created.
    /// </summary>
    public class Vector : Object, IDisposable
    {
        /// <summary>
        /// Array of Cobject objects.
        /// </summary>
        protected readonly CObArray data_ = new CObArray();
        protected int elementCount_; //The number of elements currently held.
        protected int capacityIncrement_; // The amount by which the capacity of the vector is automatically incremented when its size becomes greater than its capacity.
        protected bool isPointerVector = false; //This Vector as a Pointer vector
        protected bool isObjectVector = false; //This vector is of CObject

        /// <summary>
        /// Creates an instance of the Vector object.
        /// </summary>
        /// <param name="initialCapacity">The initial capacity of the Vector</param>
        /// <param name="capacityIncrement"> The amount by which the capacity is incremented when more space is 
        /// required, if zero then 10</param>
        public Vector(int initialCapacity = 10, int capacityIncrement = 10)
        {
            elementCount_ = 0;
            // Only zero is replaced by 10; a negative increment is kept as given.
            if (capacityIncrement == 0)
                capacityIncrement = 10;
            // data_'s size is the capacity; elementCount_ separately counts the used slots from
            // index 0.
            data_.SetSize(initialCapacity, -1);
            capacityIncrement_ = capacityIncrement;
            isPointerVector = false;
            isObjectVector = false;
        }

        /// <summary>
        /// Destructor of this object
        /// </summary>
        public override void Dispose()
        {
            // Dispose empties the vector and resets the count to zero.
            removeAllElements();
        }


        /// <summary>
        /// Copies the components of this vector into the specified CObArray
        /// </summary>
        /// <param name="anArray">The CObArray into which the components get copied.</param>
        public void copyInto(CObArray anArray)
        {
            // This copies only the elementCount_ used slots, so anArray must accept indexes up to
            // size() - 1. It fills from the last index down.
            int n = elementCount_;
            while (n-- > 0)
                anArray[n] = data_.GetAt(n);
        }

        /// <summary>
        /// Increases the capacity if necessary, of this vector to ensure that it can hold at least the number 
        /// of components specified by the minimum capacity argument.
        /// </summary>
        /// <param name="minCapacity">The desired minimum capacity.</param>
        public void ensureCapacity(int minCapacity)
        {
            // Capacity only grows here; a smaller value leaves data_ unchanged.
            if (minCapacity > data_.GetSize())
            {
                data_.SetSize(minCapacity, -1);
            }
        }

        /// <summary>
        /// Sets the size of this vector.
        /// </summary>
        /// <param name="newSize">The new size</param>
        public void setSize(int newSize)
        {
            // This changes capacity(); size() is lowered only when newSize is below elementCount_.
            data_.SetSize(newSize, -1);
            if (newSize < elementCount_)
                elementCount_ = newSize;
        }

        /// <summary>
        /// Returns the current capacity of this vector.
        /// </summary>
        /// <returns></returns>
        public int capacity()
        {
            return data_.GetSize();
        }

        /// <summary>
        /// Returns the number of components in this vector.
        /// </summary>
        /// <returns></returns>
        public int size()
        {
            return elementCount_;
        }

        /// <summary>
        /// Tests if this vector has no components.
        /// </summary>
        /// <returns></returns>
        public bool isEmpty()
        {
            return elementCount_ == 0;
        }

        /// <summary>
        /// Searches for the first occurence of the given argument, testing for equality using the equals method.
        /// </summary>
        /// <param name="elem">Object to be compared</param>
        /// <returns>The index of the first occurrence of the argument in this vector; 
        /// returns -1 if the object is not found.</returns>
        public int indexOf(CObject elem)
        {
            return indexOf(elem, 0);
        }

        /// <summary>
        /// Searches for the first occurence of the given argument, beginning the search at index 
        /// and testing for equality using the equals method.
        /// </summary>
        /// <param name="elem">Object to be compared</param>
        /// <param name="index">the index to start searching from</param>
        /// <returns>The index of teh first occurrence of teh object argument in this vector at 
        /// positionindex or later in the vector; returns -1 if the object is not found.</returns>
        public int indexOf(CObject elem, int index)
        {
            for (int i = index; i < elementCount_; i++)
            {
                // Two distinct objects with equal content do not match.
                if (elem == data_.GetAt(i)) // Comparing the actual address
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the last occurrence of the specified object in this vector.
        ///  The vector is searched backwards for the object, beginning at the last element in 
        ///  the Vector.
        /// </summary>
        /// <param name="elem">Object to be compared</param>
        /// <returns>The index of the first occurrence of the argument in this vector; 
        /// returns -1 if the object is not found.</returns>
        public int lastIndexOf(CObject elem)
        {
            // On an empty vector the start index is -1, the loop never runs, and -1 is returned.
            return lastIndexOf(elem, elementCount_ - 1);
        }

        /// <summary>
        /// Returns the index of the last occurrence of the specified object in this vector. 
        /// The vector is searched backwards for the object, beginning from the specified index.
        /// </summary>
        /// <param name="elem">Object to be compared</param>
        /// <param name="index">The index to start searching backwards from.</param>
        /// <returns>The index of the first occurrence of the argument in this vector; 
        /// returns -1 if the object is not found.</returns>
        public int lastIndexOf(CObject elem, int index)
        {
            for (int i = index; i >= 0; i--)
            {
                if (elem == data_.GetAt(i)) // Comparing the actual address
                    return i;
            }
            return -1;

        }

        /// <summary>
        /// Returns the component at the specified index.
        /// </summary>
        /// <param name="index">An index into this vector.</param>
        /// <returns></returns>
        public CObject elementAt(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Gets and sets the Cobject at the given index
        /// </summary>
        public CObject this[int index]
        {
            get
            {
                // Any index below capacity() can be read, including slots past elementCount_.
                return data_.GetAt(index);
            }
            set
            {
                data_.SetAt(index, value);
            }
        }

        /// <summary>
        /// Returns the first Object in the array, if any. 
        /// </summary>
        /// <returns></returns>
        public CObject firstElement()
        {
            // On an empty vector this returns Object.@null instead of throwing.
            if (elementCount_ == 0)
                return Object.@null;
            else
                return data_.GetAt(0);
        }

        /// <summary>
        /// Returns the last Object in the array, if any. 
        /// </summary>
        /// <returns></returns>
        public CObject lastElement()
        {
            // On an empty vector this returns Object.@null instead of throwing.
            if (elementCount_ == 0)
                return Object.@null;
            else
                return data_.GetAt(elementCount_ - 1);
        }

        /// <summary>
        /// Sets the component at the specified index of this vector to be the specified object.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="index"></param>
        public void setElementAt(CObject obj, int index)
        {
            // Only slots already in use can be replaced; use addElement or insertElementAt to grow
            // the vector.
            if (index >= elementCount_)
                throw new IllegalArgumentException(Integer.toString(index) + new CString(" >= ") + Integer.toString(elementCount_));
            data_.SetAt(index, obj);
        }

        /// <summary>
        /// Removes the element at the specified index of teh vector
        /// </summary>
        /// <param name="index">The index of the element at which o remove.</param>
        public void removeElementAt(int index)
        {
            // An index at or past the count is ignored without an error.
            if (index >= elementCount_)
                return;
            data_.RemoveAt(index, 1);
            elementCount_--;
        }

        /// <summary>
        /// Inserts the specified object as a component in this vector at the specified index.
        /// </summary>
        /// <param name="obj">The component to insert.</param>
        /// <param name="index">Where in the array to insert the object.</param>
        public void insertElementAt(CObject obj, int index)
        {
            // Later elements shift up one place to make room at index.
            data_.InsertAt(index, obj, 1);
            elementCount_++;
            // Example: capacity 10 holding 3. After the insert the count is 4, and if data_ now
            // has 11 slots it is trimmed back to 10.
            if (elementCount_ < capacity())
                data_.SetSize(capacity() - 1, -1);

            ensureCapacity(elementCount_);
        }

        /// <summary>
        /// Removes all components from this vector and sets its size to zero.
        /// </summary>
        public void removeAllElements()
        {
            for (int i = 0; i < elementCount_; ++i)
            {
                if (isPointerVector == true && data_[i] != null)
                {
                    data_[i] = null;
                }
            }
            // The count is reset together with the array, so size() reports 0 afterwards.
            data_.RemoveAll();
            elementCount_ = 0;
        }

        /// <summary>
        /// Adds the specified component to the end of this vector, increasing its size by one.
        /// </summary>
        /// <param name="Obj">The (CObject) component to be added.</param>
        public void addElement(CObject Obj) // Modified to CObject- it'll consider this class as well
        {
            isObjectVector = true;
            // A full vector grows by capacityIncrement_. For example, capacity 10 with 10 elements
            // grows to 20.
            if (elementCount_ >= data_.GetSize())
                data_.SetSize(data_.GetSize() + capacityIncrement_, -1);
            data_.SetAt(elementCount_, Obj);
            elementCount_++;
            ensureCapacity(elementCount_);
        }

        /// <summary>
        /// Removes the first (lowest-indexed) occurrence of the argument from this vector.
        /// If the object is found in this vector, 
        /// </summary>
        /// <param name="obj">The component to be removed</param>
        /// <returns>True if the argument was a component of this vector, false otherwise</returns>
        public bool removeElement(CObject obj)
        {
            // Matching is by reference, so only the first slot holding this exact object is
            // removed.
            int i = indexOf(obj);
            if (i >= 0)
            {
                removeElementAt(i);
                return true;
            }
            else
                return false;
        }

    }

    internal static class VectorHelper
    {
        public static void Resize<T>(this System.Collections.Generic.List<T> list, int newSize, T value = default(T))
        {
            // Shrinking drops elements from the end. Growing appends value, and for reference
            // types every added slot holds the same object.
            if (list.Count > newSize)
            {
                list.RemoveRange(newSize, list.Count - newSize);
            }
            else if (list.Count < newSize)
            {
                for (int i = list.Count; i < newSize; ++i)
                {
                    list.Add(value);
                }
            }
        }

        public static void Swap<T>(this System.Collections.Generic.List<T> list1, System.Collections.Generic.List<T> list2)
        {
            // Contents are copied, not the list objects, so other references to either list see
            // the swapped elements. Passing the same list twice leaves it unchanged.
            System.Collections.Generic.List<T> tempList = new System.Collections.Generic.List<T>(list1);
            list1.Clear();
            list1.AddRange(list2);
            

            list2.Clear();
            list2.AddRange(tempList);

            
        }
         
        public static System.Collections.Generic.List<T> InitializedList<T>(int size, T value)
        {
            System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
            // A size of zero or less returns an empty list. For reference types all entries share
            // the one value object.
            for (int i = 1; i <= size; ++i)
            {
                list.Add(value);
            }
            return list;
        }

        public static System.Collections.Generic.List<System.Collections.Generic.List<T>> NestedList<T>(int outerSize, int innerSize)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<T>> list = new System.Collections.Generic.List<System.Collections.Generic.List<T>>();
            for (int i = 1; i <= outerSize; ++i)
            {
                // innerSize sets only the starting capacity; every inner list starts empty.
                list.Add(new System.Collections.Generic.List<T>(innerSize));
            }
            return list;
        }

        public static System.Collections.Generic.List<System.Collections.Generic.List<T>> NestedList<T>(int outerSize, int innerSize, T value)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<T>> list = new System.Collections.Generic.List<System.Collections.Generic.List<T>>();
            for (int i = 1; i <= outerSize; ++i)
            {
                // Each inner list is a separate object, but for reference types their entries all
                // share the one value.
                list.Add(InitializedList(innerSize, value));
            }
            return list;
        }

    }

}
