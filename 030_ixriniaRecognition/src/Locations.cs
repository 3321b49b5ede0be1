/*
 * Records where recognition items were found on a screen and formats those positions for display.
 * Each location class pairs an item with its zero-based position and turns it into a one-based
 * Location string and a Description built from the item's own text. Locations<Type, LocationType>
 * groups these records by item, so callers can ask whether an item was found and can list every
 * hit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ixrinia.Recognition
{
    using Repository.Interfaces;

    public class BorderLocation
    {
        public IBorder Border { get; }

        public Rectangle Rect { get; }

        public BorderLocation( IBorder border, Rectangle rect )
        {
            Border = border;
            Rect = rect;
        }

        public string Location
        {
            // Converts zero-based Rectangle edges to one-based text as (top,left - bottom,right);
            // Bottom and Right are Y+Height and X+Width, so a rectangle at X=4, Y=2 sized 10 by 3
            // shows (3,5 - 6,15).
            get { return String.Format( "({0},{1} - {2},{3})", Rect.Top + 1, Rect.Left + 1, Rect.Bottom + 1, Rect.Right + 1 ); }
        }

        public string Description => Border.DisplayCharacters;
    }

    //-- Locations Store --------------------------------------------------------
    public class CheckValueLocation
    {
        public ICheckValue CheckValue { get; }

        public int Row { get; }

        public int Column { get; }

        public CheckValueLocation( ICheckValue checkValue, int row, int column )
        {
            CheckValue = checkValue;
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Zero-based row 0, column 9 is shown as (1,10).
        /// </summary>
        public string Location => $"({Row + 1},{Column + 1})";

        public string Description => $"\"{CheckValue.CheckedChoice}\" / \"{CheckValue.UncheckedChoice}\"";
    }

    public class FilterLocation
    {
        public IFilter Filter { get; }

        public int Row { get; }

        public int Column { get; }

        public FilterLocation( IFilter filter, int row, int column )
        {
            Filter = filter;
            Row = row;
            Column = column;
        }

        public string Location => $"({Row + 1},{Column + 1})";

        public string Description
        {
            get
            {
                // Wraps the search string in quotes and marks wildcards with asterisks: both
                // wildcards set on ABC give * "ABC" *.
                var result = new System.Text.StringBuilder();
                if ( Filter.LeadingWildCard )
                {
                    result.Append( "* " );
                }
                result.Append( "\"" + Filter.SearchString + "\"" );
                if ( Filter.TrailingWildCard )
                {
                    result.Append( " *" );
                }
                return result.ToString();
            }
        }
    }

    public class SubMarkerLocation
    {
        public ISubMarker Marker { get; }

        public int Row { get; }

        public int Column { get; }

        public SubMarkerLocation( ISubMarker marker, int row, int column )
        {
            Marker = marker;
            Row = row;
            Column = column;
        }

        public string Location => $"({Row + 1},{Column + 1})";

        public string Description
        {
            get
            {
                // Same format as FilterLocation.Description, built from the marker's wildcard
                // flags and search string.
                var result = new System.Text.StringBuilder();
                if ( Marker.LeadingWildCard )
                {
                    result.Append( "* " );
                }
                result.Append( "\"" + Marker.SearchString + "\"" );
                if ( Marker.TrailingWildCard )
                {
                    result.Append( " *" );
                }
                return result.ToString();
            }
        }
    }

    public class Locations<Type, LocationType>
    {
        /// <summary>
        /// Holds one list per item, in the order the locations were added; an item appears as a key
        /// only after its first Add.
        /// </summary>
        private readonly Dictionary<Type, List<LocationType>> m_TypeDictionary;

        public Locations()
        {
            m_TypeDictionary = new Dictionary<Type, List<LocationType>>();
        }

        /// <summary>
        /// A null item throws from the dictionary.
        /// </summary>
        public void Add( Type type, LocationType location )
        {
            if ( !m_TypeDictionary.ContainsKey( type ) )
            {
                var list = new List<LocationType>() { location };
                m_TypeDictionary.Add( type, list );
            }
            else
            {
                m_TypeDictionary[type].Add( location );
            }
        }

        public bool WasFound( Type type )
        {
            return m_TypeDictionary.ContainsKey( type );
        }

        public void Clear()
        {
            m_TypeDictionary.Clear();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it affect WasFound and
        /// ToFlatList.
        /// </summary>
        public Dictionary<Type, List<LocationType>> locations()
        {
            return m_TypeDictionary;
        }

        /// <summary>
        /// Concatenates each item's list in dictionary enumeration order; the read-only wrapper
        /// surrounds a new list, so later Adds do not show in it.
        /// </summary>
        public ReadOnlyCollection<LocationType> ToFlatList()
        {
            var list = new List<LocationType>();

            foreach ( var kvp in m_TypeDictionary )
            {
                list.AddRange( kvp.Value );
            }

            return new ReadOnlyCollection<LocationType>( list );
        }
    }
}
