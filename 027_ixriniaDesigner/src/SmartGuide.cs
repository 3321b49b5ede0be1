/*
 * Describes one snapping guide as a type, an edge, a snap coordinate, line coordinates, two
 * rectangles and interstitial line markers. The snap coordinate, Coord1 to Coord3 and each marker
 * are passed through Math.Round when set. Guides sort through CompareTo: by edge first, then by
 * snap coordinate, then by the align rectangle's top or left.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ixrinia.Designer
{
	public class SmartGuide : IComparable
	{
		#region Fields
		double m_SnapTo;
		double m_Coord1;
		double m_Coord2;
		double m_Coord3;
		double m_Coord4;
		readonly List<double> m_LineMarkers;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public SmartGuide(SmartGuideType type, SmartGuideEdge edge, double snapCoord)
		{
			Type = type;
			Edge = edge;
			// Math.Round rounds halves to even, so a snapCoord of 2.5 is stored as 2 and 3.5 as 4.
			m_SnapTo = Math.Round(snapCoord);
			// The list starts with room for four markers and grows as AddLineMarker adds more.
			m_LineMarkers = new List<double>(4);
		}
		#endregion

		#region Properties
		public SmartGuideType Type { get; set; }

		public SmartGuideEdge Edge { get; set; }

		public double SnapTo
		{
			get { return m_SnapTo; }
			set { m_SnapTo = Math.Round(value); }
		}

		/// <summary>
		/// Primary line start coord
		/// </summary>
		public double Coord1
		{
			get { return m_Coord1; }
			set { m_Coord1 = Math.Round(value); }
		}

		/// <summary>
		/// Primary line end coord
		/// </summary>
		public double Coord2
		{
			get { return m_Coord2; }
			set { m_Coord2 = Math.Round(value); }
		}

		/// <summary>
		/// Opposing line start coord
		/// </summary>
		public double Coord3
		{
			get { return m_Coord3; }
			set { m_Coord3 = Math.Round(value); }
		}

		/// <summary>
		/// Opposing line end coord
		/// </summary>
		public double Coord4
		{
			get { return m_Coord4; }
			set { m_Coord4 = value; }
		}

		public Rect TargetRect { get; set; }

		public Rect AlignRect { get; set; }

		public List<double> LineMarkers
		{
			get { return m_LineMarkers; }
		}

		public double SnapChange { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Adds an interstitial line marker
		/// </summary>
		public void AddLineMarker(double value)
		{
			m_LineMarkers.Add( Math.Round( value ) );
		}
		#endregion

		#region IComparable Implementation
		/// <summary>
		/// Used for sorting smart guides lowest to highest
		/// </summary>
		public int CompareTo(object obj)
		{
			SmartGuide otherGuide = obj as SmartGuide;
			if ( otherGuide == null )
			{
				// A null or non-SmartGuide argument returns 1, so this guide counts as greater and
				// sorts after it.
				return 1;
			}

			if ( Edge != otherGuide.Edge )
			{
				// Edges compare by their underlying enum values in reverse: with Edge 0 here and 1
				// on the other guide, 1 - 0 > 0 returns 1, so the lower edge value sorts later.
				return ( otherGuide.Edge - Edge ) > 0 ? 1 : -1;
			}
			else if ( SnapTo < otherGuide.SnapTo )
			{
				return -1;
			}
			else if ( SnapTo > otherGuide.SnapTo )
			{
				return 1;
			}
			else if ( Edge == SmartGuideEdge.Left || Edge == SmartGuideEdge.Right || Edge == SmartGuideEdge.Center )
			{
				// On the same edge and snap coordinate, Left, Right and Center guides order by
				// AlignRect.Top, and any other edge by AlignRect.Left.
				if ( AlignRect.Top < otherGuide.AlignRect.Top )
				{
					return -1;
				}
				else if ( AlignRect.Top > otherGuide.AlignRect.Top )
				{
					return 1;
				}
			}
			else
			{
				if ( AlignRect.Left < otherGuide.AlignRect.Left )
				{
					return -1;
				}
				else if ( AlignRect.Left > otherGuide.AlignRect.Left )
				{
					return 1;
				}
			}

			// Reached when the edge, the snap coordinate and the chosen AlignRect side all match.
			return 0;
		}
		#endregion
	}
}
