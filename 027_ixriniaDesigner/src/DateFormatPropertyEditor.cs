/*
 * Supplies the choices for a date format property: the date formats from the shared locale list,
 * in ascending order.
 */
using System.Collections;
using System.Linq;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public class DateFormatPropertyEditor : ComboBoxPropertyEditor
    {
        public DateFormatPropertyEditor(PropertyItem item) : base(item)
        {
        }
        public override IEnumerable ItemsSource
        {
            get { return LocaleList.Instance().DateFormats.OrderBy(x => x); }
        }
    }
}
