/*
 * A WPF GridSplitter whose only change is using the style keyed by LookGridSplitter as its
 * default.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LookGridSplitter : System.Windows.Controls.GridSplitter
    {
        public LookGridSplitter()
        {
            this.DefaultStyleKey = typeof(LookGridSplitter);
        }
    }
}
