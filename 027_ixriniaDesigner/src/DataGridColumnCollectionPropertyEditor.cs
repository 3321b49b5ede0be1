/*
 * Collection editor for data grid columns that opens a DataGridColumnCollectionDialogViewModel
 * built around this editor.
 */
using ixrinia.Controls;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
	public class DataGridColumnCollectionPropertyEditor : CollectionPropertyEditor
	{
		public override string Title
		{
			get { return "DataGrid Column Editor"; }
		}

		public DataGridColumnCollectionPropertyEditor(PropertyItem item) : base(item)
		{
		}

		protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
		{
			return new DataGridColumnCollectionDialogViewModel(this);
		}

    	protected override bool PreShowModelDialog(CollectionEditorDialogViewModel viewModel)
		{
			// When the grid does not show columns, a warning hint is shown and false cancels
			// before the dialog opens; otherwise the base check decides.
			if (viewModel is DataGridColumnCollectionDialogViewModel dgColViewModel && !dgColViewModel.DataGrid.ShowColumns)
			{
				HintAssistant.Current.ShowWarning(UIStrings.ColumnPropertiesOnlyForShowColumnOnly);
				return false;
			}

			return base.PreShowModelDialog(viewModel);
		}
	}
}
