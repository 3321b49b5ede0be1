/*
 * Builds the choice lists for the print and display settings: paper sizes, installed printers and
 * font sizes. It also defines WPF value converters that turn a bound enum value or integer id into
 * the matching list item and back. Each enum converter scans an EnumDescription list passed as the
 * binding's ConverterParameter, matches on Key, and throws InvalidOperationException on a wrong
 * value type, a missing or wrong parameter, or no match. Each id converter scans a list taken from
 * LocaleList or NlvList and falls back to that list's first entry when no Id matches. The lists
 * are filled in their constructors, so the order of the Add calls is the order the items appear
 * in.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ixrinia.Communications;
using ixrinia.Controls;
using ixrinia.Designer;
using ixrinia.Fields.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Calendar = ixrinia.Utilities.Calendar;

namespace ixrinia.RuntimeClient
{
    #region PaperSizeDescriptions
    /// <summary>
    /// Creates a list with all PaperSizes supported from the framework.
    /// </summary>
    public class PaperSizeDescriptions : List<EnumDescription>
    {
        #region constructors

        /// <summary>
        /// Constructor()
        /// </summary>
        public PaperSizeDescriptions()
        {
            // Default and Custom get literal display texts, while the others take the name of the
            // matching System.Drawing.Printing.PaperKind member, so the A4 entry shows "A4".
            // EnumPrinterPaperSizesConverter searches this list, so a PrinterPaperSizes value with
            // no entry here makes its Convert throw.
            Add(new EnumDescription(PrinterPaperSizes.Default, "Default"));
            Add(new EnumDescription(PrinterPaperSizes.A3, PaperKind.A3.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.A4, PaperKind.A4.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.A5, PaperKind.A5.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.B4, PaperKind.B4.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.B5, PaperKind.B5.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.Executive, PaperKind.Executive.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.Ledger, PaperKind.Ledger.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.Legal, PaperKind.Legal.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.Letter, PaperKind.Letter.ToString()));
            Add(new EnumDescription(PrinterPaperSizes.Custom, "Custom Size"));
        }

        #endregion
    }
    #endregion

    #region InstalledPrinters
    /// <summary>
    /// Creates a list with all printers installed.
    /// </summary>
    public class InstalledPrinters : List<string>
    {
        #region constructors

        /// <summary>
        /// Constructor()
        /// </summary>
        public InstalledPrinters()
        {
            // The placeholder is added before the system query, so it stays at index 0 even when
            // enumeration fails or no printers are installed.
            Add("(Default Printer)");
            // Any exception while enumerating is swallowed. The list then keeps the placeholder
            // plus whatever printer names were added before the failure.
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    Add(printer);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
    #endregion

    #region FontSizes
    /// <summary>
    /// Creates a list with the fontsizes accepted by scrollforms.
    /// </summary>
    public class FontSizes : List<int>
    {
        #region constructors

        /// <summary>
        /// Constructor()
        /// </summary>
        public FontSizes()
        {
            // The sizes rise from 0: steps of 2 from 8 to 28, then 36, 48 and 72.
            Add(0);
            Add(8);
            Add(10);
            Add(12);
            Add(14);
            Add(16);
            Add(18);
            Add(20);
            Add(22);
            Add(24);
            Add(26);
            Add(28);
            Add(36);
            Add(48);
            Add(72);
        }

        #endregion
    }
    #endregion

    #region EnumConnectionDevicesConverter
    /// <summary>
    /// Implements a value converter for the ConnectionDevices enum
    /// </summary>
    [ValueConversion(typeof(ConnectionDevices), typeof(EnumDescription))]
    public class EnumConnectionDevicesConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or a value boxed as any other type, fails this check, so Convert never
            // returns null.
            if (!(value is ConnectionDevices))
            {
                throw new System.InvalidOperationException("Target must be ConnectionDevices");
            }

            // The lookup list arrives as the binding's ConverterParameter. With no parameter, or
            // one of another type, the cast yields null, the search is skipped, and the call ends
            // in the throw below.
            var l = parameter as ConnectionDeviceDescriptions;

            if (l != null)
            {
                foreach (EnumDescription item in l)
                {
                    // The first entry whose Key equals the value wins, so with duplicate keys the
                    // earlier entry is returned.
                    if (item.Key.Equals(value))
                    {
                        return item;
                    }
                }
            }

            // Reached both when the parameter is missing or of the wrong type and when no entry
            // matches, so the message does not tell the two apart.
            throw new System.InvalidOperationException("Unknown ConnectionDevices");
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack needs no parameter: the selected EnumDescription already carries its
            // Key. A null selection throws here.
            if (!(value is EnumDescription))
            {
                throw new System.InvalidOperationException("Target must be EnumDescrption");
            }
            // The Key is returned as stored, with no conversion to targetType.
            return ((EnumDescription)value).Key;
        }
        #endregion
    }
    #endregion

    #region PrinterFormFeeds
    /// <summary>
    /// Implements a value converter for the PrinterFormFeeds enum
    /// </summary>
    [ValueConversion(typeof(PrinterFormFeeds), typeof(EnumDescription))]
    public class EnumPrinterFormFeedsConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // This follows the same scheme as the ConnectionDevices converter, here for
            // PrinterFormFeeds values.
            if (!(value is PrinterFormFeeds))
            {
                throw new System.InvalidOperationException("Target must be PrinterFormFeeds");
            }

            // Only a FormFeedDescriptions parameter is searched. Any other parameter ends in the
            // throw below.
            var l = parameter as FormFeedDescriptions;

            if (l != null)
            {
                foreach (EnumDescription item in l)
                {
                    if (item.Key.Equals(value))
                    {
                        return item;
                    }
                }
            }

            // Thrown for an unmatched value or an unusable parameter alike.
            throw new System.InvalidOperationException("Unknown PrinterFormFeed");
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns the selected entry's Key, and it throws for null or
            // non-EnumDescription input.
            if (!(value is EnumDescription))
            {
                throw new System.InvalidOperationException("Target must be EnumDescrption");
            }
            return ((EnumDescription)value).Key;
        }
        #endregion
    }
    #endregion

    #region PrinterPaperSources
    /// <summary>
    /// Implements a value converter for the PrinterPaperSources enum
    /// </summary>
    [ValueConversion(typeof(PrinterPaperSources), typeof(EnumDescription))]
    public class EnumPrinterPaperSourcesConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The same type check is applied to PrinterPaperSources values.
            if (!(value is PrinterPaperSources))
            {
                throw new System.InvalidOperationException("Target must be PrinterPaperSources");
            }

            // Only a PaperSourceDescriptions parameter is searched.
            var l = parameter as PaperSourceDescriptions;

            if (l != null)
            {
                foreach (EnumDescription item in l)
                {
                    if (item.Key.Equals(value))
                    {
                        return item;
                    }
                }
            }

            // Thrown for an unmatched value or an unusable parameter alike.
            throw new System.InvalidOperationException("Unknown PrinterPaperSource");
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns the selected entry's Key unchanged.
            if (!(value is EnumDescription))
            {
                throw new System.InvalidOperationException("Target must be EnumDescrption");
            }
            return ((EnumDescription)value).Key;
        }
        #endregion
    }
    #endregion

    #region PrinterPaperSizes
    /// <summary>
    /// Implements a value converter for the PrinterPaperSizes enum
    /// </summary>
    [ValueConversion(typeof(PrinterPaperSizes), typeof(EnumDescription))]
    public class EnumPrinterPaperSizesConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The same type check is applied to PrinterPaperSizes values.
            if (!(value is PrinterPaperSizes))
            {
                throw new System.InvalidOperationException("Target must be PrinterPaperSizes");
            }

            // The parameter must be a PaperSizeDescriptions like the one built above. Its order
            // decides which entry is found first.
            var l = parameter as PaperSizeDescriptions;

            if (l != null)
            {
                foreach (EnumDescription item in l)
                {
                    if (item.Key.Equals(value))
                    {
                        return item;
                    }
                }
            }

            // A paper size missing from the parameter list, or a missing parameter, ends here.
            throw new System.InvalidOperationException("Unknown PrinterPaperSizes");
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns the selected entry's Key unchanged.
            if (!(value is EnumDescription))
            {
                throw new System.InvalidOperationException("Target must be EnumDescrption");
            }
            return ((EnumDescription)value).Key;
        }
        #endregion
    }
    #endregion

    #region LocaleToIntConverter
    /// <summary>
    /// Implements a value converter for the Locale class
    /// </summary>
    [ValueConversion(typeof(int), typeof(Codepage))]
    public class LocaleToIntConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the enum converters, this one takes no parameter. The integer id is looked up
            // in the list returned by LocaleList.Instance().
            if (!(value is int))
            {
                throw new System.InvalidOperationException("Target must be int");
            }

            LocaleList l = LocaleList.Instance();

            foreach (Locale item in l.Locales)
            {
                // Locales are compared by their integer Id. The first Locale with an equal Id is
                // returned.
                if (item.Id == ((int)value))
                {
                    return item;
                }
            }

            // An unknown id does not throw and yields the first locale instead. This needs Locales
            // to hold at least one entry. If the binding is two-way, selecting that fallback
            // writes its Id back. For example, an id of 9999 that matches no locale displays
            // Locales[0].
            return l.Locales[0];
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-Locale value does not throw here. It maps to the id returned by
            // LocaleInfo.GetUserDefaultLCID().
            if (!(value is Locale))
            {
                return LocaleInfo.GetUserDefaultLCID();
            }

            // Otherwise the Locale's integer Id is written back to the source.
            return ((Locale)value).Id;
        }
        #endregion
    }
    #endregion

    #region NlvToIntConverter
    /// <summary>
    /// Implements a value converter for the Nlv class
    /// </summary>
    [ValueConversion(typeof(int), typeof(Nlv))]
    public class NlvToIntConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The id must be a boxed int. Anything else, null included, throws.
            if (!(value is int))
            {
                throw new System.InvalidOperationException("Target must be int");
            }

            // NlvList is reached through its Instance property, unlike LocaleList, which is
            // reached through an Instance() method.
            NlvList l = NlvList.Instance;

            foreach (Nlv item in l.Nlvs)
            {
                if (item.Id == ((int)value))
                {
                    return item;
                }
            }

            // An unknown id falls back to the first Nlv, so Nlvs must not be empty.
            return l.Nlvs[0];
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike LocaleToIntConverter, a non-Nlv value throws rather than falling back to a
            // default id.
            if (!(value is Nlv))
            {
                throw new System.InvalidOperationException("Target must be Nlv");
            }

            return ((Nlv)value).Id;
        }
        #endregion
    }
    #endregion

    #region CalendarToIntConverter
    /// <summary>
    /// Implements a value converter for the Calendar class
    /// </summary>
    [ValueConversion(typeof(int), typeof(Calendar))]
    public class CalendarToIntConverter : IValueConverter
    {
        #region IValueConverter impl

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when value is not of the source type above</exception>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The id must be a boxed int. Anything else, null included, throws.
            if (!(value is int))
            {
                throw new System.InvalidOperationException("Target must be int");
            }

            // Calendars come from the same LocaleList source as the locales in
            // LocaleToIntConverter.
            LocaleList l = LocaleList.Instance();

            foreach (Calendar item in l.Calendars)
            {
                if (item.Id == ((int)value))
                {
                    return item;
                }
            }

            // An unknown id falls back to the first calendar, so Calendars must not be empty.
            return l.Calendars[0];
        }

        /// <summary>
        /// <see cref="IValueConverter"/>
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A non-Calendar value, null included, throws.
            if (!(value is Calendar))
            {
                throw new System.InvalidOperationException("Target must be Calendar");
            }

            // The Calendar's integer Id is written back to the bound source.
            return ((Calendar)value).Id;
        }
        #endregion
    }
    #endregion
}
