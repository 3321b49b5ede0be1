/*
 * Hosts a console window that exposes WPF Window members through the IModelessWindowView and IView
 * interfaces. Each explicit interface member only forwards to the Window's own member of the same
 * name, so callers that hold the interfaces can close, show, bind and listen to the window without
 * a Window reference.
 */
using System;
using System.Windows;
using ixrinia.Utilities;
using System.Windows.Threading;

namespace ixrinia.RuntimeClient.Console
{
	/// <summary>
	/// Interaction logic for ConsoleWindow.xaml
	/// </summary>
	public partial class ConsoleWindow : Window, IModelessWindowView
	{
		public ConsoleWindow()
		{
			this.InitializeComponent();
		}

		#region IModelessWindowView Members

		event EventHandler IModelessWindowView.Closed
		{
			add { this.Closed += value; }
			remove { this.Closed -= value; }
		}

		/// <summary>
		/// Inside an explicit interface implementation, this.Close() binds to Window.Close and not
		/// back to this member, because explicit members can only be reached through the interface
		/// type; the other forwarding members work the same way.
		/// </summary>
		void IModelessWindowView.Close()
		{
			this.Close();
		}

		bool IModelessWindowView.IsVisible
		{
			get { return this.IsVisible; }
		}

		bool IModelessWindowView.IsLoaded
		{
			get { return this.IsLoaded; }
		}

		#endregion

		#region IView Members

		object IView.FindName(string name)
		{
			return this.FindName(name);
		}

		object IView.DataContext
		{
			get
			{
				return this.DataContext;
			}
			set
			{
				this.DataContext = value;
			}
		}

		event RoutedEventHandler IView.Loaded

		{
			add { this.Loaded += value; }
			remove { this.Loaded -= value; }
		}

		void IView.Show()
		{
			this.Show();
		}

		#endregion
	}
}
