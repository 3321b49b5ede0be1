/*
 * Opens SmartNav groups in the shared collection dialog. It supplies its own dialog view model and
 * a fixed title, while the inline control is the generic collection editor bound to this editor.
 */
using System.Windows.Controls;

using ixrinia.Utilities;

namespace ixrinia.Designer
{
  /// <summary>
  /// Represents a property editor for editing SmartNav group collections.
  /// </summary>
  public class SmartNavGroupCollectionPropertyEditor : CollectionPropertyEditor
  {
    public override string Title => "SmartNav Groups Editor";

    public SmartNavGroupCollectionPropertyEditor(PropertyItem item) : base(item) {}

    public override Control GetEditor()
    {
      return new CollectionPropertyEditorControl() { DataContext = this };
    }

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new SmartNavGroupCollectionDialogViewModel(this);
    }
  }
}
