/*
 * Code-behind for the Grid-based runtime shell view; the constructor loads its XAML-defined
 * content.
 */
using System.Windows.Controls;
using System.ComponentModel;

namespace ixrinia.RuntimeClient
{
    [DesignTimeVisible(false)]
    public partial class RuntimeShellView : Grid
    {
        public RuntimeShellView()
        {
            InitializeComponent();
        }
    }
}
