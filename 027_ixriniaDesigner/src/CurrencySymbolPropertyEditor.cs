/*
 * Supplies the choices for a currency symbol property: the currency symbols from the shared locale
 * list, in ascending order.
 */
using System.Collections;
using System.Linq;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public class CurrencySymbolPropertyEditor : ComboBoxPropertyEditor
    {
        public CurrencySymbolPropertyEditor(PropertyItem item) : base(item)
        {
        }
        public override IEnumerable ItemsSource
        {
            get { return LocaleList.Instance().CurrencySymbols.OrderBy(x => x); }
        }
    }
}
