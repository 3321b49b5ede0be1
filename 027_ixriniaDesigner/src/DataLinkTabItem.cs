using System.Windows.Controls;


namespace ixrinia.Designer
{
  /// <summary>
  /// Interaction logic for DataLinkTabItem.xaml
  /// </summary>
  public partial class DataLinkTabItem : TabItem
  {
    /// <summary>
    /// Extra tab added by DataLinkDialog; content comes from XAML.
    /// </summary>
    public DataLinkTabItem()
    {
      InitializeComponent();
    }
  }
}
