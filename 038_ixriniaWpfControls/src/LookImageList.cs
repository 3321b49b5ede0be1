/*
 * A control whose only code selects its own default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LookImageList : Control
    {
        public LookImageList()
        {
            DefaultStyleKey = typeof(LookImageList);
        }
    }
}
