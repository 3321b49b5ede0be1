/*
 * Keeps a fixed-size, row-major grid of IdentifyMapData cells, one per row and column; the
 * indexers return references, so callers change cells in place rather than changing copies.
 */
using System;

namespace ixrinia.Recognition
{
    public class IdentifyMap
    {
        private IdentifyMapData[] m_MapData;

        public Int32 Rows { get; }

        public Int32 Columns { get; }

        public Int32 Length { get { return Rows * Columns; } }

        public IdentifyMap( int rows, int columns )
        {
            Rows = rows;
            Columns = columns;
            m_MapData = new IdentifyMapData[rows * columns];
        }

        public IdentifyMap( IdentifyMap copy )
        {
            Rows = copy.Rows;
            Columns = copy.Columns;
            m_MapData = new IdentifyMapData[copy.Rows * copy.Columns];
            for ( var counter = 0; counter < copy.Length; ++counter )
                m_MapData[counter] = copy.m_MapData[counter];
        }

        /// <summary>
        /// Returns a reference into the array, so map[i].IsIdentified = true updates the stored
        /// cell; an offset outside 0..Length-1 throws.
        /// </summary>
        public ref IdentifyMapData this[Int32 offset]
        {
            get
            {
                if ( offset < 0 || offset >= Length ) throw new ArgumentOutOfRangeException( "offset" );
                return ref m_MapData[offset];
            }
        }

        /// <summary>
        /// Row-major offset: in a 24 by 80 map, row 2 column 5 is 2 * 80 + 5 = 165; the bounds
        /// check applies to that combined offset.
        /// </summary>
        public ref IdentifyMapData this[Int32 row, Int32 column] => ref this[row * Columns + column];

        /// <summary>
        /// Replaces the whole array, so every cell reads back with Bits zero; references taken
        /// earlier still point into the old array.
        /// </summary>
        public void Clear()
        {
            m_MapData = new IdentifyMapData[Rows * Columns];
        }
    }
}
