/*
 * Supplies a tree-node dialog view model and a title; GetEditor is not overridden here, so the
 * base control is used.
 */
namespace ixrinia.Designer
{
  public class TreeViewNodesPropertyEditor : CollectionPropertyEditor
  {
    public override string Title => "TreeView Nodes Editor";

    public TreeViewNodesPropertyEditor(PropertyItem item) : base(item)
    { }

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new TreeViewNodesEditorDialogViewModel(this);
    }
  }
}
