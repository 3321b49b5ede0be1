using System.Windows.Controls;

namespace ixrinia.Designer
{
  /// <summary>
  /// Interaction logic for ControlToolBox.xaml
  /// </summary>
  public partial class ControlToolBox : UserControl
  {
    /// <summary>
    /// Toolbox user control whose layout comes from XAML.
    /// </summary>
    public ControlToolBox()
    {
      InitializeComponent();
    }
  }
}
