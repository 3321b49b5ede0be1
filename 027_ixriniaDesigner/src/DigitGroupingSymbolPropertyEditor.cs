/*
 * Supplies the choices for a digit grouping symbol property: the thousands symbols from the shared
 * locale list, in ascending order.
 */
using System.Collections;
using System.Linq;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public class DigitGroupingSymbolPropertyEditor : ComboBoxPropertyEditor
    {
        public DigitGroupingSymbolPropertyEditor(PropertyItem item) : base(item)
        {
        }
        public override IEnumerable ItemsSource
        {
            get { return LocaleList.Instance().ThousandsSymbols.OrderBy(x => x); }
        }
    }
}
