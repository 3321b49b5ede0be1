/*
 * A Control whose default style is keyed to its own type.
 */
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LookSubfileColumn : Control
    {
        public LookSubfileColumn()
        {
            DefaultStyleKey = typeof(LookSubfileColumn);
        }
    }
}
