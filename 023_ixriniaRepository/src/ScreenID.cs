/*
 * Represents one identification record for a host screen: descriptive text, window geometry,
 * option flags, client and locale filters, and an ordered list of row/column match strings. An
 * item starts empty, is read from a <Form> XML element, or is loaded from the binary block that
 * Serialize writes and Deserialize reads back; ToXElement writes the XML form again. Match tests
 * the match strings against a PresentationSpace, and MatchMoving slides the first string across
 * the screen to find a window that has moved. Property setters go through SetPropertyAndIsChanged
 * and also raise notifications for derived values such as Flags and FlagsInt, so editing any
 * option keeps bound views in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.Repository
{
    /// <summary>
    /// This class implements a ScreenID, a collection of text inside a host presentation space (a screen) that uniquely identifies a screen.
    /// </summary>
    // This class is used to uniquely identify a screen of a mainframe application.
    public class ScreenID : ObservableDbItem, IScreenID, ICopyable, ICloneable
    {
        // Creation and modification dates
        Nullable<DateTime> m_DateCreated;
        /// <summary>
        /// Both dates stay null until they are loaded or first read. The DateCreated and
        /// DateModified getters then store the current time, so later reads return the same value.
        /// </summary>
        Nullable<DateTime> m_DateModified;

        /// <summary>
        /// This enum specifies which clients can use this ScreenID.
        /// </summary>
        [Flags]
        public enum ClientTypes : short
        {
            /// <summary>
            /// AnyClient is the empty mask, not a bit. An item counts as being for any client only
            /// when neither SmartClient nor ThinClient is set, which is what the AnyClient property
            /// tests.
            /// </summary>
            AnyClient = 0,
            SmartClient = 1,
            ThinClient = 2,
            /// <summary>
            /// Stored binary data may still carry this bit; DeserializeProperties replaces it with
            /// ThinClient while loading.
            /// </summary>
            [Obsolete]
            MobileClient = 4,
        }
        // Clients set bit mask
        ClientTypes m_ClientType = ClientTypes.AnyClient;

        // Culture info
        uint m_Locale;

        // Location of emulator window in terms of rows and columns
        short m_WindowRow;
        short m_WindowColumn;
        short m_WindowHeight;
        short m_WindowWidth;

        /// <summary>
        /// This field is inverted relative to XML and the public API. The XML carries HasPS, and
        /// HasPs, IsHostForm and IsAddedForm are all derived from this one field.
        /// </summary>
        bool m_HasNoPS;
        // The screen flags that indicate if the 4-character screen ID are verified
        bool m_IsVerified1;
        bool m_IsVerified2;

        /// <summary>
        /// Each option field from here on maps one-to-one onto a ScreenIDOptions bit in the Flags
        /// getter.
        /// </summary>
        bool m_IgnorePos;
        /// <summary>
        /// Setting Generic through its property also sets Continue to the same value, so the two
        /// move together unless Continue is assigned afterwards.
        /// </summary>
        bool m_Generic;

        // Set to true if screen accepts more than one 4-character screen ID
        bool m_Continue;

        // Application preference imports
        bool m_Preserve;

        // Host window will be "moving"
        bool m_Moving;

        // Use 24x80 size if multiple sizes are defined
        bool m_Use24x80;

        // Is a host popup form
        bool m_MasterForm;

        // Indicates if this form is a "generated" form
        bool m_GeneratedForm;

        // The data description for this form
        string m_Name = string.Empty;
        /// <summary>
        /// The XML constructor can leave these strings null when an element is missing. Serialize
        /// appends a NUL before encoding, and concatenating null with it gives the same bytes as an
        /// empty string.
        /// </summary>
        string m_Author = string.Empty;
        string m_Comments = string.Empty;
        string m_ModifiedBy = string.Empty;
        string m_Company = string.Empty;
        /// <summary>
        /// Order matters here. MatchMoving uses only the first entry, Equals compares entries
        /// position by position, and GetHashCode hashes only the first. The XML constructor
        /// replaces this list; every other path edits it in place.
        /// </summary>
        readonly List<IdString> m_IdStrings = new List<IdString>(); // collection of match strings
        string m_HostLibrary = string.Empty;
        string m_DisplayFile = string.Empty;
        string m_RecordFormat = string.Empty;

        /// <summary>
        /// Held only in memory: neither Serialize nor ToXElement writes it and Equals ignores it,
        /// though CopyFrom carries the reference across.
        /// </summary>
        ScreenID m_ConflictingID;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenID()
        {
            // Only the parameterless path sets a starting locale. The DbTable constructors leave
            // m_Locale at zero until data is loaded.
            m_Locale = LocalesHelper.MakeLCID();
        }

        public ScreenID(ScreenIDOptions flags) : this()
        {
            // Each bit is applied through its own property setter, which raises the notifications.
            // IsChanged is cleared afterwards so an item built this way starts unmodified.
            Flags = flags;
            IsChanged = false;
        }

        #region DbItem members

        /// <summary>
        /// Creates an empty item bound to a table. Its fields keep their defaults, including a zero
        /// locale, until Deserialize or CopyFrom fills them.
        /// </summary>
        public ScreenID(DbTable table) : base(table)
        {
        }

        public ScreenID(DbTable table, XElement element) : base(table)
        {
            // Any element other than <Form> is rejected with an XmlException before anything is
            // read.
            if (element.Name != "Form")
                throw new XmlException("Expecting <Form> XML tag");

            // Optional text elements give null when absent, because ?. short-circuits before Value
            // is read.
            m_Name = element.Element("Name")?.Value;

            var windowElement = element.Element("Window");
            if (windowElement != null)
            {
                // Once <Window> exists, all four attributes are required. A missing one passes
                // null to short.Parse, which throws.
                m_WindowRow = short.Parse(windowElement.Attribute("row")?.Value);
                m_WindowColumn = short.Parse(windowElement.Attribute("column")?.Value);
                m_WindowHeight = short.Parse(windowElement.Attribute("height")?.Value);
                m_WindowWidth = short.Parse(windowElement.Attribute("width")?.Value);
            }

            m_Author = element.Element("Author")?.Value;
            m_Company = element.Element("Company")?.Value;
            // Created, Modified and Locale are required. A missing element passes null to
            // DateTime.Parse or int.Parse, and both throw.
            m_DateCreated = DateTime.Parse(element.Element("Created")?.Attribute("date")?.Value);
            m_DateModified = DateTime.Parse(element.Element("Modified")?.Attribute("date")?.Value);
            m_ModifiedBy = element.Element("Modified")?.Attribute("by")?.Value;
            m_ClientType = EnumHelper<ClientTypes>.Parse(element.Element("ClientType")?.Value);
            // The locale is parsed as a signed int and cast, mirroring ToXElement, which writes
            // (int)m_Locale. A value above int.MaxValue round-trips through a negative number:
            // 4294967295 is written as -1 and read back unchanged.
            m_Locale = (uint)int.Parse(element.Element("Locale")?.Value);
            m_Comments = element.Element("Comments")?.Value;

            var options = element.Element("Options");
            if (options != null)    // Otherwise it will use defaults
            {
                // HasPS must be present whenever <Options> exists; without it .Value is read on
                // null and throws NullReferenceException. Every other option is optional and stays
                // false when missing, which matches ToXElement writing those options only when
                // true.
                m_HasNoPS = !bool.Parse(options.Element("HasPS").Value);
                if (options.Element("Invalid") != null)
                    m_IsInvalid = bool.Parse(options.Element("Invalid")?.Value);

                // Unlike its neighbours, IgnorePos is assigned through the property, so it also
                // raises its change notifications during construction.
                if (options.Element("IgnorePosition") != null)
                    IgnorePos = bool.Parse(options.Element("IgnorePosition").Value);

                if (options.Element("Generic") != null)
                    m_Generic = bool.Parse(options.Element("Generic")?.Value);

                if (options.Element("Continue") != null)
                    m_Continue = bool.Parse(options.Element("Continue")?.Value);

                if (options.Element("Preserve") != null)
                    m_Preserve = bool.Parse(options.Element("Preserve")?.Value);

                if (options.Element("Moving") != null)
                    m_Moving = bool.Parse(options.Element("Moving")?.Value);

                if (options.Element("Use24x80") != null)
                    m_Use24x80 = bool.Parse(options.Element("Use24x80")?.Value);

                if (options.Element("MasterForm") != null)
                    m_MasterForm = bool.Parse(options.Element("MasterForm")?.Value);

                if (options.Element("GeneratedForm") != null)
                    m_GeneratedForm = bool.Parse(options.Element("GeneratedForm")?.Value);

                // Both verify flags share one <Verify> element, and each is read only when its
                // attribute exists.
                if (options.Element("Verify") != null)
                {
                    if (options.Element("Verify")?.Attribute("v1") != null)
                        m_IsVerified1 = bool.Parse(options.Element("Verify")?.Attribute("v1").Value);
                    if (options.Element("Verify")?.Attribute("v2") != null)
                        m_IsVerified2 = bool.Parse(options.Element("Verify")?.Attribute("v2").Value);
                }
            }

            // Each OA attribute is optional. An absent one leaves its field at the empty-string
            // initializer.
            var oaElement = element.Element("OA");
            if (oaElement != null)
            {
                if (oaElement.Attribute("library") != null)
                    m_HostLibrary = oaElement.Attribute("library")?.Value;

                if (oaElement.Attribute("displayFile") != null)
                    m_DisplayFile = oaElement.Attribute("displayFile")?.Value;

                if (oaElement.Attribute("recordFormat") != null)
                    m_RecordFormat = oaElement.Attribute("recordFormat")?.Value;
            }

            // Starts from a fresh list; the readonly field can be reassigned because this is a
            // constructor.
            m_IdStrings = new List<IdString>();

            var idsElement = element.Element("ScreenIDs");
            if (idsElement != null)
            {
                // Descendants finds ID elements at any depth below <ScreenIDs>, in document order,
                // and that order becomes the list order.
                foreach (var idElement in idsElement.Descendants("ID"))
                {
                    // row, column and match are required on every ID element. A missing one
                    // throws, either from short.Parse or from .Value.
                    var row = short.Parse(idElement.Attribute("row")?.Value);
                    var column = short.Parse(idElement.Attribute("column")?.Value);
                    var match = idElement.Attribute("match").Value;
                    // Turns the printable glyphs used in XML back into the internal wildcard
                    // characters that Match compares against. ToXElement performs the exact
                    // reverse mapping, so the two sets of pairs must be changed together.
                    match = match.Replace('◘', (char)ScreenIDCharacters.ProtectedAttribute);
                    match = match.Replace('◙', (char)ScreenIDCharacters.EntryAttribute);
                    match = match.Replace('‗', (char)ScreenIDCharacters.EntryCharacter);
                    match = match.Replace('◄', '\uFFFE');
                    match = match.Replace('►', '\uFFFF');
                    m_IdStrings.Add(new IdString { Row = row, Column = column, Match = match });
                }
            }
        }

        #endregion

        #region Properties

        public virtual string Name
        {
            get => m_Name;
            set => SetPropertyAndIsChanged(ref m_Name, value);
        }

        /// <summary>
        /// Added forms and host forms are complements: exactly one of these two properties is true,
        /// and both depend on m_HasNoPS.
        /// </summary>
        public virtual bool IsAddedForm => m_HasNoPS;

        public virtual bool IsHostForm => !m_HasNoPS;

        public virtual bool IsHostPopupForm
        {
            get
            {
                // An item without a presentation space is never a popup, whatever its window
                // values are.
                if (m_HasNoPS)
                    return false;

                // If window row or column are nonzero, this is a popup form
                if (m_WindowRow != 0 || m_WindowColumn != 0)
                    return true;

                // Also, let's consider any 25x80 window as not a popup (in case the window was restored to remove an empty top or bottom row)
                if (m_WindowWidth == 80 && m_WindowHeight >= 24)
                    return false;

                // Also, any 28x132 window is not a popup
                if (m_WindowWidth == 132 && m_WindowHeight >= 27)
                    return false;

                // Worked cases with the origin at 0,0: an 80x25 window gives false, 132x27 gives
                // false, 0x0 gives false, and 40x10 falls through to true. Any nonzero origin
                // returns true before the size is checked.
                if (m_WindowWidth == 0 || m_WindowHeight == 0)
                    return false;

                // Otherwise assume it's a popup form
                return true;
            }
        }

        public override bool IsInvalid
        {
            get
            {
                return base.IsInvalid;
            }
            set
            {
                // Flags and FlagsInt are notified only when the stored value actually changes,
                // because IsInvalid is one of their bits.
                if (SetPropertyAndIsChanged(ref m_IsInvalid, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool IsMasterForm
        {
            get => m_MasterForm;
            set
            {
                if (SetPropertyAndIsChanged(ref m_MasterForm, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool IsGeneratedForm
        {
            get => m_GeneratedForm;
            set
            {
                if (SetPropertyAndIsChanged(ref m_GeneratedForm, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        /// <summary>
        /// Unlike the other option setters, this one does not go through SetPropertyAndIsChanged.
        /// It assigns directly and fires the Flags and FlagsInt notifications on every assignment,
        /// even when the value is the same.
        /// </summary>
        public virtual bool IsVerified1
        {
            get => m_IsVerified1;
            set
            {
                m_IsVerified1 = value;
                OnPropertyChanged(nameof(Flags));
                OnPropertyChanged(nameof(FlagsInt));
            }
        }

        public virtual bool IsVerified2
        {
            get => m_IsVerified2;
            set
            {
                m_IsVerified2 = value;
                OnPropertyChanged(nameof(Flags));
                OnPropertyChanged(nameof(FlagsInt));
            }
        }

        public ScreenIDOptions Flags
        {
            get
            {
                // The mask is rebuilt from the individual fields on every read, so there is no
                // separate stored mask to keep in sync. For example, an item that is invalid and
                // generic, with everything else clear, yields IsInvalid | Generic.
                ScreenIDOptions flags = 0;

                if (m_IsInvalid)
                    flags |= ScreenIDOptions.IsInvalid;
                if (m_HasNoPS)
                    flags |= ScreenIDOptions.HasNoPS;
                if (m_IgnorePos)
                    flags |= ScreenIDOptions.IgnorePos;
                if (m_Generic)
                    flags |= ScreenIDOptions.Generic;
                if (m_Continue)
                    flags |= ScreenIDOptions.Continue;
                if (m_Preserve)
                    flags |= ScreenIDOptions.Preserve;
                if (m_Moving)
                    flags |= ScreenIDOptions.Moving;
                if (m_Use24x80)
                    flags |= ScreenIDOptions.Use24x80;
                if (m_MasterForm)
                    flags |= ScreenIDOptions.MasterForm;
                if (m_GeneratedForm)
                    flags |= ScreenIDOptions.GeneratedForm;
                if (m_IsVerified1)
                    flags |= ScreenIDOptions.VerifiedForm;
                if (m_IsVerified2)
                    flags |= ScreenIDOptions.VerifiedForm2;

                return flags;
            }
            set
            {
                // Each bit is pushed through its setter in this order. Generic runs before
                // Continue because the Generic setter copies its value into Continue. Setting
                // Continue afterwards lets the mask's own Continue bit win, so a mask with Generic
                // but without Continue ends with Continue cleared.
                IsInvalid = (value & ScreenIDOptions.IsInvalid) == ScreenIDOptions.IsInvalid;
                HasNoPs = (value & ScreenIDOptions.HasNoPS) == ScreenIDOptions.HasNoPS;
                IgnorePos = (value & ScreenIDOptions.IgnorePos) == ScreenIDOptions.IgnorePos;
                Generic = (value & ScreenIDOptions.Generic) == ScreenIDOptions.Generic;
                Continue = (value & ScreenIDOptions.Continue) == ScreenIDOptions.Continue;
                Preserve = (value & ScreenIDOptions.Preserve) == ScreenIDOptions.Preserve;
                Moving = (value & ScreenIDOptions.Moving) == ScreenIDOptions.Moving;
                Use24x80 = (value & ScreenIDOptions.Use24x80) == ScreenIDOptions.Use24x80;
                IsMasterForm = (value & ScreenIDOptions.MasterForm) == ScreenIDOptions.MasterForm;
                IsGeneratedForm = (value & ScreenIDOptions.GeneratedForm) == ScreenIDOptions.GeneratedForm;
                IsVerified1 = (value & ScreenIDOptions.VerifiedForm) == ScreenIDOptions.VerifiedForm;
                IsVerified2 = (value & ScreenIDOptions.VerifiedForm2) == ScreenIDOptions.VerifiedForm2;
            }
        }

        /// <summary>
        /// A plain enum cast gives the same bit pattern in the interface's flag type; no bits are
        /// remapped.
        /// </summary>
        ScreenIDFlags IScreenID.Flags => (ScreenIDFlags)Flags;

        public virtual int FlagsInt
        {
            get => (int)Flags;
            // Casting through ushort keeps only the low 16 bits, so 0x10005 becomes 0x0005 before
            // it is applied as Flags.
            set => Flags = (ScreenIDOptions)(ushort)value;
        }

        public virtual bool HasPs => !m_HasNoPS;
        public virtual bool HasNoPs
        {
            get => m_HasNoPS;
            // The setter is private, so outside code changes this bit only through Flags or
            // FlagsInt. A change notifies every property derived from it.
            private set
            {
                if (SetPropertyAndIsChanged(ref m_HasNoPS, value))
                {
                    OnPropertyChanged(nameof(HasPs));
                    OnPropertyChanged(nameof(IsHostForm));
                    OnPropertyChanged(nameof(IsAddedForm));
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool Generic
        {
            get => m_Generic;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Generic, value))
                {
                    // Keep Continue the same as Generic
                    Continue = value;
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool Continue
        {
            get => m_Continue;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Continue, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool IgnorePos
        {
            get => m_IgnorePos;
            set
            {
                if (SetPropertyAndIsChanged(ref m_IgnorePos, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool Preserve
        {
            get => m_Preserve;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Preserve, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool Moving
        {
            get => m_Moving;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Moving, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        public virtual bool Use24x80
        {
            get => m_Use24x80;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Use24x80, value))
                {
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(FlagsInt));
                }
            }
        }

        /// <summary>
        /// Assigns directly, without SetPropertyAndIsChanged or notifications, unlike SmartClients
        /// and ThinClients, which edit the same mask.
        /// </summary>
        public ClientTypes ClientType
        {
            get => m_ClientType;
            set => m_ClientType = value;
        }

        /// <summary>
        /// Always false; AnyClient raises a notification for it when the client mask changes.
        /// </summary>
        public virtual bool NoClients => false;
        public virtual bool AnyClient
        {
            get => m_ClientType == ClientTypes.AnyClient;
            set
            {
                // Acts only on a real change. Setting true clears both client bits, leaving 0,
                // which reads as AnyClient. Setting false sets both bits, giving SmartClient |
                // ThinClient = 3.
                if (value != AnyClient)
                {
                    SmartClients = !value;
                    ThinClients = !value;

                    OnPropertyChanged(nameof(AnyClient));
                    OnPropertyChanged(nameof(NoClients));
                }
            }
        }
        public virtual bool SmartClients
        {
            get => (m_ClientType & ClientTypes.SmartClient) == ClientTypes.SmartClient;
            set
            {
                // Adds or removes only the SmartClient bit and leaves ThinClient untouched.
                // Clearing the last remaining bit makes the item AnyClient again: for example,
                // mask 1 with SmartClients set to false becomes 0.
                if (value)
                    SetPropertyAndIsChanged(ref m_ClientType, m_ClientType | ClientTypes.SmartClient);
                else
                    SetPropertyAndIsChanged(ref m_ClientType, m_ClientType & ~ClientTypes.SmartClient);
            }
        }

        public virtual bool ThinClients
        {
            get => (m_ClientType & ClientTypes.ThinClient) == ClientTypes.ThinClient;
            set
            {
                // Works the same way as SmartClients but for the ThinClient bit; for example,
                // clearing it on mask 3 leaves 1.
                if (value)
                    SetPropertyAndIsChanged(ref m_ClientType, m_ClientType | ClientTypes.ThinClient);
                else
                    SetPropertyAndIsChanged(ref m_ClientType, m_ClientType & ~ClientTypes.ThinClient);
            }
        }

        public virtual string Author
        {
            get => m_Author;
            set => SetPropertyAndIsChanged(ref m_Author, value);
        }

        public virtual DateTime DateCreated
        {
            get
            {
                // The first read with no stored date stores the current local time, so calling
                // this getter, or Serialize, which calls it, fixes the creation date from then on.
                // Dates loaded from binary are UTC-kind and are converted to local time here.
                if (!m_DateCreated.HasValue)
                    m_DateCreated = DateTime.Now;
                return m_DateCreated.Value.ToLocalTime();
            }
        }

        public virtual DateTime DateModified
        {
            get
            {
                if (!m_DateModified.HasValue)
                    m_DateModified = DateTime.Now;
                return m_DateModified.Value.ToLocalTime();
            }

            // The setter stores the value exactly as given; the getter converts it to local time
            // on each read.
            set => SetPropertyAndIsChanged(ref m_DateModified, value);
        }

        public virtual string ModifiedBy
        {
            get => m_ModifiedBy;
            set => SetPropertyAndIsChanged(ref m_ModifiedBy, value);
        }

        public virtual string Company
        {
            get => m_Company;
            set => SetPropertyAndIsChanged(ref m_Company, value);
        }

        public virtual string Comments
        {
            get => m_Comments;
            set => SetPropertyAndIsChanged(ref m_Comments, value);
        }

        /// <summary>
        /// True when the locale equals LocalesHelper.LOCALE_ALL, the same value that the
        /// CultureInfo property maps to and from null.
        /// </summary>
        public virtual bool AllLocales => m_Locale == LocalesHelper.LOCALE_ALL;

        // CultureInfo.LCID of the setup that this form matches
        public virtual uint Locale
        {
            get => m_Locale;
            set
            {
                if (SetPropertyAndIsChanged(ref m_Locale, value))
                    OnPropertyChanged(nameof(CultureInfo));
            }
        }

        public virtual CultureInfo CultureInfo
        {
            get
            {
                // Null stands for all locales. Otherwise a new CultureInfo is built from the
                // stored LCID on each read, so an LCID that .NET does not know throws
                // CultureNotFoundException here.
                if (AllLocales) return null;
                return new CultureInfo((int)m_Locale);
            }
            set
            {
                // Null stores LOCALE_ALL and any culture stores its LCID. Assigning through Locale
                // raises both the Locale and CultureInfo notifications.
                if (value == null)
                    Locale = LocalesHelper.LOCALE_ALL;
                else
                    Locale = (uint)value.LCID;
            }
        }

        public virtual short WindowColumn
        {
            get => m_WindowColumn;
            set => SetPropertyAndIsChanged(ref m_WindowColumn, value);
        }

        public virtual short WindowHeight
        {
            get => m_WindowHeight;
            set => SetPropertyAndIsChanged(ref m_WindowHeight, value);
        }

        public virtual short WindowRow
        {
            get => m_WindowRow;
            set => SetPropertyAndIsChanged(ref m_WindowRow, value);
        }

        public virtual short WindowWidth
        {
            get => m_WindowWidth;
            set => SetPropertyAndIsChanged(ref m_WindowWidth, value);
        }

        /// <summary>
        /// Returns the live list. Callers that add or remove entries change this item directly, and
        /// no notification is raised.
        /// </summary>
        public virtual List<IdString> IdStrings => m_IdStrings;

        IList<IdString> IScreenID.IdStrings => IdStrings;

        public virtual string IdStringsAsString
        {
            get
            {
                // Joins the entries as row:column:match, separated by semicolons. For example,
                // (1,2,"AB") and (3,4,"CD") give 1:2:AB;3:4:CD, and an empty list gives an empty
                // string. Wildcard characters appear without any glyph conversion.
                var builder = new StringBuilder();
                bool first = true;
                foreach (var idString in m_IdStrings)
                {
                    if (!first)
                        builder.Append(";");
                    else
                        first = false;

                    builder.Append($"{idString.Row}:{idString.Column}:{idString.Match}");
                }
                return builder.ToString();
            }
        }

        public virtual string HostLibrary
        {
            get => m_HostLibrary;
            set => SetPropertyAndIsChanged(ref m_HostLibrary, value);
        }

        public virtual string DisplayFile
        {
            get => m_DisplayFile;
            set => SetPropertyAndIsChanged(ref m_DisplayFile, value);
        }

        public virtual string RecordFormat
        {
            get => m_RecordFormat;
            set => SetPropertyAndIsChanged(ref m_RecordFormat, value);
        }

        public ScreenID ConflictingID
        {
            get => m_ConflictingID;
            set
            {
                // Notifies only when a different value is assigned, and does not go through
                // SetPropertyAndIsChanged.
                if (value != m_ConflictingID)
                {
                    m_ConflictingID = value;
                    OnPropertyChanged(nameof(ConflictingID));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a value indicating whether or not this setup should be applied given the specified culture.
        /// </summary>
        /// <param name="culture">Culture to check to see if this screen is intended for, or null if checking for a neutral culture.</param>
        /// <returns></returns>
        public bool SupportsLocale(CultureInfo culture)
        {
            uint locale;

            // A null culture is replaced by LocalesHelper.MakeLCID(), the same call the default
            // constructor uses. Both overloads then share the comparison below.
            if (culture == null)
                locale = LocalesHelper.MakeLCID();
            else
                locale = (uint)culture.LCID;

            return SupportsLocale(locale);
        }

        public bool SupportsLocale(uint lcid)
        {
            // Only the low 16 bits of each LCID are used; LocalesHelper splits them into a primary
            // and a sub language ID.
            var primary = LocalesHelper.PrimaryLanguageID((ushort)lcid);
            var sub = LocalesHelper.SubLanguageID((ushort)lcid);

            // Check for fully neutral culture
            if (primary == LocalesHelper.LANG_ALL && sub == LocalesHelper.SUBLANG_ALL)
                return true;

            // Wildcards work in both directions: whichever side has a neutral part forces the
            // other side's part to neutral, so that part always compares equal. A setup with
            // primary P and a neutral sub matches a request for P with any sub. A setup with P and
            // sub S does not match a request for Q and S.
            var setupPrimary = LocalesHelper.PrimaryLanguageID((ushort)m_Locale);
            var setupSub = LocalesHelper.SubLanguageID((ushort)m_Locale);

            // if primary language is neutral and sub langauge is specific, the form is for all locales
            if (primary == LocalesHelper.LANG_ALL)
                setupPrimary = LocalesHelper.LANG_ALL;
            else if (setupPrimary == LocalesHelper.LANG_ALL)
                primary = LocalesHelper.LANG_ALL;

            // If it's for all locales
            if (sub == LocalesHelper.SUBLANG_ALL)
                setupSub = LocalesHelper.SUBLANG_ALL;
            else if (setupSub == LocalesHelper.SUBLANG_ALL)
                sub = LocalesHelper.SUBLANG_ALL;

            if (primary == setupPrimary && sub == setupSub)
                return true;

            return false;
        }

        // If there are IdStrings, verifies that this screen ID matches what is in the emulator.
        public virtual bool Match(PresentationSpace ps, int rowOffset, int columnOffset)
        {
            // An item with no ID strings never matches. Otherwise every entry must match, and the
            // first entry that fails returns false.
            if (m_IdStrings.Count == 0)
                return false;

            foreach (var idString in m_IdStrings)
            {
                // An entry whose stored row lies outside the screen fails the whole match. Cells
                // are addressed linearly as row times width plus column. With 80 columns, an entry
                // at row 2, column 5 with offsets 1 and 0 starts at (2+1)*80+5 = 245.
                if (idString.Row >= ps.Rows)
                    return false;

                // Compute the offset to this presentation space matching string
                int offset = (idString.Row + rowOffset) * ps.Columns + idString.Column + columnOffset;

                // In cases where we are trying to match a panel at the initial upper left corner (for popup windows that
                // might have a negative offset) we don't want to go negative
                if (offset < 0)
                    return false;

                // This is the starting assumption when no attribute cell is found at or before the
                // start: the text lies in a protected field, so plain characters are compared
                // literally.
                HostAttribute attr = new HostAttribute(0u) { IsAttribute = true, IsProtected = true };

                // Get the attribute prior to our match starting point
                for (var i = offset; i >= 0; i--)
                {
                    // Scans backward from the start cell, including it, so that the field
                    // attribute governing the first character is known before comparing. The scan
                    // may cross into earlier rows.
                    if (ps.Cell(i).IsAttribute)
                    {
                        attr = ps.Cell(i).ToHostAttribute();
                        break;
                    }
                }

                string match = idString.Match;
                // matchIndex counts the characters matched so far. The loop's col counts from the
                // entry's stored column up to the screen width, so a match string that would run
                // past the end of the row stays incomplete and fails below.
                int matchIndex = 0;

                // Ok, look for the match
                for (int col = idString.Column; col < ps.Columns; offset++, matchIndex++, col++)
                {
                    // Exhausted? We're done
                    if (matchIndex >= match.Length)
                        break;

                    // Each cell falls into one of three cases. An attribute cell must meet the
                    // protected or entry attribute wildcard, and it becomes the current attribute.
                    // A character in an unprotected field must meet the entry-character wildcard,
                    // whatever text it holds. A character in a protected field must equal the
                    // match character.
                    var hc = ps.Cell(offset);
                    if (hc.IsAttribute)
                    {
                        attr = hc.ToHostAttribute();

                        if (hc.IsProtected)
                        {
                            // If not a protected attribute (and not a wildcard) fail the match
                            if (match[matchIndex] != (char)ScreenIDCharacters.ProtectedAttribute)
                                break;
                        }
                        else
                        {
                            // If not an unprotected attribute (and not a wildcard) fail the match
                            if (match[matchIndex] != (char)ScreenIDCharacters.EntryAttribute)
                                break;
                        }
                    }
                    else if (!attr.IsProtected)
                    {
                        // If not an entry character wildcard, break 
                        if (match[matchIndex] != (char)ScreenIDCharacters.EntryCharacter)
                            break;
                    }
                    else  // Check as regular character
                    {
                        // The literal comparison is exact, with no case folding.
                        if (hc.Character != match[matchIndex])
                            break;

                    }
                }

                // Compare match buffer length with presentation space
                if (matchIndex < match.Length)
                    return false;
            }

            // Reached only when every entry matched in full.
            return true;
        }

        public virtual MatchResult MatchMoving(PresentationSpace ps)
        {
            // For efficiency we'll limit searching to rows/columns large enough to
            // fit the match text.
            var maxRowOffset = ps.Rows - WindowHeight;
            // Example used below: a 24x80 screen and a 10x40 window give maximum offsets of 14
            // rows and 40 columns.
            var maxColumnOffset = ps.Columns - WindowWidth;

            // For moving we only use the first match string
            if (m_IdStrings.Count == 0)
                return new MatchResult(false, -1);

            // Only the first entry steers the search; Match later checks all entries at the
            // candidate position.
            var idString = m_IdStrings[0];

            // Initialize our row offset to indicate the min and max row offset to try.
            // (We assume that the minimum is 0 and the maximum is maxRowOffset)
            var startRowOffset = idString.Row - WindowRow;
            var defaultRowOffset = startRowOffset;  // Always search this row first
            // Example: an entry at row 6 in a window at row 5 gives a start offset of 1 and an end
            // offset of 14+1 = 15.
            var endRowOffset = maxRowOffset + startRowOffset;

            // Do the same for column
            var startColumnOffset = idString.Column - WindowColumn;
            var defaultColumnOffset = startColumnOffset;
            // The column range also adds the match length minus one. With the entry at column 12,
            // window column 10 and a 4-character match, the range runs from 2 to 40+2+3 = 45.
            var endColumnOffset = maxColumnOffset + startColumnOffset + idString.Match.Length - 1;

            // Constrain the values so they are acceptable when passed into Match()
            var rowOffset = Math.Min(Math.Max(defaultRowOffset, 0), ps.Rows - 1);

            // Every bound is clamped into the screen. In the example, rows 1 to 15 and columns 2
            // to 45 are already inside it. A negative start would rise to 0, and an end past the
            // screen would drop to the last row or column. Rows above the default row are never
            // searched.
            endRowOffset = Math.Max(endRowOffset, 0);
            endRowOffset = Math.Min(endRowOffset, ps.Rows - 1);

            endColumnOffset = Math.Max(endColumnOffset, 0);
            endColumnOffset = Math.Min(endColumnOffset, ps.Columns - 1);

            defaultColumnOffset = Math.Max(defaultColumnOffset, 0);
            defaultColumnOffset = Math.Min(defaultColumnOffset, ps.Columns - 1);

            for (int row = rowOffset; row <= endRowOffset; row++)
            {
                int foundColumnOffset = -1;

                // Searches one row between the two column bounds for the match text; a negative
                // result is treated as not found on that row.
                foundColumnOffset = ps.SearchRow(idString.Match, row, defaultColumnOffset, endColumnOffset);

                // If the first part of the match is found, try using this as the match
                if (foundColumnOffset >= 0)
                {
                    // Ok, it matches, but now we have to determine an specific row and column offset based on the search
                    var newRow = row - idString.Row;
                    // Converts the found position back into offsets from the stored entry. Finding
                    // it at row 8, column 20, with the entry stored at row 6, column 12, gives
                    // offsets 2 and 8.
                    var newColumn = foundColumnOffset - idString.Column;

                    // Only the first hit in each row is tried. Match then checks every entry and
                    // its field attributes at that position, and on failure the search moves to
                    // the next row.
                    if (Match(ps, newRow, newColumn))
                    {
                        // Compute new topleft reflecting new window location
                        var formTop = (row - startRowOffset - WindowRow) * ps.Columns + (foundColumnOffset - startColumnOffset - WindowColumn);

                        // Because startRowOffset equals the entry row minus the window row,
                        // formTop reduces to newRow times width plus newColumn. In the example
                        // this is (8-1-5)*80 + (20-2-10) = 168.
                        return new MatchResult(true, formTop);
                    }
                }
            }

            // No row gave a confirmed match. The -1 paired with false is the same value returned
            // for an empty list.
            return new MatchResult(false, -1);
        }

        /// <summary>
        /// Does the work of deserializing (called by the base class)
        /// </summary>
        /// <param name="bytes">The array containing the serialized data</param>
        protected override void InternalDeserialize(byte[] bytes)
        {
            // Discards the property count, which only callers of the public overload need.
            Deserialize(bytes, out var _);
        }

        public void Deserialize(byte[] bytes, out short propertyCount)
        {
            // Reads the fields in exactly the order Serialize writes them: length prefix
            // (skipped), locale, reserved short (skipped), four window shorts, ID count, flags,
            // property count, the property block, then the ID strings.
            propertyCount = 0;

            using (var ms = new MemoryStream(bytes))
            {
                using (var br = new BinaryReader(ms))
                {
                    // Deserializing stays raised while the fields and Flags are applied.
                    Deserializing = true;

                    // No longer stored
                    br.ReadInt16();

                    m_Locale = br.ReadUInt32();
                    // No longer stored
                    br.ReadInt16();

                    m_WindowRow = br.ReadInt16();
                    m_WindowColumn = br.ReadInt16();
                    m_WindowHeight = br.ReadInt16();
                    m_WindowWidth = br.ReadInt16();

                    var idCount = br.ReadInt16();
                    // Flags is applied through its setter, so Generic's copy into Continue happens
                    // and the explicit Continue bit then overrides it, as with any other Flags
                    // assignment.
                    Flags = (ScreenIDOptions)br.ReadUInt16();
                    // The properties and the ID strings come from the same MemoryStream. The
                    // property reader must therefore leave the stream positioned at the first ID
                    // string for DeserializeIDStrings to read correctly.
                    propertyCount = br.ReadInt16();

                    // Deserialize the variable outputs
                    DeserializeProperties(ms, propertyCount);

                    // Deserialize the ScreenIDs
                    DeserializeIDStrings(br, idCount);

                    Deserializing = false;
                }
            }
        }

        private void DeserializeProperties(MemoryStream memoryStream, short sProps)
        {
            // Note that we use memoryStream for the property reading and br for everything else.

            // We use a buffer to avoid performance issues
            var bufferStream = new BufferReader(memoryStream);
            // Holds the most recent failure. Reading continues through every property and the
            // exception is rethrown at the end. If the third of five properties fails, the fourth
            // and fifth are still read, the item is marked invalid, and then the error surfaces.
            Exception exception = null;

            using (var pr = new PropertyReader(bufferStream))
            {
                for (int i = 0; i < sProps; i++)
                {
                    // The header is read outside the try, so a failure while reading a header
                    // propagates at once instead of being collected.
                    var hdrProp = pr.NextHeader();

                    try
                    {
                        switch ((PropertyIDValues)hdrProp.Code())
                        {
                            case PropertyIDValues.Name:
                                // Text properties are UTF-16 with a trailing NUL, which Serialize
                                // appends and this line trims.
                                m_Name = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.Author:
                                m_Author = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.Comments:
                                m_Comments = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.DateCreated:
                                // Dates are stored as 64-bit Windows file times in UTC.
                                // FromFileTimeUtc yields UTC-kind values, which the getters
                                // convert to local time.
                                var fileTime = BitConverter.ToInt64(hdrProp.ReadBuffer(), 0);
                                m_DateCreated = DateTime.FromFileTimeUtc(fileTime);
                                break;

                            case PropertyIDValues.DateModified:
                                fileTime = BitConverter.ToInt64(hdrProp.ReadBuffer(), 0);
                                m_DateModified = DateTime.FromFileTimeUtc(fileTime);
                                break;

                            case PropertyIDValues.ModifiedBy:
                                m_ModifiedBy = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.Company:
                                m_Company = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.ClientType:
                                m_ClientType = (ClientTypes)hdrProp.ReadShort();
                                // Convert from old flag to new flag
                                if ((m_ClientType & ClientTypes.MobileClient)!=0)
                                {
                                    m_ClientType &= ~ClientTypes.MobileClient;
                                    m_ClientType |= ClientTypes.ThinClient;
                                }
                                break;

                            case PropertyIDValues.HostLibrary:
                                m_HostLibrary = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.DisplayFile:
                                m_DisplayFile = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            case PropertyIDValues.RecordFormat:
                                m_RecordFormat = Encoding.Unicode.GetString(hdrProp.ReadBuffer()).TrimEnd('\0');
                                break;

                            // Accepted but not stored; Serialize always writes it.
                            case PropertyIDValues.Revision:
                                break;

                            // An unknown property code fails only that property. The item is then
                            // marked invalid and the error is rethrown after the loop.
                            default:
                                throw new InvalidOperationException();  // We know that every P has data
                        }
                    }
                    catch (Exception e)
                    {
                        // IsInvalid is set through its setter, so the Flags and FlagsInt
                        // notifications fire for the failure.
                        IsInvalid = true;
                        exception = e;

                    }
                } // End of for (i < sPs)
            }

            if (exception != null)
                throw exception;
        }

        private void DeserializeIDStrings(BinaryReader br, short sIDs)
        {
            // Deserialize the screen IDStrings
            for (int i = 0; i < sIDs; i++)
            {
                // Each entry is two shorts, row then column, followed by UTF-16 text read two
                // bytes at a time until a NUL unit. Entries are appended to the existing list, so
                // the list should be empty before this runs.
                var id = new IdString()
                {
                    Row = br.ReadInt16(),
                    Column = br.ReadInt16(),
                };

                StringBuilder sb = new StringBuilder();
                var str = Encoding.Unicode.GetString(br.ReadBytes(2));
                while (str != "\0")
                {
                    sb.Append(str);
                    str = Encoding.Unicode.GetString(br.ReadBytes(2));
                }
                id.Match = sb.ToString();
                m_IdStrings.Add(id);
            } // End of for (strings)
        }

        /// <summary>
        /// Serializes this object into a byte array
        /// </summary>
        /// <returns>Byte array</returns>
        public override byte[] Serialize()
        {
            // Builds the record in a growable list and prepends its length at the end, because the
            // total size is known only once everything has been written.
            var bytes = new List<byte>();

            // Fixed length fields
            bytes.AddRange(BitConverter.GetBytes(m_Locale));

            // Reserved, was PS Count
            bytes.AddRange(BitConverter.GetBytes((short)1200));

            bytes.AddRange(BitConverter.GetBytes(m_WindowRow));
            bytes.AddRange(BitConverter.GetBytes(m_WindowColumn));
            bytes.AddRange(BitConverter.GetBytes(m_WindowHeight));
            bytes.AddRange(BitConverter.GetBytes(m_WindowWidth));
            // The ID count is written before the property block so that Deserialize knows how many
            // entries follow it.
            bytes.AddRange(BitConverter.GetBytes((short)(m_IdStrings.Count)));
            // The mask 0xDFFF clears bit 0x2000 of the flags before storing; all other bits below
            // 0x10000 are kept, and the cast truncates the value to 16 bits.
            bytes.AddRange(BitConverter.GetBytes((ushort)(((uint)Flags) & 0xDFFF)));

#region Variable length fields

            // Properties go into a separate buffer so that their count can be written ahead of
            // their bytes.
            var bw = new BufferWriter();
            using (var pw = new PropertyWriter(bw))
            {
                // Each text value gets a trailing NUL, which DeserializeProperties trims; a null
                // value concatenates to just the NUL.
                pw.WriteBuffer((short)PropertyIDValues.Name, Encoding.Unicode.GetBytes(m_Name + "\0"));
                pw.WriteBuffer((short)PropertyIDValues.Author, Encoding.Unicode.GetBytes(m_Author + "\0"));

                // Optional properties are omitted when empty, and the reader then leaves the
                // matching field unchanged.
                if (!string.IsNullOrEmpty(m_Comments))
                    pw.WriteBuffer((short)PropertyIDValues.Comments, Encoding.Unicode.GetBytes(m_Comments + "\0"));

                // Reading DateCreated here stores the current time when no creation date was set,
                // so serializing fixes that date.
                var fileTime = DateCreated.ToFileTimeUtc();
                pw.WriteBuffer((short)PropertyIDValues.DateCreated, BitConverter.GetBytes(fileTime));

                fileTime = DateModified.ToFileTimeUtc();
                pw.WriteBuffer((short)PropertyIDValues.DateModified, BitConverter.GetBytes(fileTime));

                pw.WriteBuffer((short)PropertyIDValues.Revision, Encoding.Unicode.GetBytes("1" + "\0"));

                pw.WriteBuffer((short)PropertyIDValues.ModifiedBy, Encoding.Unicode.GetBytes(m_ModifiedBy + "\0"));
                pw.WriteBuffer((short)PropertyIDValues.Company, Encoding.Unicode.GetBytes(m_Company + "\0"));

                // ClientType is written as a short with whatever bits it holds; the reader
                // converts bit 4 into ThinClient.
                pw.WriteShort((short)PropertyIDValues.ClientType, (short)m_ClientType);

                // Serialize new custom properties
                if (!string.IsNullOrEmpty(m_HostLibrary))
                    pw.WriteBuffer((short)PropertyIDValues.HostLibrary, Encoding.Unicode.GetBytes(m_HostLibrary + "\0"));

                if (!string.IsNullOrEmpty(m_DisplayFile))
                    pw.WriteBuffer((short)PropertyIDValues.DisplayFile, Encoding.Unicode.GetBytes(m_DisplayFile + "\0"));

                if (!string.IsNullOrEmpty(m_RecordFormat))
                    pw.WriteBuffer((short)PropertyIDValues.RecordFormat, Encoding.Unicode.GetBytes(m_RecordFormat + "\0"));

                // Written only after every property, because PropertiesWrittenCount is known only
                // then. The count comes before the buffered bytes so that the reader can loop over
                // that many headers.
                bytes.AddRange(BitConverter.GetBytes((short)pw.PropertiesWrittenCount));

                bytes.AddRange(bw.Buffer);
            }

            // Serialize the Screen ID strings
            foreach (var idstr in m_IdStrings)
            {
                bytes.AddRange(BitConverter.GetBytes(idstr.Row));
                bytes.AddRange(BitConverter.GetBytes(idstr.Column));
                // Each match string ends with a NUL, which DeserializeIDStrings uses as the
                // terminator, so match text must not itself contain a NUL character.
                bytes.AddRange(Encoding.Unicode.GetBytes(idstr.Match + "\0"));
            }

#endregion Variable length fields

            // Now prepend byte count - plus an extra for the length itself which is a short
            bytes.InsertRange(0, BitConverter.GetBytes((short)(bytes.Count + 2)));

            // The prefix counts itself: a body of 100 bytes gets a prefix of 102.
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns this object as an XML element
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            // Produces the layout that the XML constructor reads. Dates are written in UTC. When a
            // date is unset, the current UTC time is written but not stored, unlike the getters,
            // which store it.
            var domForm = new XElement("Form",
                    new XAttribute("version", "10.0"),
                    new XElement("Name", m_Name),
                    new XElement("Window",
                        new XAttribute("row", m_WindowRow),
                        new XAttribute("column", m_WindowColumn),
                        new XAttribute("height", m_WindowHeight),
                        new XAttribute("width", m_WindowWidth)),
                    new XElement("Author", m_Author),
                    new XElement("Company", m_Company),
                    new XElement("Created", new XAttribute("date", (m_DateCreated ?? DateTime.UtcNow).ToUniversalTime())),
                    new XElement("Modified", new XAttribute("date", (m_DateModified ?? DateTime.UtcNow).ToUniversalTime()), new XAttribute("by", m_ModifiedBy)),
                    new XElement("ClientType", m_ClientType),
                    new XElement("Locale", (int)m_Locale),
                    new XElement("Comments", m_Comments));

            // HasPS is always written because the reader requires it whenever <Options> exists;
            // the other options appear only when true.
            var domOptions = new XElement("Options", new XElement("HasPS", HasPs));
            if (IsInvalid)
                domOptions.Add(new XElement("Invalid", true));
            if (IgnorePos)
                domOptions.Add(new XElement("IgnorePosition", true));
            if (Generic)
                domOptions.Add(new XElement("Generic", true));
            if (Continue)
                domOptions.Add(new XElement("Continue", true));
            if (Preserve)
                domOptions.Add(new XElement("Preserve", true));
            if (Moving)
                domOptions.Add(new XElement("Moving", true));
            if (Use24x80)
                domOptions.Add(new XElement("Use24x80", true));
            if (IsMasterForm)
                domOptions.Add(new XElement("MasterForm", true));
            if (IsGeneratedForm)
                domOptions.Add(new XElement("GeneratedForm", true));
            // One <Verify> element holds both flags, and it is written when either flag is set.
            if (IsVerified1 || IsVerified2)
                domOptions.Add(new XElement("Verify", new XAttribute("v1", IsVerified1), new XAttribute("v2", IsVerified2)));

            domForm.Add(domOptions);

            // Custom
            var domOa = new XElement("OA");
            if (!string.IsNullOrEmpty(HostLibrary))
                domOa.Add(new XAttribute("library", m_HostLibrary));
            if (!string.IsNullOrEmpty(DisplayFile))
                domOa.Add(new XAttribute("displayFile", m_DisplayFile));
            if (!string.IsNullOrEmpty(RecordFormat))
                domOa.Add(new XAttribute("recordFormat", m_RecordFormat));
            // <OA> is added only when it carries at least one attribute.
            if (domOa.HasAttributes)
                domForm.Add(domOa);

            var domIDStrings = new XElement("ScreenIDs");
            foreach (var id in IdStrings)
            {
                var match = id.Match;
                // Reverse of the constructor's mapping: wildcard characters are turned into
                // printable glyphs for the XML attribute.
                match = match.Replace((char)ScreenIDCharacters.ProtectedAttribute, '◘');
                match = match.Replace((char)ScreenIDCharacters.EntryAttribute, '◙');
                match = match.Replace((char)ScreenIDCharacters.EntryCharacter, '‗');
                match = match.Replace('\uFFFE', '◄');
                match = match.Replace('\uFFFF', '►');
                domIDStrings.Add(new XElement("ID", new XAttribute("row", id.Row), new XAttribute("column", id.Column), new XAttribute("match", match)));
            }
            domForm.Add(domIDStrings);

            return domForm;
        }

        #endregion

        #region IScreenIDItem members
        void ICopyable.CopyFrom(ICopyable item)
        {
            // Any argument that is not a ScreenID arrives as null, and CopyFrom then throws
            // NullReferenceException on its first field access.
            CopyFrom(item as ScreenID);
        }

        public void CopyFrom(ScreenID item)
        {
            // Copies the fields directly, without going through the setters, so there is no
            // per-field change marking. The full set of notifications is raised afterwards in one
            // pass.
            m_Name = item.m_Name;
            m_Author = item.m_Author;
            m_Comments = item.m_Comments;
            m_DateCreated = item.m_DateCreated;
            m_DateModified = item.m_DateModified;
            m_ModifiedBy = item.m_ModifiedBy;
            m_Company = item.m_Company;
            m_ClientType = item.m_ClientType;
            m_Locale = item.m_Locale;
            m_WindowRow = item.m_WindowRow;
            m_WindowColumn = item.m_WindowColumn;
            m_WindowHeight = item.m_WindowHeight;
            m_WindowWidth = item.m_WindowWidth;
            m_HasNoPS = item.m_HasNoPS;
            m_IgnorePos = item.m_IgnorePos;
            m_Generic = item.m_Generic;
            m_Continue = item.m_Continue;
            m_Preserve = item.m_Preserve;
            m_Moving = item.m_Moving;
            m_Use24x80 = item.m_Use24x80;
            m_MasterForm = item.m_MasterForm;
            m_IsInvalid = item.IsInvalid;
            m_GeneratedForm = item.m_GeneratedForm;
            m_IsVerified1 = item.m_IsVerified1;
            m_IsVerified2 = item.m_IsVerified2;
            m_HostLibrary = item.m_HostLibrary;
            m_DisplayFile = item.m_DisplayFile;
            m_RecordFormat = item.m_RecordFormat;
            // ConflictingID is copied as a reference to the same object.
            m_ConflictingID = item.ConflictingID;

            // This item keeps its own list instance and refills it with the source's entries, so
            // outside references to IdStrings stay valid.
            m_IdStrings.Clear();
            m_IdStrings.AddRange(item.m_IdStrings);

            // Every public property, including the derived ones, is announced because any of them
            // may have changed.
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsAddedForm));
            OnPropertyChanged(nameof(IsHostForm));
            OnPropertyChanged(nameof(IsHostPopupForm));
            OnPropertyChanged(nameof(IsMasterForm));
            OnPropertyChanged(nameof(IsGeneratedForm));
            OnPropertyChanged(nameof(Generic));
            OnPropertyChanged(nameof(Continue));
            OnPropertyChanged(nameof(IgnorePos));
            OnPropertyChanged(nameof(Preserve));
            OnPropertyChanged(nameof(Moving));
            OnPropertyChanged(nameof(Use24x80));
            OnPropertyChanged(nameof(IsInvalid));
            OnPropertyChanged(nameof(Flags));
            OnPropertyChanged(nameof(FlagsInt));
            OnPropertyChanged(nameof(NoClients));
            OnPropertyChanged(nameof(AnyClient));
            OnPropertyChanged(nameof(SmartClients));
            OnPropertyChanged(nameof(ThinClients));
            OnPropertyChanged(nameof(Author));
            OnPropertyChanged(nameof(DateCreated));
            OnPropertyChanged(nameof(DateModified));
            OnPropertyChanged(nameof(ModifiedBy));
            OnPropertyChanged(nameof(Company));
            OnPropertyChanged(nameof(Comments));
            OnPropertyChanged(nameof(AllLocales));
            OnPropertyChanged(nameof(Locale));
            OnPropertyChanged(nameof(CultureInfo));
            OnPropertyChanged(nameof(WindowColumn));
            OnPropertyChanged(nameof(WindowHeight));
            OnPropertyChanged(nameof(WindowRow));
            OnPropertyChanged(nameof(WindowWidth));
            OnPropertyChanged(nameof(IdStrings));
            OnPropertyChanged(nameof(IdStringsAsString));
            OnPropertyChanged(nameof(HostLibrary));
            OnPropertyChanged(nameof(DisplayFile));
            OnPropertyChanged(nameof(RecordFormat));
            OnPropertyChanged(nameof(ConflictingID));
        }
        #endregion IScreenIDItem members

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }
        public ScreenID Clone()
        {
            // The clone shares table and key with the source and then receives every field through
            // CopyFrom.
            var screenId = new ScreenID {DbTable = DbTable, Key = Key};
            screenId.CopyFrom(this);
            return screenId;
        }

        #endregion

        #region Database Methods

        public override bool Lock()
        {
            // An item whose key is not yet in the table has nothing to lock, so success is
            // returned without changing LockState.
            if (!DbTable.Contains(Key))
                return true;

            try
            {
                // Any exception from SemLock is caught and reported as LockFailed together with a
                // false return.
                DbTable.SemLock(Key);
                LockState = LockStates.IsLocked;
                return true;
            }
            catch
            {
                LockState = LockStates.LockFailed;
                return false;
            }
        }

        public override bool Unlock()
        {
            // Only a lock held by this item is released; otherwise unlocking does nothing and
            // reports success.
            if (!IsLockedByUs)
                return true;

            try
            {
                DbTable.SemUnlock(Key);
                LockState = LockStates.IsUnlocked;
                return true;
            }
            catch
            {
                LockState = LockStates.LockFailed;
                return false;
            }
        }

        public override void Delete()
        {
            throw new InvalidOperationException("ScreenID should be deleted through the ScreenIDCollection class.");
        }

        public override string ToString()
        {
            // Returns the name, which can be null for an item read from XML without a Name
            // element.
            return Name;
        }
        #endregion Database Methods

        #region Overrides

        /// <summary>
        /// Determines if this form equals another object. If the equality of a few properties like DisplayFile and RecordFormat
        /// don't match for this is not considered the same form.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            if (obj is ScreenID sid)
            {
                if (ReferenceEquals(this, sid))
                    return true;

                // Two items with no keys fall back to the base comparison; once either has a key,
                // the fields are compared.
                if (string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(sid.Key))
                    return base.Equals(obj);

                // The FlagsInt comparison covers every option bit, including the generated-form
                // bit, so the branch below runs only when both items agree on being generated.
                if (Key != sid.Key || Name != sid.Name || Locale != sid.Locale ||
                    WindowRow != sid.WindowRow || WindowColumn != sid.WindowColumn ||
                    WindowWidth != sid.WindowWidth || WindowHeight != sid.WindowHeight ||
                    FlagsInt != sid.FlagsInt)
                    return false;

                // Generated forms don't have ScreenIDs defined
                if (IsGeneratedForm)
                {
                    // For generated forms the ID strings are ignored and the three OA fields
                    // decide; for other forms those three fields are ignored.
                    if (HostLibrary != sid.HostLibrary || DisplayFile != sid.DisplayFile ||
                        RecordFormat != sid.RecordFormat)
                        return false;
                }
                else
                {
                    // Must have same number of ID strings
                    if (m_IdStrings.Count != sid.m_IdStrings.Count)
                        return false;

                    // Compare each one
                    for (var i = 0; i < m_IdStrings.Count; i++)
                    {
                        // The comparison is order-sensitive: the same entries in a different order
                        // compare unequal.
                        if (m_IdStrings[i].Row != sid.m_IdStrings[i].Row ||
                            m_IdStrings[i].Column != sid.m_IdStrings[i].Column ||
                            m_IdStrings[i].Match != sid.m_IdStrings[i].Match)
                            return false;
                    }
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Fields are combined with XOR, so equal values cancel in pairs. For example, swapping
            // window row 5 and column 3 for row 3 and column 5 gives the same hash.
            int hash = 0;

            // Only the first entry contributes, through its ToString.
            if (m_IdStrings.Count > 0)
                hash ^= m_IdStrings[0].ToString().GetHashCode();

            // A blank or whitespace-only key contributes nothing.
            hash ^= !string.IsNullOrWhiteSpace(Key) ? Key.GetHashCode() : 0;
            hash ^= FlagsInt;
            hash ^= (int)m_Locale;
            hash ^= m_Name.GetHashCode();
            hash ^= m_WindowColumn;
            hash ^= m_WindowHeight;
            hash ^= m_WindowRow;
            hash ^= m_WindowWidth;
            return hash;
        }
        #endregion Overrides

        /// <summary>
        /// This is the property IDs for serializing this object.
        /// </summary>
        public enum PropertyIDValues : short
        {
            /// <summary>
            /// These codes are the tags stored in the binary property block. Changing a value makes
            /// existing data unreadable, because an unknown code makes DeserializeProperties mark
            /// the item invalid and throw.
            /// </summary>
            Name = 10,
            Author = 11,
            Comments = 12,
            DateCreated = 13,
            DateModified = 14,
            Revision = 15,
            ModifiedBy = 16,
            Company = 17,
            ClientType = 18,
            /// <summary>
            /// Codes 100 to 102 are written only when their strings are non-empty.
            /// </summary>
            HostLibrary = 100,
            DisplayFile = 101,
            RecordFormat = 102,
        }
    }
}
