using System;
using System.Windows;
using System.Windows.Data;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Watches one dependency property of an object that raises no change event for it. The
	/// property is bound one way to this notifier's Value; each change raises ValueChanged with
	/// the watched object as sender. The object is held weakly, so the notifier does not keep it
	/// alive.
	/// </summary>
	public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value", typeof(object), typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnValuePropertyChanged));

		private readonly WeakReference m_PropertySource;

		public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
			: this(propertySource, new PropertyPath(property))
		{
		}

		public PropertyChangeNotifier(DependencyObject propertySource, string path)
			: this(propertySource, new PropertyPath(path))
		{
		}

		public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
		{
			if (propertySource == null)
				throw new ArgumentNullException(nameof(propertySource));
			if (property == null)
				throw new ArgumentNullException(nameof(property));

			m_PropertySource = new WeakReference(propertySource);
			BindingOperations.SetBinding(this, ValueProperty, new Binding { Path = property, Mode = BindingMode.OneWay, Source = propertySource });
		}

		/// <summary>
		/// Raised after the watched property changed; the sender is the watched object.
		/// </summary>
		public event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

		/// <summary>
		/// The watched object, or null once it has been collected.
		/// </summary>
		public DependencyObject PropertySource => m_PropertySource.Target as DependencyObject;

		/// <summary>
		/// The current value of the watched property.
		/// </summary>
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public void Dispose()
		{
			BindingOperations.ClearBinding(this, ValueProperty);
		}

		private static void OnValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var notifier = (PropertyChangeNotifier)sender;
			notifier.ValueChanged?.Invoke(notifier.PropertySource ?? (object)notifier, e);
		}
	}
}
