using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.Designer
{
	/// <summary>
	/// The main mouse listener for the design window.
	/// </summary>
	public class DesignerOverlay : Border
	{
		#region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DesignerOverlay()
		{
			// A transparent background, unlike a null one, makes the whole area hit-testable so
			// mouse input over the design surface reaches this element.
			IsHitTestVisible = true;
			Background = Brushes.Transparent;

			Loaded += OnLoaded;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Reference to the parent design view
		/// </summary>
		public DesignerView View { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Returns the full available size, not the child's desired size, so the overlay always
		/// covers the whole surface.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			base.MeasureOverride(availableSize);

			// Does not change the measure size of its content
			return availableSize;
		}

		/// <summary>
		/// Takes the whole arranged size regardless of the child's layout.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			base.ArrangeOverride(arrangeBounds);

			// Does not change the final size of its content
			return arrangeBounds;
		}

		#region Event Handlers
		void OnLoaded(object sender, RoutedEventArgs e)
		{
		}

		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}
		#endregion
		#endregion
	}
}
