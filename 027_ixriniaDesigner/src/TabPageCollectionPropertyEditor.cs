/*
 * Edits tab pages through the generic collection control, supplying a tab-page dialog view model
 * and a fixed title; nothing else differs from the base editor.
 */
using System.Windows.Controls;

using ixrinia.Objects;

namespace ixrinia.Designer
{
  public class TabPageCollectionPropertyEditor : CollectionPropertyEditor
  {
    public override string Title => "Tab Pages Editor";

    public TabPageCollectionPropertyEditor(PropertyItem item) : base(item)
    {}

    public override Control GetEditor()
    {
      return new CollectionPropertyEditorControl() { DataContext = this };
    }

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new TabPageCollectionDialogViewModel(this);
    }
  }
}
