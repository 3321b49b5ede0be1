/*
 * Opens an HTML editor dialog through the modal dialog service. The dialog's view model is built
 * around this editor, and the command that opens it is enabled only for a single selected object.
 */
using System.Windows.Controls;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
namespace ixrinia.Designer
{
    //This editing is started in the HtmlPropertyEditorControl.
    //This class is not used directly.  It is used by the
    //  "HtmlPropertyEditorControl", which is XAML.
    public class HtmlPropertyEditor : PropertyEditor
    {
        private readonly IModalDialogService m_ModalDialogService;
        
        public HtmlPropertyEditor(PropertyItem item) : base(item)
        {
            // Enabled only when exactly one object is selected, so the HTML of a single owner is
            // edited at a time.
            ShowHtmlEditorCommand = new DelegateCommand(param => { ShowHtmlEditor(); }, param => { return this.PropertyItem.Objects.Count == 1; });
            m_ModalDialogService = ServiceProvider.Current.GetService<IModalDialogService>();
        }
 
        public DelegateCommand ShowHtmlEditorCommand { get; private set; }
        
        public override Control GetEditor()
        {
            return new HtmlPropertyEditorControl() { DataContext = this};
        }
        
        private void ShowHtmlEditor()
        {
            var viewModel = CreateHtmlEditorViewModel();
            // The dialog result is not used here; the view model holds this editor and deals with
            // any change itself.
            m_ModalDialogService.ShowDialog(viewModel);
        }

        private HtmlEditorDialogViewModel CreateHtmlEditorViewModel()
        {
            return new HtmlEditorDialogViewModel(this);
        }
    }
}
