/*
 * Exposes the rendered width and height of another element, the one set in Element, as this
 * behaviour's own dependency properties so they can be bound. Setting Element hooks its Loaded
 * event; once loaded, the handler switches to LayoutUpdated, and every layout pass copies the
 * element's ActualWidth and ActualHeight into the behaviour's properties. Replacing Element
 * unhooks LayoutUpdated from the old element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Returns the actual size of any FrameworkElement as a bindable DependencyProperty.
	/// </summary>
	public class BindableSizeBehaviour : Behavior<FrameworkElement>
	{
		#region Properties

		/// <summary>
		/// The backing DependencyProperty for the Element Property.
		/// </summary>
		public static readonly DependencyProperty ElementProperty =
			DependencyProperty.Register(
				"Element",
				typeof(FrameworkElement),
				typeof(BindableSizeBehaviour),
				new PropertyMetadata(null, OnElementChanged));

		public FrameworkElement Element
		{
			get { return (FrameworkElement)GetValue(ElementProperty); }
			set { SetValue(ElementProperty, value); }
		}

		private static void OnElementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var sizeCatcherBehaviour = obj as BindableSizeBehaviour;

			if (sizeCatcherBehaviour != null)
			{
				var oldElement = e.OldValue as FrameworkElement;
				if (oldElement != null)
				{
					oldElement.LayoutUpdated -= sizeCatcherBehaviour.OnElementLayoutUpdated;
				}

				var newElement = e.NewValue as FrameworkElement;
				if (newElement != null)
				{
					// LayoutUpdated is only hooked after Loaded fires, so sizes are not copied
					// before the element has loaded.
					newElement.Loaded += sizeCatcherBehaviour.OnElementLoaded;
				}
			}
		}

		/// <summary>
		/// The backing DependencyProperty for the ActualWidth Automatic Property.
		/// </summary>
		public static readonly DependencyProperty ActualWidthProperty =
			DependencyProperty.Register(
				"ActualWidth",
				typeof(double),
				typeof(BindableSizeBehaviour),
				new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double ActualWidth
		{
			get { return (double)GetValue(ActualWidthProperty); }
			set
			{
				// Width is rounded up before storing, e.g. 120.3 becomes 121; a value whose
				// magnitude exceeds Int32.MaxValue, such as infinity, is dropped and the previous
				// width kept, while NaN is stored unchanged.
				if (!Double.IsNaN(value))
				{
					value = Math.Ceiling(value);              // Work-around
					if (Math.Abs(value) > Int32.MaxValue)
					{
						return;
					}
				}
				SetValue(ActualWidthProperty, value);
			}
		}

		/// <summary>
		/// The backing DependencyProperty for the ActualHight Automatic Property.
		/// </summary>
		public static readonly DependencyProperty ActualHeightProperty =
			DependencyProperty.RegisterAttached(
				"ActualHeight",
				typeof(double),
				typeof(BindableSizeBehaviour),
				new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double ActualHeight
		{
			get { return (double)GetValue(ActualHeightProperty); }
			// Unlike ActualWidth, height is stored without rounding or range checks.
			set { SetValue(ActualHeightProperty, value); }
		}

		#endregion Properties

		#region Private Methods

		private void OnElementLoaded(Object sender, EventArgs e)
		{
			// Loaded is unhooked so a later reload of the element does not add a second
			// LayoutUpdated handler.
			Element.Loaded -= OnElementLoaded;
			Element.LayoutUpdated += OnElementLayoutUpdated;
		}

		private void OnElementLayoutUpdated(Object sender, EventArgs e)
		{
			if (!Double.IsNaN(Element.ActualWidth))
			{
				ActualWidth = Element.ActualWidth;
			}
			if (!Double.IsNaN(Element.ActualHeight))
			{
				ActualHeight = Element.ActualHeight;
			}
		}

		#endregion Private Methods
	}
}
