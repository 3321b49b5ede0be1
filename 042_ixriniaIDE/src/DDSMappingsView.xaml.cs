/*
 * Turns a double-click on a mapping row into the toggle command when the click lands in the second
 * column; clicks elsewhere, an unset command or a non-grid view are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Controls;

namespace ixrinia.IDE
{
  public partial class DDSMappingsView : UserControl
  {
    #region Dependency Properties

    /// <summary>
    /// Settable or bindable from XAML; the double-click handler does nothing while it is null.
    /// </summary>
    private static readonly DependencyProperty ToggleMappingTypeCommandProperty =
      DependencyProperty.Register("ToggleMappingTypeCommand", typeof(ICommand), typeof(DDSMappingsView));
    public ICommand ToggleMappingTypeCommand
    {
      get { return (ICommand) GetValue(ToggleMappingTypeCommandProperty); }
      set { SetValue(ToggleMappingTypeCommandProperty, value); }
    }

    #endregion

    public DDSMappingsView()
    {
      InitializeComponent();

      this.lvMappings.ItemDoubleClick += this.OnMappingItemDoubleClick;
    }

    private void OnMappingItemDoubleClick(object sender, ListViewItemButtonEventArgs args)
    {
      if(ToggleMappingTypeCommand == null || !(sender is System.Windows.Controls.ListView))
      {
        return;
      }

      System.Windows.Controls.ListView lv = (System.Windows.Controls.ListView)sender;
      Point pos = args.GetPosition(lv);
      GridView gv = lv.View as GridView;

      if(gv == null)
      {
        return;
      }

      double offset = 0;

      // Finds the clicked column by summing widths from the left: with widths 100 and 80, X = 150
      // passes 100 and falls under 180, so index 1 matches.
      for(int i = 0; i < gv.Columns.Count; i++)
      {
        GridViewColumn column = gv.Columns[i];
        offset += column.ActualWidth;

        if(pos.X < offset)
        {
          if(i == 1) // type field
          {
            ToggleMappingTypeCommand.Execute(null);
          }

          // Stops at the first column containing the point; a click right of every column matches
          // none.
          break;
        }
      }
    }
  }
}
