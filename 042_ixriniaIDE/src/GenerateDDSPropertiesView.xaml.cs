/*
 * Once the view has loaded, sets IsLoaded on its data context, but only when that is a
 * GenerateDDSPropertiesViewModel.
 */
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
	public partial class GenerateDDSPropertiesView : PropertiesViewBase
	{
		public GenerateDDSPropertiesView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, System.EventArgs e)
		{
			var viewModel = DataContext as GenerateDDSPropertiesViewModel;
			if (viewModel != null)
			{
				viewModel.IsLoaded = true;
			}
		}
	}
}
