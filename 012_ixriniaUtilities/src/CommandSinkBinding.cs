using System;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.Utilities
{
	/// <summary>
	/// A CommandBinding that hands CanExecute and Executed to an ICommandSink. Setting the attached
	/// CommandSink property on an element gives the sink to every CommandSinkBinding in the
	/// element's CommandBindings (once the element has loaded, when it had not yet); a new value replaces
	/// the sink.
	/// </summary>
	public class CommandSinkBinding : CommandBinding
	{
		private ICommandSink m_CommandSink;

		public ICommandSink CommandSink
		{
			get { return m_CommandSink; }
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// A later sink replaces the earlier one: a template's view is kept when its content
				// becomes another view model of the same type (the next session).
				var first = m_CommandSink == null;
				m_CommandSink = value;
				if (!first)
					return;

				CanExecute += (sender, e) =>
				{
					e.CanExecute = m_CommandSink.CanExecuteCommand(e.Command, e.Parameter, out var handled);
					e.Handled = handled;
				};
				Executed += (sender, e) =>
				{
					m_CommandSink.ExecuteCommand(e.Command, e.Parameter, out var handled);
					e.Handled = handled;
				};
			}
		}

		public static readonly DependencyProperty CommandSinkProperty =
			DependencyProperty.RegisterAttached("CommandSink", typeof(ICommandSink), typeof(CommandSinkBinding),
				new UIPropertyMetadata(null, OnCommandSinkChanged));

		public static ICommandSink GetCommandSink(DependencyObject obj)
		{
			return (ICommandSink)obj.GetValue(CommandSinkProperty);
		}

		public static void SetCommandSink(DependencyObject obj, ICommandSink value)
		{
			obj.SetValue(CommandSinkProperty, value);
		}

		private static void OnCommandSinkChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
		{
			var commandSink = e.NewValue as ICommandSink;
			if (commandSink == null)
				return;

			// The bindings of an element inside a template exist only once it has loaded.
			if (element is FrameworkElement frameworkElement && !frameworkElement.IsLoaded)
			{
				RoutedEventHandler onLoaded = null;
				onLoaded = (sender, args) =>
				{
					frameworkElement.Loaded -= onLoaded;
					ApplyCommandSink(frameworkElement, commandSink);
				};
				frameworkElement.Loaded += onLoaded;
				return;
			}

			ApplyCommandSink(element, commandSink);
		}

		private static void ApplyCommandSink(DependencyObject element, ICommandSink commandSink)
		{
			CommandBindingCollection commandBindings;
			if (element is UIElement uiElement)
				commandBindings = uiElement.CommandBindings;
			else if (element is ContentElement contentElement)
				commandBindings = contentElement.CommandBindings;
			else if (element is UIElement3D uiElement3D)
				commandBindings = uiElement3D.CommandBindings;
			else
				throw new ArgumentException("CommandSinkBinding.CommandSink was set on an element that has no CommandBindings.");

			foreach (CommandBinding commandBinding in commandBindings)
			{
				if (commandBinding is CommandSinkBinding sinkBinding)
					sinkBinding.CommandSink = commandSink;
			}
		}
	}
}
