/*
 * A form selection that allows lasso selection and ties CanSize to the screen's Resizable flag,
 * both at construction and later through a property observer that updates CanSize whenever the
 * flag changes.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class FormSelectionViewModel : SingleSelectionViewModel
	{
		public FormSelectionViewModel(DesignerViewModel designer, FormViewModel formViewModel)
			: base(designer, formViewModel)
		{
			TargetViewModel = formViewModel;
			CanLasso = true;
            CanSize = formViewModel.Screen.Resizable;
			PropertyObserver = new PropertyObserver<IScreen>(formViewModel.Screen);
			PropertyObserver.RegisterHandler(p => p.Resizable, screen => CanSize = screen.Resizable);
		}

		private PropertyObserver<IScreen> PropertyObserver { get; set; }

		public FormViewModel TargetViewModel { get; }

		public IScreen Screen
		{
			get { return TargetViewModel.Form.Screen; }
		}
	}
}
