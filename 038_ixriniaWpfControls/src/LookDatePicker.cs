/*
 * Keeps a formatted string and the DatePicker's SelectedDate in step using the DateFormat pattern.
 * When the template is applied, FormattedText is parsed with LDate.StringToDate, and a Valid
 * result sets SelectedDate. Each later date selection writes the date back to FormattedText
 * through ixrinia.Utilities.DateTime.ToString(DateFormat).
 */
using ixrinia.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LookDatePicker : DatePicker
    {
        public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat", typeof(string), typeof(LookDatePicker), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register("FormattedText", typeof(string), typeof(LookDatePicker), new FrameworkPropertyMetadata(null));

        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }

        public string FormattedText
        {
            get { return (string)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Setting SelectedDate here raises OnSelectedDateChanged, which rewrites FormattedText
            // from the parsed date in DateFormat; any other result leaves SelectedDate unchanged.
            if (new LDate().StringToDate(FormattedText, DateFormat, out int year, out int month, out int day, out string err)
                == DateResult.Valid)
            {
                SelectedDate = new System.DateTime(year, month, day);
            }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            // Only a newly added DateTime updates FormattedText; an event with no added DateTime
            // leaves it as it was.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is System.DateTime)
            {
                System.DateTime dt = (System.DateTime)e.AddedItems[0];
                ixrinia.Utilities.DateTime ldt = new ixrinia.Utilities.DateTime(dt);
                FormattedText = ldt.ToString(DateFormat);
            }
        }
    }
}
