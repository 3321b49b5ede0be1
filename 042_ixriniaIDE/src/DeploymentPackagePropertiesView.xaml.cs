/*
 * Code-behind that only loads the XAML layout for the package properties view.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
	public partial class DeploymentPackagePropertiesView : UserControl
	{
		public DeploymentPackagePropertiesView()
		{
			InitializeComponent();
		}
	}
}
