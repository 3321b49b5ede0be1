/*
 * Status bar control whose constructor only builds the content declared in its paired XAML.
 */
using System.Windows.Controls;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for RuntimeStatusBar.xaml
    /// </summary>
    public partial class RuntimeStatusBar : System.Windows.Controls.Primitives.StatusBar
    {
        public RuntimeStatusBar()
        {
            // InitializeComponent loads the XAML-defined children; without this call the bar stays
            // empty.
            InitializeComponent();
        }
    }
}
