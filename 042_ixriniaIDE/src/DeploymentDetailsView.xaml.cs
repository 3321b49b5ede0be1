/*
 * Code-behind for the deployment details view that only loads its XAML layout.
 */
namespace ixrinia.IDE
{
	using System.Windows.Controls;
	using ixrinia.Controls;

	public partial class DeploymentDetailsView : UserControl
	{
		public DeploymentDetailsView() => this.InitializeComponent();
	}
}
