/*
 * Holds an ordered list of integer positions, one per dimension, and compares, hashes and converts
 * them by value. Index objects with the same positions in the same order are equal under ==,
 * Equals and GetHashCode, so an Index can act as a dictionary key. Implicit conversions let it
 * stand in for an int[] and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ixrinia.Objects
{
    public class Index
    {
        List<int> m_Indicies;
        public int Count
        {
            get
            {
                return m_Indicies.Count;
            }
        }
        public Index()
        {
            m_Indicies = new List<int>();
        }
        /// <summary>
        /// The array is copied, so later changes to it do not reach this Index. Calling with no
        /// arguments gives zero dimensions.
        /// </summary>
        public Index(params int[] a)
        {
            m_Indicies = new List<int>(a);
        }
        /// <summary>
        /// The new list is independent of x, so AddDimension on one does not change the other.
        /// </summary>
        public Index(Index x)
        {
            m_Indicies = new List<int>(x.m_Indicies);
        }
        /// <summary>
        /// The casts to object compare references, so the null checks do not call this operator
        /// again. Positions are then compared pairwise, so [1,2] equals [1,2] but not [2,1] or
        /// [1,2,0].
        /// </summary>
        public static bool operator ==(Index x1, Index x2)
        {
            // Handle case where both are null
            if ((object)x1 == x2)
            {
                return true;
            }
            // Check if either item is null
            if (((object)x1 == null) || ((object)x2 == null))
                return false;

            // Now compare each dimension
            if (x1.Count != x2.Count)
            {
                return false;
            }
            for (int iDim = 0;iDim<x1.Count;iDim ++)
            {
                if (x1.m_Indicies[iDim] != x2.m_Indicies[iDim])
                    return false;
            }
            return true;
        }
        public static bool operator !=(Index x1, Index x2)
        {
            return !(x1 == x2);
        }
        public int this [int iPos] 
        {
            get
            {
                return m_Indicies[iPos];
            }
        }
        public static implicit operator int[](Index x)
        {
            if (x == null)
                return null;
            return (x.ToArray());
        }
        public static implicit operator Index(int[] a)
        {
            return (new Index(a));
        }
        public void AddDimension(int iIndex)
        {
            m_Indicies.Add(iIndex);
        }
        public int[] ToArray()
        {
            return m_Indicies.ToArray();
        }
        public override bool Equals(object obj)
        {
            Index x2 = obj as Index;
            if (null == x2)
                return false;

            return (this == x2);
        }

        /// <summary>
        /// This hash comes from the positions, so two equal Index values give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: positions [1,2] give (17*31+1)*31+2 = 16370. The unchecked context lets
            // large products wrap instead of throwing.
            int hash = 17;
            foreach (int i in m_Indicies)
                hash = unchecked(hash * 31 + i);
            return hash;
        }
    }
}
