using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Objects
{
    /// <summary>
    /// The array of the script language: a list of values that grows when a position past its end
    /// is assigned (the gap is filled with nulls). A multi-dimensional array is an array of arrays;
    /// an Index addresses one position per dimension. Reading past the end gives null.
    /// </summary>
    public class VArray : IEnumerable<Value>
    {
        private readonly List<Value> m_Items;

        public VArray()
        {
            m_Items = new List<Value>();
        }

        public VArray(IEnumerable<Value> items)
        {
            m_Items = new List<Value>(items);
        }

        /// <summary>
        /// Copy constructor: nested arrays and records are copied too.
        /// </summary>
        public VArray(VArray array)
        {
            m_Items = array.m_Items.Select(Value.DeepCopy).ToList();
        }

        /// <summary>
        /// An array with the given number of elements in each dimension, every element a new
        /// record of the user type.
        /// </summary>
        public VArray(int[] dimensions, VRecordDefinition userType)
            : this(dimensions, 0, () => new Value(new VRecord(userType)))
        {
        }

        /// <summary>
        /// An array with the given number of elements in each dimension, every element the empty
        /// value of the type code; strings of a fixed length start as that many spaces.
        /// </summary>
        public VArray(int[] dimensions, int subType, int fixedLength)
            : this(dimensions, 0, () => fixedLength > 0 && (subType == TypeCode.NLVT_STRING || subType == TypeCode.NLVT_WSTRING)
                ? new Value(new string(' ', fixedLength))
                : new Value((ValueType)subType))
        {
        }

        private VArray(int[] dimensions, int dimension, Func<Value> createElement)
        {
            int count = dimensions != null && dimension < dimensions.Length ? Math.Max(0, dimensions[dimension]) : 0;
            m_Items = new List<Value>(count);
            for (int i = 0; i < count; i++)
            {
                m_Items.Add(dimension + 1 < dimensions.Length
                    ? new Value(new VArray(dimensions, dimension + 1, createElement))
                    : createElement());
            }
        }

        public int Count => m_Items.Count;

        public Value this[int index]
        {
            get { return index >= 0 && index < m_Items.Count ? m_Items[index] : default(Value); }
            set
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                while (m_Items.Count <= index)
                {
                    m_Items.Add(default(Value));
                }
                m_Items[index] = value;
            }
        }

        /// <summary>
        /// The element at one position per dimension. Reading through an element that is no array
        /// gives null; assigning through it replaces it with a new array.
        /// </summary>
        public Value this[Index index]
        {
            get
            {
                Value value = new Value(this);
                for (int i = 0; i < index.Count; i++)
                {
                    if (!value.IsArray)
                    {
                        return default(Value);
                    }
                    value = ((VArray)value)[index[i]];
                }
                return value;
            }
            set
            {
                VArray array = this;
                for (int i = 0; i < index.Count - 1; i++)
                {
                    if (!array[index[i]].IsArray)
                    {
                        array[index[i]] = new Value(new VArray());
                    }
                    array = (VArray)array[index[i]];
                }
                array[index[index.Count - 1]] = value;
            }
        }

        /// <summary>
        /// The highest position of the dimension (0 is the first), taken from the first element
        /// for inner dimensions; -1 when the dimension is empty or does not exist.
        /// </summary>
        public int UpperBound(int dimension)
        {
            if (dimension < 0)
            {
                return -1;
            }
            if (dimension == 0)
            {
                return Count - 1;
            }
            return Count > 0 && m_Items[0].IsArray ? ((VArray)m_Items[0]).UpperBound(dimension - 1) : -1;
        }

        public IEnumerator<Value> GetEnumerator() => m_Items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Arrays are equal when they hold equal values at every position.
        /// </summary>
        public override bool Equals(object obj)
        {
            VArray other = obj as VArray;
            return other != null && (ReferenceEquals(this, other) || m_Items.SequenceEqual(other.m_Items));
        }

        public override int GetHashCode() => m_Items.Count;
    }
}
