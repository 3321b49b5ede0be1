/*
 * Picks an item template by host. Content inside the ComboBox's own selection box gets
 * ComboBoxItemTemplate, and anything else, such as drop-down entries, gets DropDownItemTemplate,
 * both found through FindResource.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
  public class SelectionComboBoxTemplateSelector : DataTemplateSelector
  {
    public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
    {
      ContentPresenter presenter = (ContentPresenter) container;

      if (presenter.TemplatedParent is ComboBox)
        return (DataTemplate) presenter.FindResource("ComboBoxItemTemplate");

      return (DataTemplate)presenter.FindResource("DropDownItemTemplate"); 
    }
  }
}
