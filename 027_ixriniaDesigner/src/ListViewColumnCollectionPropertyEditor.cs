/*
 * Edits the column headers of a ListViewField through a modal dialog and records the result as a
 * single undo step. Before the dialog opens, the whole field is serialized. Afterwards, a warning
 * is shown if there is more than one column while the view is not Details. On confirmation, the
 * before and after snapshots become the undo and redo actions; on any other result, the field is
 * restored from the before snapshot. PreShowModelDialog must run before PostShowModelDialog for
 * the stored snapshot to be current.
 */
using System.Xml.Linq;
using System.Windows;

using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using ixrinia.Utilities.UI;
using ixrinia.Controls;
using ixrinia.Recognition;

namespace ixrinia.Designer
{
  public class ListViewColumnCollectionPropertyEditor : CollectionPropertyEditor
  {
    //===========================================================================
    #region Properties

    public override string Title => Resources.UIStrings.ColumnCollectionEditor;

    /// <summary>
    /// Gets the serialized ListViewField.
    /// </summary>
    private XDocument SerializedListViewField { get; set; }
    
    /// <summary>
    /// Gets the current list view being edited.
    /// </summary>
    private ListViewField ListView => this.PropertyItem.Objects[0] as ListViewField;

    #endregion
    //===========================================================================
    #region Construction and Initialization

    public ListViewColumnCollectionPropertyEditor(PropertyItem propertyItem) : base(propertyItem)
    {}

    #endregion
    //===========================================================================
    #region Methods

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new ListViewColumnCollectionDialogViewModel(this);
    }

    #endregion
    //===========================================================================
    #region Command Handlers

    protected override bool PreShowModelDialog(CollectionEditorDialogViewModel viewModel)
    {
      // store a copy of the serialized data use for undo.
      this.SerializedListViewField = this.ListView.Serialize();
      // Returning true lets the dialog open.
      return true;
    }

    protected override void PostShowModelDialog(CollectionEditorDialogViewModel viewModel, bool? result)
    {
      // Checked before the restore below, so on cancel it reflects the edited columns rather than
      // the restored ones.
      if (this.ListView.ColumnHeaders.Count > 1 && this.ListView.View != ListViewView.Details)
        HintAssistant.Current.ShowWarning(Resources.UIStrings.MultipleColumnsOnlyInReportView);

      if (result == true)
      {
        // Copied into locals so a later dialog that replaces SerializedListViewField cannot change
        // the state this undo entry restores.
        var preDialogSerializedData = this.SerializedListViewField;
        var postDialogSerializedData = this.ListView.Serialize();
        UndoManager.Add(new Undoable(
          undo: () =>
          {
            this.ListView.Deserialize(preDialogSerializedData);
            // Both actions report success unconditionally.
            return true;
          },
          redo: () =>
          {
            this.ListView.Deserialize(postDialogSerializedData);
            return true;
          }));
      }
      else
      {
        // restore original value (due to crashing repository items).
        this.ListView.Deserialize(this.SerializedListViewField);
      }
    }

    #endregion
  }
}
