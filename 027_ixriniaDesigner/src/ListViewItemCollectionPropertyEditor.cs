/*
 * Edits a ListViewField's items through a modal dialog, snapshotting the whole field before the
 * dialog opens. On a true result, the before and after snapshots become one undo/redo entry; on
 * cancel or close, the field is rebuilt from the before snapshot. Unlike the column editor, it
 * shows no view-mode warning.
 */
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using System.Xml.Linq;

namespace ixrinia.Designer
{
  public class ListViewItemCollectionPropertyEditor : CollectionPropertyEditor
  {
    public override string Title => Resources.UIStrings.ItemCollectionEditor;
    
    /// <summary>
    /// Gets the serialized ListViewField.
    /// </summary>
    private XDocument SerializedListViewField { get; set; }

    /// <summary>
    /// Gets the current list view being edited.
    /// </summary>
    private ListViewField ListView => this.PropertyItem.Objects[0] as ListViewField;

    public ListViewItemCollectionPropertyEditor(PropertyItem propertyItem) : base(propertyItem)
    { 
    }

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new ListViewItemCollectionDialogViewModel(this);
    }

    protected override bool PreShowModelDialog(CollectionEditorDialogViewModel viewModel)
    {
      // store a copy of the serialized data use for undo.
      this.SerializedListViewField = this.ListView.Serialize();
      return true;
    }

    protected override void PostShowModelDialog(CollectionEditorDialogViewModel viewModel, bool? result)
    {
      if (result == true)
      {
        // Copied into locals so a later dialog that replaces the stored snapshot cannot alter this
        // entry's undo state.
        var preDialogSerializedData = this.SerializedListViewField;
        var postDialogSerializedData = this.ListView.Serialize();
        UndoManager.Add(new Undoable(
          undo: () =>
          {
            this.ListView.Deserialize(preDialogSerializedData);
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
  }
}
