/*
 * Observable view model for the status bar that adds nothing to ObservableObject.
 */
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Configuration;
using ixrinia.Resources;

namespace ixrinia.IDE
{
	public class StatusBarViewModel : ObservableObject
	{
		public StatusBarViewModel()
		{
		}
	}
}
