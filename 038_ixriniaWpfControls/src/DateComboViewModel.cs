/*
 * Adapts an IDateComboField to a WPF date picker with a drop-down calendar. Text and SelectedDate
 * stay in step: typed text is parsed with the field's DisplayDateFormat into a date, and a newly
 * set date is formatted back into text. Styling properties turn field values into WPF fonts,
 * brushes, alignment and scaled padding. Commands forward user actions to the field or to its
 * scripted events. A localized "Today" caption and a command that picks today's date serve the
 * calendar's footer. Field property changes are re-raised under the names of the derived
 * properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using DateTime = System.DateTime;

namespace ixrinia.WpfControls {
    public class DateComboViewModel : ControlViewModel<IDateComboField> {

        /// <summary>
        /// Backing store for IsDropDownOpen; this view model owns it and only SelectToday closes it
        /// from code.
        /// </summary>
        private bool m_IsDropDownOpen;

        /// <summary>
        /// Change and Click call the field directly, while the other event commands go through
        /// TriggerEvent with the field's scripted handler.
        /// </summary>
        public DateComboViewModel(FormViewModel form, IDateComboField field) : base(form, field) {
            this.OnChange = new DelegateCommand((p) => Field.Change());
            this.OnClick = new DelegateCommand((p) => Field.Click());
            this.OnDblClick = new DelegateCommand((p) => TriggerEvent("OnDblClick", ((IEventFacet)Field).OnDblClick));
            this.OnDropDown = new DelegateCommand((p) => TriggerEvent("OnDropDown", ((IEventFacet)Field).OnDropDown));
            this.OnGotFocus = new DelegateCommand((p) => TriggerEvent("OnGotFocus", ((IEventFacet)Field).OnGotFocus));
            this.OnLostFocus = new DelegateCommand((p) => TriggerEvent("OnLostFocus", ((IEventFacet)Field).OnLostFocus));
            this.TodayCommand = new DelegateCommand((p) => SelectToday());
        }

        /// <summary>
        /// Only SimpleAlignment.Right maps to right; every other alignment value is shown
        /// left-aligned.
        /// </summary>
        public TextAlignment Alignment {
            get {
                if (((IAlignmentFacet)Field).Alignment == SimpleAlignment.Right) {
                    return TextAlignment.Right;
                }
                else {
                    return TextAlignment.Left;
                }
            }
        }

        public Brush BackColor {
            get {
                var color = Field.BackColor;
                if ((object)color == null) {
                    return null;
                }
                return color.ToSolidColorBrush();
            }
        }

        /// <summary>
        /// Sets the language the calendar is displayed in. Each non-Gregorian calendar maps to one
        /// fixed language tag. Gregorian and any unlisted value follow the current thread culture.
        /// </summary>
        public System.Windows.Markup.XmlLanguage CalendarID {
            get {
                switch (Field.CalendarID) {
                    case Fields.CalendarID.GregorianCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
                    case Fields.CalendarID.FrenchCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage("en-US");
                    case Fields.CalendarID.JapaneseCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage("ja-JP");
                    case Fields.CalendarID.TaiwanCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage("zh-tw");
                    case Fields.CalendarID.KoreanCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage("ko-KR");
                    case Fields.CalendarID.BuddhistCalendar:
                        return System.Windows.Markup.XmlLanguage.GetLanguage("th-TH");
                    default:
                        return System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
                }
            }
        }

        public int CCSID {
            get { return Field.CCSID; }
        }

        public string DateFormat {
            get { return Field.DateFormat; }
        }

        public DbcsType DbcsType {
            get { return Field.DBCSType; }
        }

        public bool Enabled {
            get { return Field.Enabled; }
        }

        public FontWeight FontBold {
            get {
                if (Field.FontBold) {
                    return FontWeights.Bold;
                }
                else {
                    return FontWeights.Normal;
                }
            }
        }

        public FontStyle FontItalic {
            get {
                if (Field.FontItalic) {
                    return FontStyles.Italic;
                }
                else {
                    return FontStyles.Normal;
                }
            }
        }

        public FontFamily FontName {
            get { return GetFontFamily(); }
        }

        public double FontSize {
            get { return ScaleFontSize(GetFontSize()); }
        }

        /// <summary>
        /// Capped at 20 and then reduced by a sixth: a font size of 12 gives 10, and 30 gives 20 *
        /// 5 / 6, about 16.67.
        /// </summary>
        public double CalendarFontSize {
            get { return Math.Min(20d, FontSize) * 5 / 6; }
        }

        public TextDecorationCollection FontUnderline {
            get {
                if (Field.FontUnderline) {
                    return TextDecorations.Underline;
                }
                else {
                    return null;
                }
            }
        }

        public Brush ForeColor {
            get {
                var color = Field.ForeColor;
                if ((object)color == null) {
                    return null;
                }
                return color.ToSolidColorBrush();
            }
        }

        /// <summary>
        /// Padding follows the form's scale factors, with a thinner vertical pad under the Material
        /// skin. With ScaleX 1.5 and ScaleY 1.25 the classic skin gives (1.5, 2.5, 0, 2.5).
        /// </summary>
        public Thickness InnerPadding {
            get {
                var x = Form.ScaleX;
                var y = (SkinHelper.IsMaterial ? 1 : 2) * Form.ScaleY;

                return new Thickness(x, y, 0, y);
            }
        }

        /// <summary>
        /// The notification fires only on a real change, so re-binding the same value raises
        /// nothing.
        /// </summary>
        public bool IsDropDownOpen {
            get {
                return m_IsDropDownOpen;
            }
            set {
                if (value != m_IsDropDownOpen) {
                    m_IsDropDownOpen = value;
                    OnPropertyChanged("IsDropDownOpen");
                }
            }
        }

        public Brush MaterialOnBrush {
            get {
                return Material.CreateBrush(Field.ForeColor, Material.OnBackgroundColor);
            }
        }

        public Brush MaterialBrush {
            get {
                return Material.CreateBrush(Field.BackColor, Material.BackgroundColor);
            }
        }

        public Brush MaterialHoverBrush {
            get {
                return Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.05);
            }
        }

        public Brush MaterialFocusedBrush {
            get {
                return Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.1);
            }
        }

        /// <summary>
        /// The null-conditional guards against a missing field, and the comparison to true treats
        /// that case as "not set".
        /// </summary>
        public Brush MaterialButtonBrush {
            get {
                // ForeColor must be set before we use it.
                if (Field?.HasPropertyValue((ushort)FieldPropertyCodes.FORECLR) == true) {
                    return Material.CreateBrush(Field.ForeColor, Material.BorderColor);
                }
                // The cast gives null a type for overload resolution; with no color supplied,
                // CreateBrush uses the theme's border color.
                return Material.CreateBrush((LookColor)null, Material.BorderColor);
            }
        }

        public int MaxLength {
            get { return Field.MaxLength; }
        }

        public DelegateCommand OnChange { get; }
        public DelegateCommand OnClick { get; }
        public DelegateCommand OnDblClick { get; }
        public DelegateCommand OnDropDown { get; }
        public DelegateCommand OnGotFocus { get; }
        public DelegateCommand OnLostFocus { get; }

        public string Placeholder {
            get {
                return Field.Placeholder;
            }
        }

        /// <summary>
        /// The placeholder shows only when one exists and the text is empty. Hidden rather than
        /// Collapsed keeps its layout space.
        /// </summary>
        public Visibility PlaceholderVisibility {
            get {
                if (String.IsNullOrEmpty(Field.Placeholder) || !String.IsNullOrEmpty(Text)) {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public bool ReadOnly {
            get { return Field.ReadOnly; }
        }

        /// <summary>
        /// Writing the date also rewrites Text in the display format through UpdateDisplayDate.
        /// </summary>
        public DateTime SelectedDate {
            get {
                return Field.SelectedDate;
            }
            set {
                // A read-only control drops date changes entirely, including those from the Today
                // command and from typed text.
                if (ReadOnly) {
                    return;
                }
                Field.SelectedDate = value;
                UpdateDisplayDate(Field.SelectedDate);
            }
        }

        public bool TabStop {
            get { return Field.TabStop; }
        }

        /// <summary>
        /// Text that does not parse, including empty text, is treated as today's date. The typed
        /// value is written to the field after the date sync, so the field keeps what the user
        /// entered. Any exception beeps instead of propagating, and the notification is still
        /// raised.
        /// </summary>
        public string Text {
            get {
                return Field.Text;
            }
            set {
                if (value != Text) {
                    try {
                        if (!ToDateTime(value, out var dateTime, out _)) {
                            dateTime = DateTime.Now.Date;
                        }
                        // Assigning SelectedDate re-enters this setter through UpdateDisplayDate
                        // with the formatted text. That nested call finds the date already equal,
                        // so the recursion stops after one level.
                        if (dateTime.CompareTo(SelectedDate) != 0) {
                            SelectedDate = dateTime;
                        }
                        Field.Text = value;
                    } catch {
                        SystemSounds.Beep.Play();
                    }
                    OnPropertyChanged("Text");
                }
            }
        }

        public DelegateCommand TodayCommand { get; }

        // Maps the current culture's two-letter language name to a localized "Today" label.
        private static readonly Dictionary<string, string> s_LocalizedTodayNames = new Dictionary<string, string>() {
            { "af", "Vandag" },
            { "ar", "اليوم" },
            { "az", "Bu gün" },
            { "be", "Сёння" },
            { "bg", "Днес" },
            { "bs", "Danas" },
            { "ca", "Avui" },
            { "cs", "Dnes" },
            { "cy", "Heddiw" },
            { "da", "I dag" },
            { "de", "Heute" },
            { "el", "Σήμερα" },
            { "en", "Today" },
            { "es", "Hoy dia" },
            { "et", "Täna" },
            { "eu", "Gaur" },
            { "fa", "امروز" },
            { "fi", "Tänään" },
            { "fr", "Aujourd'hui" },
            { "ga", "Inniu" },
            { "gl", "Hoxe" },
            { "gu", "આજે" },
            { "he", "היום" },
            { "hi", "आज" },
            { "hr", "Danas" },
            { "hu", "Ma" },
            { "hy", "Այսօր" },
            { "id", "Hari ini" },
            { "il", "Ngayon" },
            { "is", "Í dag" },
            { "it", "Oggi" },
            { "ja", "今日" },
            { "ka", "დღეს" },
            { "kk", "Бүгін" },
            { "kn", "ಇಂದು" },
            { "ko", "오늘" },
            { "ky", "Бүгүн" },
            { "lb", "Haut" },
            { "lt", "Šiandien" },
            { "lv", "Šodien" },
            { "mi", "I tenei ra" },
            { "mk", "Денес" },
            { "mn", "Өнөөдөр" },
            { "mr", "आज" },
            { "ms", "Hari ini" },
            { "mt", "Illum" },
            { "nb", "I dag" },
            { "nl", "Vandaag" },
            { "nn", "I dag" },
            { "pa", "ਅੱਜ" },
            { "pl", "Dziś" },
            { "pt", "Hoje" },
            { "rl", "Danas" },
            { "ro", "Azi" },
            { "ru", "Сегодня" },
            { "sk", "Dnes" },
            { "sl", "Danes" },
            { "sq", "Sot" },
            { "sr", "Данас" },
            { "sv", "I dag" },
            { "ta", "இன்று" },
            { "te", "నేడు" },
            { "th", "วันนี้" },
            { "tr", "Bugün" },
            { "tt", "Бүген" },
            { "uk", "Сьогодні" },
            { "ur", "آج" },
            { "uz", "Bugun" },
            { "vi", "Hôm nay" },
            { "xh", "Namhlanje" },
            { "zh", "今天" },
            { "zu", "Namuhla" }
        };

        /// <summary>
        /// Static, so every instance shows the same caption. With a German culture the key is "de"
        /// and the result is "Heute: " followed by today's short date; an unlisted language falls
        /// back to "Today".
        /// </summary>
        public static string TodayCaption {
            get {
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                var today = DateTime.Today;
                var dateFormat = culture.DateTimeFormat;
                var todayResult = string.Format(culture, today.ToString(dateFormat.ShortDatePattern, dateFormat));
                var key = culture.TwoLetterISOLanguageName;
                var caption = s_LocalizedTodayNames.TryGetValue(key, out var value) ? value : "Today";
                return caption + ": " + todayResult;
            }
        }

        /// <summary>
        /// Formats SelectedDate with the current culture's short date pattern, independently of the
        /// field's DisplayDateFormat.
        /// </summary>
        public string CurrentCultureText {
            get {
                var dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, SelectedDate.ToString(dateFormat.ShortDatePattern, dateFormat));
            }
        }

        /// <summary>
        /// An empty tooltip string is turned into null, which shows no tooltip in WPF.
        /// </summary>
        public string ToolTipText {
            get {
                if (!String.IsNullOrEmpty(Field.ToolTipText)) {
                    return Field.ToolTipText;
                }
                return null;
            }
        }

        public CharacterCasing Uppercase {
            get {
                if (Field.Uppercase) {
                    return CharacterCasing.Upper;
                }
                else {
                    return CharacterCasing.Normal;
                }
            }
        }

        /// <summary>
        /// The Material brushes only change when the skin is Material, so they are re-raised only
        /// then. Every BackColor-derived brush is listed, because each one reads Field.BackColor.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
            base.OnFieldPropertyChanged(sender, args);
            switch (args.PropertyName) {
                case "BackColor":
                    if (SkinHelper.IsMaterial) {
                        OnPropertyChanged("MaterialBrush");
                        OnPropertyChanged("MaterialHoverBrush");
                        OnPropertyChanged("MaterialFocusedBrush");
                        OnPropertyChanged("MaterialButtonBrush");
                    }
                    break;
                case "ForeColor":
                    if (SkinHelper.IsMaterial) {
                        OnPropertyChanged("MaterialOnBrush");
                    }
                    break;
                case "Placeholder":
                    OnPropertyChanged("PlaceholderVisibility");
                    break;
                case "Text":
                    // Without a placeholder the visibility is always Hidden, so text edits need no
                    // notification.
                    if (!String.IsNullOrEmpty(Field.Placeholder)) {
                        OnPropertyChanged("PlaceholderVisibility");
                    }
                    break;
            }
        }

        /// <summary>
        /// These three values depend on the form's scale factors, so bindings must re-read them
        /// after rescaling.
        /// </summary>
        public override void ScaleControl() {
            base.ScaleControl();
            OnPropertyChanged("FontSize");
            OnPropertyChanged("InnerPadding");
            OnPropertyChanged("CalendarFontSize");
        }

        /// <summary>
        /// Order matters little to the field, but closing the drop-down after setting the date lets
        /// the calendar commit the choice first.
        /// </summary>
        private void SelectToday() {
            SelectedDate = DateTime.Today;
            IsDropDownOpen = false;
        }

        /// <summary>
        /// detectedDateFormat is reported by the parser but ignored by the only caller, the Text
        /// setter.
        /// </summary>
        private bool ToDateTime(string text, out DateTime dateTime, out string detectedDateFormat) {
            dateTime = default;
            detectedDateFormat = string.Empty;

            if (string.IsNullOrEmpty(text)) {
                return false;
            }

            var parsedDate = new LDate();
            var result = parsedDate.StringToDate(text, Field.DisplayDateFormat, out var year, out var month, out var day, out detectedDateFormat);
            if (result == DateResult.Success) {
                // The DateTime constructor throws on out-of-range parts; in the Text setter that
                // exception ends in the beep handler.
                dateTime = new DateTime(year, month, day);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats the date with the field's own date type and DisplayDateFormat, not the WPF
        /// culture.
        /// </summary>
        private void UpdateDisplayDate(DateTime date) {
            var displayDate = new ixrinia.Utilities.DateTime(date);
            var newText = displayDate.ToString(Field.DisplayDateFormat);
            // The equality check stops the Text and SelectedDate setters from calling each other
            // endlessly.
            if (Text != newText) {
                Text = newText;
            }
        }
    }
}
