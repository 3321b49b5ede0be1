/*
 * A Control whose default style is keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LookSubfileRow : Control
    {
        public LookSubfileRow()
        {
            DefaultStyleKey = typeof(LookSubfileRow);
        }
    }
}
