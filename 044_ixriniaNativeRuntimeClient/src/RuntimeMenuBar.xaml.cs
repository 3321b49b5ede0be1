using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using ixrinia.Runtime;
using ixrinia.Repository;
using ixrinia.Utilities.UI;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.License;

namespace ixrinia.NativeRuntimeClient
{
	/// <summary>
	/// Interaction logic for RuntimeMenuBar.xaml
	/// </summary>
	public partial class RuntimeMenuBar : Menu
	{
		public RuntimeMenuBar()
		{
			InitializeComponent();

			// Is transaction editing not permitted? If so hide the transaction recorder
			ILicense l = LicenseSingleton.License;
			// A failed licence check (LicenseException) also hides the recorder, so it is shown
			// only when the licence positively allows transaction editing.
			try
			{
				if (!l.IsTransactionEditingAllowed)
				{
					miTransRecorder.Visibility = Visibility.Collapsed;
					// The separator is hidden with the recorder so no empty divider is left
					// between the tool groups.
					miTransRecorderSep.Visibility = Visibility.Collapsed;
				}
			}
			catch (LicenseException)
			{
				miTransRecorder.Visibility = Visibility.Collapsed;
				miTransRecorderSep.Visibility = Visibility.Collapsed;
			}
		}
	}
}
