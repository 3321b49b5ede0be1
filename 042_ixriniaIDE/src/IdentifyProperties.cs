/*
 * Holds the identification, character, attribute, colour, format and position values of a selected
 * screen region so they can be shown as categorized properties. Each public property carries a
 * category, a description and a property code from FP_USER + 1 to FP_USER + 24, in declaration
 * order. Only Category and ScreenID raise PropertyChanged; the string values and InternalScreenID
 * are written from inside the assembly with no notification. The first constructor call builds one
 * static ObjectMetaInfo that every instance returns. In that meta info, the Category entry reads
 * and writes through the static delegates at the bottom of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Objects;
using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Repository;
using ixrinia.ApplicationContext;

namespace ixrinia.IDE {
    public class IdentifyProperties : ObservableObject, IObjectMetaInfoAccessor {
        #region Fields
        /// <summary>
        /// Starts as 0, which is CategoryType.Unknown, until Category is set.
        /// </summary>
        private CategoryType m_Category;
        private bool m_ScreenID;
        private string m_strType;
        private string m_strValue;
        private string m_strBlink;
        private string m_strColSeps;
        private string m_strDisplay;
        private string m_strProtected;
        private string m_strReverse;
        private string m_strUnderscore;
        private string m_strBackground;
        /// <summary>
        /// Base for every PropertyCode in this class, so the codes run from 1001 (Category) to 1024
        /// (Row).
        /// </summary>
        private const int FP_USER = 1000;
        /// <summary>
        /// Shared by all instances and filled once, by the first constructor that finds it null.
        /// </summary>
        private static ObjectMetaInfo s_ObjectMetaInfo;
        private string m_strForeground;
        private string m_strFFW;
        private string m_strAutoEnter;
        private string m_strBypass;
        private string m_strDupEnable;
        private string m_strFieldExitRequired;
        private string m_strFieldShiftEdit;
        private string m_strMandatoryEnter;
        private string m_strMonocase;
        private string m_strRightAdjustFill;
        private string m_strColumn;
        private string m_strLength;
        private string m_strRow;
        #endregion

        #region Constructors
        /// <summary>
        /// Building the meta info here means ObjectMetaInfo returns a built value once any instance
        /// exists.
        /// </summary>
        public IdentifyProperties() {
            CreateCustomObjectMetaInfo();
        }

        #endregion

        #region Public Properties
        [Category("Identification")]
        [Description("Specifies the recognition category of the currently selected screen region.")]
        [PropertyCode(FP_USER + 1)]
        public CategoryType Category {
            get {
                return m_Category;
            }
            set {
                if (value != Category) {
                    m_Category = value;
                    OnPropertyChanged("Category");
                }
            }
        }

        [Category("Identification")]
        [Description("Specifies whether the currently selected screen region has been chosen as a Screen ID.")]
        [PropertyCode(FP_USER + 2)]
        public bool ScreenID {
            get {
                return m_ScreenID;
            }
            set {
                if (value != ScreenID) {
                    m_ScreenID = value;
                    OnPropertyChanged("ScreenID");
                }
            }
        }

        [Category("Character")]
        [Description("Specifies the character type of the currently selected screen region.")]
        [PropertyCode(FP_USER + 3)]
        public string Type {
            get {
                return m_strType;
            }
            internal set {
                m_strType = value;
            }
        }

        /// <summary>
        /// The value is stored as text, not as a character or code point.
        /// </summary>
        [Category("Character")]
        [Description("Specifies the Unicode character value of the the characters within the currently selected screen region.")]
        [PropertyCode(FP_USER + 4)]
        public string UnicodeValue {
            get {
                return m_strValue;
            }
            internal set {
                m_strValue = value;
            }
        }

        [Category("Attributes")]
        [Description("The Blink attribute specifies that the field is to blink when it is displayed.")]
        [PropertyCode(FP_USER + 5)]
        public string Blink {
            get {
                return m_strBlink;
            }
            internal set {
                m_strBlink = value;
            }
        }

        [Category("Attributes")]
        [Description("The Column Separators attribute specifies that each position of the field is to be displayed with a vertical bar at its left and right edge.")]
        [PropertyCode(FP_USER + 6)]
        public string ColumnSeparator {
            get {
                return m_strColSeps;
            }
            internal set {
                m_strColSeps = value;
            }
        }

        [Category("Attributes")]
        [Description("The Display attribute specifies whether a field's contents are to be displayed.")]
        [PropertyCode(FP_USER + 7)]
        public string Display {
            get {
                return m_strDisplay;
            }
            internal set {
                m_strDisplay = value;
            }
        }

        [Category("Attributes")]
        [Description("The Protected attribute specifies whether a field's contents are input capable (unprotected).")]
        [PropertyCode(FP_USER + 8)]
        public string Protected {
            get {
                return m_strProtected;
            }
            internal set {
                m_strProtected = value;
            }
        }

        [Category("Attributes")]
        [Description("The Reverse attributes specifies the display color should be used as the text background.")]
        [PropertyCode(FP_USER + 9)]
        public string Reverse {
            get {
                return m_strReverse;
            }
            internal set {
                m_strReverse = value;
            }
        }

        [Category("Attributes")]
        [Description("The Underscore attribute specifies that the field is to be underlined when it is displayed.")]
        [PropertyCode(FP_USER + 10)]
        public string Underscore {
            get {
                return m_strUnderscore;
            }
            internal set {
                m_strUnderscore = value;
            }
        }

        /// <summary>
        /// Colours are kept as text, not as colour objects.
        /// </summary>
        [Category("Colors")]
        [Description("Background host color.")]
        [PropertyCode(FP_USER + 11)]
        public string Background {
            get {
                return m_strBackground;
            }
            internal set {
                m_strBackground = value;
            }
        }

        [Category("Colors")]
        [Description("Specifies the foreground color of a field as defined for a color display.")]
        [PropertyCode(FP_USER + 12)]
        public string Foreground {
            get {
                return m_strForeground;
            }
            internal set {
                m_strForeground = value;
            }
        }

        [Category("Format")]
        [Description("Specifies the data type and formatting of input capable fields.")]
        [PropertyCode(FP_USER + 13)]
        public string FieldFormatWord {
            get {
                return m_strFFW;
            }
            internal set {
                m_strFFW = value;
            }
        }

        [Category("Format")]
        [Description("Auto-enter will cause a screen to be returned to the host as soon as the cursor leaves a field.")]
        [PropertyCode(FP_USER + 14)]
        public string AutoEnter {
            get {
                return m_strAutoEnter;
            }
            internal set {
                m_strAutoEnter = value;
            }
        }

        [Category("Format")]
        [Description("Tabbing will not position the cursor in a bypass field. The cursor will progress to the next non-bypass field in a screen. Bypass fields are typically output only or protected fields.")]
        [PropertyCode(FP_USER + 15)]
        public string Bypass {
            get {
                return m_strBypass;
            }
            internal set {
                m_strBypass = value;
            }
        }

        [Category("Format")]
        [Description("Indicates that data for this field is to be duplicated from the record sent in the previous input operation. ")]
        [PropertyCode(FP_USER + 16)]
        public string DupEnable {
            get {
                return m_strDupEnable;
            }
            internal set {
                m_strDupEnable = value;
            }
        }

        [Category("Format")]
        [Description("Field exit required specifies that the work station user cannot advance to the next input field without pressing one of the field exit keys.")]
        [PropertyCode(FP_USER + 17)]
        public string FieldExitRequired {
            get {
                return m_strFieldExitRequired;
            }
            internal set {
                m_strFieldExitRequired = value;
            }
        }

        [Category("Format")]
        [Description("The keyboard shift attribute automatically shifts 5250 work stations with data-entry keyboards and can, for all keyboards, limit what the work station user can type into a field.")]
        [PropertyCode(FP_USER + 18)]
        public string FieldShiftEdit {
            get {
                return m_strFieldShiftEdit;
            }
            internal set {
                m_strFieldShiftEdit = value;
            }
        }

        [Category("Format")]
        [Description("Mandatory Enter specifies that at least 1 character of data (a blank is valid) must be typed into a field.")]
        [PropertyCode(FP_USER + 19)]
        public string MandatoryEnter {
            get {
                return m_strMandatoryEnter;
            }
            internal set {
                m_strMandatoryEnter = value;
            }
        }

        [Category("Format")]
        [Description("Applies only to input-only or output/input fields to permit the work station user to only type uppercase A through Z.")]
        [PropertyCode(FP_USER + 20)]
        public string Monocase {
            get {
                return m_strMonocase;
            }
            internal set {
                m_strMonocase = value;
            }
        }

        [Category("Format")]
        [Description("Allows data to be automatically right-adjusted and filled with blanks or zeroes.")]
        [PropertyCode(FP_USER + 21)]
        public string RightAdjustFill {
            get {
                return m_strRightAdjustFill;
            }
            internal set {
                m_strRightAdjustFill = value;
            }
        }

        /// <summary>
        /// Position values are strings, so callers parse them if they need numbers.
        /// </summary>
        [Category("Position")]
        [Description("Specifies the Column position of the currently selected screen region.")]
        [PropertyCode(FP_USER + 22)]
        public string Column {
            get {
                return m_strColumn;
            }
            internal set {
                m_strColumn = value;
            }
        }

        [Category("Position")]
        [Description("The length of the currently selected screen region.")]
        [PropertyCode(FP_USER + 23)]
        public string Length {
            get {
                return m_strLength;
            }
            internal set {
                m_strLength = value;
            }
        }

        [Category("Position")]
        [Description("Specifies the Row position of the currently selected screen region.")]
        [PropertyCode(FP_USER + 24)]
        public string Row {
            get {
                return m_strRow;
            }
            internal set {
                m_strRow = value;
            }
        }

        /// <summary>
        /// Write-only: it sets m_ScreenID directly and skips the ScreenID setter, so no
        /// PropertyChanged is raised for ScreenID.
        /// </summary>
        internal bool InternalScreenID {
            set {
                m_ScreenID = value;
            }
        }

        #endregion

        #region IPropertyDescriptorProvider Members
        /// <summary>
        /// Runs its body only while the static is null. It builds meta info for this type and
        /// copies its property entries into a list. It then replaces the "Category" entry at the
        /// same index with one that has the same name, type and attributes but routes reads and
        /// writes through GetCategoryDelegate and SetCategoryDelegate. The result is stored as a
        /// new ObjectMetaInfo over the edited list. If no "Category" entry is found, the list is
        /// stored unchanged.
        /// </summary>
        private void CreateCustomObjectMetaInfo() {
            if (s_ObjectMetaInfo == null) {
                ObjectMetaInfo objectMetaInfo = new ObjectMetaInfo(typeof(IdentifyProperties));
                // A separate list lets one entry be replaced in place while the order of the
                // others stays the same.
                List<PropertyMetaInfo> properties = objectMetaInfo.Properties.Cast<PropertyMetaInfo>().Select(property => property).ToList();

                PropertyMetaInfo categoryProperty = objectMetaInfo.Properties[ "Category" ];

                if (categoryProperty != null) {
                    // Reusing the old entry's index keeps Category in the same position among the
                    // properties.
                    int index = properties.IndexOf(categoryProperty);
                    // The Category, Description and PropertyCode attributes are copied so the
                    // replacement entry keeps its grouping, text and code of 1001.
                    var attributes = ((System.ComponentModel.MemberDescriptor)categoryProperty).Attributes.Cast<Attribute>().Select(attribute => attribute).ToList();
                    properties[ index ] = new PropertyMetaInfo(((System.ComponentModel.MemberDescriptor)categoryProperty).Name, typeof(CategoryType), attributes.ToArray(), GetCategoryDelegate, SetCategoryDelegate);
                }

                // The edited list is wrapped with the same object type as the meta info built from
                // reflection.
                s_ObjectMetaInfo = new ObjectMetaInfo(objectMetaInfo.ObjectType,properties);
            }
        }

        /// <summary>
        /// Every instance returns the same static meta info object.
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo {
            get {
                return s_ObjectMetaInfo;
            }
        }

        /// <summary>
        /// Always an empty string for every instance.
        /// </summary>
        public string ObjectName {
            get {
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Reads the backing field directly, not the property. It returns the enum value, for
        /// example Fixed when the field holds 3. It returns an empty string when the instance is
        /// not an IdentifyProperties or the field holds (CategoryType)(-1). The value -1 is not a
        /// declared member, so it only appears if it was set by a cast.
        /// </summary>
        static object GetCategoryDelegate(PropertyMetaInfo propertyMetaInfo, object instance) {
            IdentifyProperties ctx = instance as IdentifyProperties;
            if (ctx != null) {
                CategoryType category = ctx.m_Category;
                if (category != (CategoryType)(-1))
                    return category;
            }
            return string.Empty;
        }

        /// <summary>
        /// Values that are not CategoryType, such as a string, are ignored, and so is
        /// (CategoryType)(-1). Other values go through the Category setter, so PropertyChanged
        /// fires only on a real change.
        /// </summary>
        static void SetCategoryDelegate(PropertyMetaInfo propertyMetaInfo, object instance, object value) {
            var ctx = instance as IdentifyProperties;
            if (ctx != null && value is CategoryType) {
                CategoryType category = (CategoryType)value;
                if (category != (CategoryType)(-1))
                    ctx.Category = category;
            }
        }

        /// <summary>
        /// The numbers are the stored values and are not contiguous. DateEntryField is 38 although
        /// it is listed last, between Line (35) and URL (39) by value. Each Description gives the
        /// display text for its member.
        /// </summary>
        public enum CategoryType {
            [Description("Unknown")]
            Unknown = 0,
            [Description("Ignore")]
            Ignore = 2,
            [Description("Fixed")]
            Fixed = 3,
            [Description("Screen Title")]
            ScreenTitle = 5,
            [Description("Screen Info")]
            ScreenInfo = 6,
            [Description("Function Key")]
            FunctionKey = 7,
            [Description("Message")]
            Message = 8,
            [Description("Message Marker")]
            MessageMarker = 9,
            [Description("Instruction")]
            Instruction = 10,
            [Description("Help Text")]
            HelpText = 11,
            [Description("Option Field")]
            OptionField = 12,
            [Description("Menu Heading")]
            MenuHeading = 13,
            [Description("Menu Item")]
            MenuItem = 14,
            [Description("Menu Entry Field")]
            MenuEntryField = 16,
            [Description("Field Prompt")]
            FieldPrompt = 17,
            [Description("Field Marker")]
            FieldMarker = 18,
            [Description("Output Field")]
            OutputField = 19,
            [Description("Entry Field")]
            EntryField = 20,
            [Description("Multi-Line Entry Field")]
            MultiLineEntryField = 21,
            [Description("Combo Entry Field")]
            ComboEntryField = 22,
            [Description("Check Field")]
            CheckField = 23,
            [Description("Field Choice Value")]
            FieldChoiceValue = 25,
            [Description("Field Choice Description")]
            FieldChoiceDescription = 26,
            [Description("Command Prompt")]
            CommandPrompt = 27,
            [Description("Command Entry Field")]
            CommandEntryField = 28,
            [Description("Subfile Heading")]
            SubfileHeading = 30,
            [Description("Subfile Data")]
            SubfileData = 31,
            [Description("Subfile Marker")]
            SubfileMarker = 32,
            [Description("Subfile Option")]
            SubfileOption = 33,
            [Description("Line")]
            Line = 35,
            [Description("URL")]
            URL = 39,
            [Description("Hyperlink")]
            Hyperlink = 43,
            [Description("Promptable Combo Entry Field")]
            PromptableComboEntryField = 48,
            [Description("Promptable Entry Field")]
            PromptableEntryField = 49,
            [Description("Numeric Entry Field")]
            NumericEntryField = 51,
            [Description("Date Entry Field")]
            DateEntryField = 38
        }
    }
}
