/*
 * Holds one ruler guide as an orientation, set by the constructor, and a Coord value that starts
 * at zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	public class RulerGuide
	{
		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public RulerGuide(Orientation orientation)
		{
			Orientation = orientation;
		}
		#endregion

		#region Properties
		public Orientation Orientation { get; set; }

		public double Coord { get; set; }
		#endregion
	}
}
