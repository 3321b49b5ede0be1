using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for HtmlEditorDialog.xaml
    /// </summary>
    public partial class HtmlEditorDialog : Window, IModalWindowView
    {
        /// <summary>
        /// All editing happens in the AvalonEdit editor declared in the XAML.
        /// </summary>
        public HtmlEditorDialog()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            textEditor.TextChanged += (sender, e) => { if (DataContext is HtmlEditorDialogViewModel viewModel) viewModel.HTML = textEditor.Text; };
        }

        /// <summary>
        /// The editor's Text is no bindable property, so the HTML is copied in here and back on each
        /// change; the dialog closes with the view model's DialogResult.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is HtmlEditorDialogViewModel viewModel)
            {
                textEditor.Text = viewModel.HTML ?? string.Empty;
                viewModel.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == "DialogResult" && viewModel.DialogResult.HasValue && IsVisible)
                        DialogResult = viewModel.DialogResult;
                };
            }
        }
    }
}
