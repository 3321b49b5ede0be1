/*
 * Provides WPF value converters for the IDE's bindings. FieldClassesToStringConverter maps a field
 * class, given as the enum or as an int or short, to its display name through a table offset by
 * one, so that ID -1 lands at index 0. It maps a name back to the class by searching that same
 * table. The two image converters pick a resource key from a record state or from the kind of
 * repository object, then load it through ResourceHelper.LoadImage with "lookDefaultImage" as the
 * fallback key. Neither image converter supports converting back.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient;
using System.Windows.Media;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    /// <summary>
    /// Converts in both directions. The ID 99 is handled apart from the table, as "Temporary
    /// Properties".
    /// </summary>
    [ValueConversion(typeof(FieldClass), typeof(string))]
    public class FieldClassesToStringConverter : IValueConverter
    {
        // Make sure this matches the interface and the help (documentation)!
        private static string[] FieldClassNames =
            {
                "Help Screen", "Unknown", "Outside Popup Window", "Ignore", "Fixed", "Default",
                "Screen Title", "Screen Info", "Function Key", "Message", "Message Marker", "Instruction", "Help Text",
                "Option", "Menu Heading", "Menu Item", "Menu Description", "Menu Entry Field", "Field Prompt", "Field Marker",
                "Output Field", "Entry Field", "Multi-Line Entry Field", "Combo Entry Field", "Check Field", "Option Field",
                "Field Choice Value", "Field Choice Description", "Command Prompt", "Command Entry Field",
                "Subfile DataGrid", "Subfile Heading", "Subfile Data", "Subfile Marker", "Subfile Option", "Subfile Description",
                "Line", "Embedded Command", "Prompter", "Date Entry Field", "URL",
                "GroupBox", "Image", "PushButton", "Hyperlink", "UpDown", "Field Choice", 
                "ListBox", "Data", "Promptable Entry Field", "Promptable Combo Entry Field", "ActiveX Control",
                "Numeric Entry Field", "ListView", "ImageList", "TreeView", "ProgressBar", "ScrollBar", "TrackBar",
                "TabControl", "TabPage", "Panel"
            };
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A string is returned unchanged, even before the target type is checked, so a value
            // already in display form passes straight through.
            if (value.GetType() == typeof(string))
            {
                return value;   // How'd this get in here without being converted?
            }

            // The target may be object as well as string.
            if (targetType != typeof(string) && targetType != typeof(object))
            {
                throw new InvalidOperationException("Target must be string");
            }
            // Only FieldClass, int and short get past here; any other type, such as long, throws.
            if (value.GetType() != typeof(FieldClass) && value.GetType() != typeof(int) && value.GetType() != typeof(short))
            {
                throw new InvalidOperationException("Value must be FieldClasses");
            }

            int FieldClassID;
            if (value.GetType() == typeof(FieldClass))
            {
                var fieldClassID = (FieldClass) value;
                FieldClassID = (int) fieldClassID;
            }
            else
            {
                // An int or short is turned into an int by parsing its text; for example, a short
                // 7 gives 7.
                FieldClassID = int.Parse(value.ToString());
            }

            // Every ID except -1 keeps only its low 12 bits, so 0x1005 becomes 5 and shows "Screen
            // Title". -1 is skipped because masking would turn it into 4095, which is outside the
            // table.
            if (FieldClassID != -1)
            {
                FieldClassID &= 0xfff;
            }

            // Checked after masking and before the range check, because 99 lies beyond the end of
            // the table.
            if (FieldClassID == 99)
            {
                return "Temporary Properties";
            }
           
            // Valid IDs run from -1 up to the table length minus two; any ID outside that range
            // throws below.
            if (FieldClassID >= -1 && FieldClassID + 1 < FieldClassNames.GetLength(0))
            {
                return FieldClassNames[FieldClassID + 1];
            }

            throw new InvalidOperationException("Unknown field class");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A FieldClass value is returned as it is, whatever the target type.
            if (value.GetType() == typeof(FieldClass))
            {
                return value;   // How'd this get in here without being converted?
            }

            if (targetType != typeof(FieldClass) && targetType != typeof(int) && targetType != typeof(short))
            {
                throw new InvalidOperationException("Target must be FieldClasses");
            }

            string fieldClassName;
            // When bound to a combo box selection, the name comes from the item's Content, which
            // must be a string or the cast throws.
            if (value.GetType() == typeof(ComboBoxItem))
            {
                var comboBoxItem = (ComboBoxItem) value;
                fieldClassName = (string)comboBoxItem.Content;
            }
            else
            {
                fieldClassName = value.ToString();
            }

            // Checked first because this name has no entry in the table.
            if (fieldClassName == "Temporary Properties")
            {
                return FieldClass.TempProperty;
            }
            else
            {
                // A linear, case-sensitive search. The first match at index i gives ID i - 1; for
                // example, "Fixed" at index 4 gives 3. Int and short targets both receive an int.
                for (int i = 0; i < FieldClassNames.GetLength(0); i++)
                {
                    if (fieldClassName == FieldClassNames[i])
                    {
                        if (targetType == typeof(FieldClass))
                        {
                            return (FieldClass)(i - 1);
                        }
                        else
                        {
                            return (i - 1);
                        }
                    }
                }
            }
 
            throw new InvalidOperationException("Unknown field class");
        }
    }

    /// <summary>
    /// Maps a record's lock state to an image. ConvertBack is not supported.
    /// </summary>
    [ValueConversion(typeof(RecordStates), typeof(ImageSource))]
    public class RecordStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(ImageSource))
            {
                throw new InvalidOperationException("Target must be ImageSource");
            }

            // Binding.DoNothing makes WPF leave the target's current value in place instead of
            // clearing it.
            if(value == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            // This is an exact type check, so the enum must arrive boxed as RecordStates, not as
            // its underlying number.
            if (value.GetType() != typeof(RecordStates))
            {
                throw new InvalidOperationException("Source must be RecordStates");
            }

            var state = (RecordStates)value;
            string resourceKey = null;

            // A state not listed here leaves resourceKey null, and that null is passed to
            // LoadImage together with the "lookDefaultImage" fallback key.
            switch (state)
            {
                case RecordStates.Unlocked:
                    resourceKey = "lookUnlockedImage";
                    break;
                case RecordStates.Locked:
                    resourceKey = "lookLockedImage";
                    break;
                case RecordStates.LockFailed:
                    resourceKey = "lookLockFailedImage";
                    break;
                case RecordStates.Error:
                    resourceKey = "lookErrorImage";
                    break;
                case RecordStates.ErrorLocked:
                    resourceKey = "lookErrorLockedImage";
                    break;
            }

            return ixrinia.Utilities.UI.ResourceHelper.LoadImage(resourceKey, "lookDefaultImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses an icon for a screen record, macro or script, whether given directly or wrapped in a
    /// recently used list entry. Values of any other type return DoNothing.
    /// </summary>
    public class RepositoryObjectToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(ImageSource))
            {
                throw new InvalidOperationException("Target must be ImageSource");
            }

            // A recently used list entry is unwrapped to the item it holds. If that item is null,
            // the converter returns DoNothing below.
            if (value is MRUListEntry)
            {
                value = (value as MRUListEntry).Item;
            }

            if (value == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            // This is an exact type match, so a class derived from ScreenRecord falls through to
            // the checks below.
            if (value.GetType() == typeof(Repository.ScreenRecord))
            {
                var id = (value as Repository.ScreenRecord).ScreenID;

                // Order matters because the first flag that holds wins. A master form that is also
                // generic shows the master form image, and only popup forms and plain host forms
                // have generic variants.
                if (id.IsMasterForm)
                {
                    return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookMasterFormImage", "lookDefaultImage");
                }
                if (id.IsAddedForm)
                {
                    return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookAddedFormImage", "lookDefaultImage");
                }                
                if (id.IsGeneratedForm)
                {
                    return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookGeneratedFormImage", "lookDefaultImage");
                }
                if (id.IsHostPopupForm)
                {
                    if(id.Generic)
                    {
                        return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookPopupFormGenericImage", "lookDefaultImage");
                    }
                    return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookPopupFormImage", "lookDefaultImage");
                }
                else if (id.Generic)
                {
                    return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookHostFormGenericImage", "lookDefaultImage");
                }

                return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookHostFormImage", "lookDefaultImage");
            }

            // IsSubclassOf is false for the type itself, so only classes derived from Macro or
            // Script match here.
            if(value.GetType().IsSubclassOf(typeof(ixrinia.Runtime.Macro)))
            {
                return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookMacroImage", "lookDefaultImage");
            }

            if(value.GetType().IsSubclassOf(typeof(ixrinia.Runtime.Script)))
            { 
                var scriptLanguage = (value as ixrinia.Runtime.Script).ScriptLanguage;
                    // A case-sensitive comparison: only "VBScript" gets its own icon, and every
                    // other language uses the general script image.
                    if (scriptLanguage == "VBScript")
                    {
                        return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookVBScriptImage", "lookDefaultImage");
                    }
                return ixrinia.Utilities.UI.ResourceHelper.LoadImage("lookScriptImage", "lookDefaultImage");
            }

            return System.Windows.Data.Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
