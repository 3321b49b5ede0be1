/*
 * Lets the user pick a calendar from the locale's calendars sorted by display name. It translates
 * between the numeric calendar id stored in Value and the text shown in the combo box.
 */
using System.Collections;
using System.Linq;
using System;
using ixrinia.Utilities;
using ixrinia.Fields;

namespace ixrinia.Designer
{
    public class CalendarPropertyEditor : ComboBoxPropertyEditor
    {
        public CalendarPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        public override IEnumerable ItemsSource
        {
            get { return LocaleList.Instance().Calendars.OrderBy(x => x.DisplayName);  }
        }

        public override string Text
        {
            get
            {
                try
                {
                    // The (int) cast throws when Value is null or not a boxed int, which lands in
                    // the catch and shows the Gregorian enum name instead.
                    Calendar cal = ItemsSource.Cast<Calendar>().FirstOrDefault(x => x.Id == (int)this.Value);
                    return cal != null ? cal.DisplayName : 
                        this.Value?.ToString() + " - Unsupported Calendar";
                }
                catch
                {
                    return Enum.GetName(typeof(CalendarID), CalendarID.Gregorian);
                }
            }

            set
            {
                try
                {
                    Calendar cal
                        = ItemsSource.Cast<Calendar>().FirstOrDefault(x => x.DisplayName.Equals(value));
                    if (cal != null)
                    {
                        this.Value = cal.Id;
                    }
                    else
                    {
                        CalendarID calendar;
                        // Text that matches no display name is still kept if it parses as a
                        // CalendarID name or number; then the text itself, not an id, goes into
                        // Value. Anything else stores the Gregorian id.
                        if (Enum.TryParse(value.ToString(), out calendar))
                        {
                            this.Value = value;
                        }
                        else
                        {
                            this.Value = (int)CalendarID.Gregorian;
                        }
                    }
                }
                catch
                {
                    // A null text gets here through value.ToString() and clears Value.
                    this.Value = null;
                }
            }
        }
    }
}
