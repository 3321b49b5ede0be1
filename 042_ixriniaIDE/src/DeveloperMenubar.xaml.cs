/*
 * Code-behind for a menu bar whose items come from its XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Controls;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.Fonts;

namespace ixrinia.IDE
{
	/// <summary>
	/// Interaction logic for DeveloperMenuBar.xaml
	/// </summary>
	public partial class DeveloperMenuBar : Menu
	{
		public DeveloperMenuBar()
		{
			InitializeComponent();
		}
	}
}
