/*
 * Supplies the choices for a decimal symbol property: the decimal symbols from the shared locale
 * list, in ascending order.
 */
using System.Collections;
using System.Linq;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public class DecimalSymbolPropertyEditor : ComboBoxPropertyEditor
    {
        public DecimalSymbolPropertyEditor(PropertyItem item) : base(item)
        {
        }
        public override IEnumerable ItemsSource
        {
            get { return LocaleList.Instance().DecimalSymbols.OrderBy(x => x); }
        }
    }
}
