/*
 * Describes the settings document as a tree of XmlSerializer-mapped types. The root class maps to
 * a "settings" element, and each of its fields maps to a named child element that holds one of the
 * nested structs. Those structs map their own fields to leaf elements. Element names come from the
 * attributes rather than the member names, so renaming a member leaves the XML format unchanged,
 * while changing an ElementName stops existing documents from binding. The constructor assigns
 * default instances to most groups. Because every group is a struct, the groups it skips already
 * hold default values.
 */
using System;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using ixrinia.Utilities;

namespace obderio.Web.Configuration
{
    [XmlRoot(ElementName = "settings")]
    public class HttpConfiguration
    {
        /// <summary>
        /// User preferences under "preferences". Some fields bind to XML names unlike their own:
        /// StartupOption reads "startupradio" and ViewMode reads "viewmoderadio", and the attribute
        /// name is the one that counts.
        /// </summary>
        public struct PreferencesSettings
        {
            [XmlElement(ElementName = "gridoption")]
            public string GridOption;

            [XmlElement(ElementName = "commandentry")]
            public string CommandEntry;

            [XmlElement(ElementName = "connectionname")]
            public string ConnectionName;

            [XmlElement(ElementName = "startupmacro")]
            public string StartupMacro;

            [XmlElement(ElementName = "startupradio")]
            public string StartupOption;

            [XmlElement(ElementName = "viewmoderadio")]
            public string ViewMode;

            [XmlElement(ElementName = "showimages")]
            public string ShowImages;

            [XmlElement(ElementName = "showfunctionkey")]
            public string ShowFunctionkey;

            /// <summary>
            /// Not nullable, so it is always written, and a document without this element leaves it
            /// at 0.
            /// </summary>
            [XmlElement(ElementName = "redirectiondelay")]
            public int RedirectionDelay;

            /// <summary>
            /// XmlSerializer pairs a public bool named after a member plus "Specified" with that
            /// member and omits the element when the bool is false. A null WaitForScreenDelay
            /// therefore writes no "waitforscreendelay" element. The property has no setter, so it
            /// always follows the field.
            /// </summary>
            public bool WaitForScreenDelaySpecified => WaitForScreenDelay != null;

            [XmlElement(ElementName = "waitforscreendelay")]
            public int? WaitForScreenDelay;

            /// <summary>
            /// Unlike the neighbouring nullable ints, this field has no Specified companion, so its
            /// null case follows XmlSerializer's default handling for nullable values.
            /// </summary>
            [XmlElement(ElementName = "scalingfactor")]
            public int? ScalingFactor;

            public bool IntermediateWaitSpecified => IntermediateWait != null;

            /// <summary>
            /// This element name is camel-cased, unlike its neighbours. XML names are
            /// case-sensitive, so an element spelled "intermediatewait" would not bind here.
            /// </summary>
            [XmlElement(ElementName = "intermediateWait")]
            public int? IntermediateWait;

            public bool SuppressBrowseScreenSpecified => SuppressBrowseScreen != null;

            [XmlElement(ElementName = "suppressbrowsescreen")]
            public bool? SuppressBrowseScreen;

            /// <summary>
            /// Kept as a TimeSpan for code but excluded from XML; KeepAliveSeconds below is the
            /// form that is serialized.
            /// </summary>
            [XmlIgnore]
            public TimeSpan? KeepAlive { get; set; }

            [XmlElement(ElementName = "keepalive")]
            public int? KeepAliveSeconds
            {
                // Truncates to whole seconds, so a KeepAlive of 90.7 seconds is written as 90, and
                // null stays null.
                get { return KeepAlive == null ? (int?) null : (int) KeepAlive.Value.TotalSeconds; }
                // Reading 90 sets KeepAlive to 00:01:30, and a missing or null value clears it.
                set { KeepAlive = value == null ? (TimeSpan?) null : TimeSpan.FromSeconds(value.Value); }
            }

            [XmlElement(ElementName = "timeoutretrylimit")]
            public int? TimeoutRetryLimit;
        }

        /// <summary>
        /// GraphicalBackgroundColours holds one colour string per screen element kind, while the
        /// emulator colours are kept as a single string.
        /// </summary>
        public struct AppearanceSettings
        {
            [XmlElement(ElementName = "graphical")]
            public GraphicalBits GraphicalBackgroundColours;

            [XmlElement(ElementName = "emulator")]
            public string EmulatorForegroundColours;
        }

        /// <summary>
        /// Every background value, including opacity, size and tile, is a raw string, so no format
        /// is checked when the document is read.
        /// </summary>
        public struct BackgroundSettings
        {
            [XmlElement(ElementName = "picture")]
            public string BackgroundPicture;

            [XmlElement(ElementName = "alignment")]
            public string BackgroundAlign;

            [XmlElement(ElementName = "color")]
            public string BackgroundColor;

            [XmlElement(ElementName = "quality")]
            public string BackgroundQuality;

            [XmlElement(ElementName = "size")]
            public string BackgroundSize;

            [XmlElement(ElementName = "tile")]
            public string BackgroundTile;

            [XmlElement(ElementName = "opacity")]
            public string BackgroundOpacity;

            [XmlElement(ElementName = "usemaskcolor")]
            public string BackgroundUseMaskcolor;

            [XmlElement(ElementName = "maskcolor")]
            public string BackgroundMaskcolor;
        }

        /// <summary>
        /// Both values are strings rather than numbers, so any text in these elements is accepted.
        /// </summary>
        public struct CommandsSettings
        {
            [XmlElement(ElementName = "commandmax")]
            public string CommandMax;

            [XmlElement(ElementName = "commandhistory")]
            public string CommandHistory;
        }

        /// <summary>
        /// Trace switches. Each one is a plain bool, so a missing element reads as false and every
        /// flag is always written out.
        /// </summary>
        public struct DebugSettings
        {
            [XmlElement(ElementName = "tracing")]
            public bool Tracing;

            [XmlElement(ElementName = "recognition")]
            public bool Recognition;

            [XmlElement(ElementName = "fieldtable")]
            public bool FieldTable;

            [XmlElement(ElementName = "layout")]
            public bool Layout;

            [XmlElement(ElementName = "ehllapi")]
            public bool Ehllapi;

            [XmlElement(ElementName = "commsapi")]
            public bool CommsApi;

            [XmlElement(ElementName = "datastream")]
            public bool DataStream;

            [XmlElement(ElementName = "printdatastream")]
            public bool PrintDataStream;

            [XmlElement(ElementName = "transactionplayer")]
            public bool TransactionPlayer;

            [XmlElement(ElementName = "openaccess")]
            public bool OpenAccess;
        }

        /// <summary>
        /// Groups the appearance, background and menu settings as nested elements, alongside the
        /// layout compatibility string and the aspect-ratio flags for the two screen sizes.
        /// </summary>
        public struct DisplaySettings
        {
            [XmlElement(ElementName = "appearance")]
            public AppearanceSettings Appearance;

            [XmlElement(ElementName = "background")]
            public BackgroundSettings BackGround;

            [XmlElement(ElementName = "menus")]
            public MenusSettings Menus;

            [XmlElement(ElementName = "layoutcompatibility")]
            public string LayoutCompatibility;

            [XmlElement(ElementName = "maintain24x80fontaspectratio")]
            public bool Maintain24x80FontAspectRatio;

            [XmlElement(ElementName = "maintain27x132fontaspectratio")]
            public bool Maintain27x132FontAspectRatio;
        }

        public struct GeneralSettings
        {
            [XmlElement(ElementName = "googlemapsapikey")]
            public string GoogleMapsApiKey;
        }

        /// <summary>
        /// One string per kind of screen element, all held under the "graphical" element of the
        /// appearance group.
        /// </summary>
        public struct GraphicalBits
        {
            [XmlElement(ElementName = "background")]
            public string Background;

            [XmlElement(ElementName = "unknownprotected")]
            public string UnknownProtected;

            [XmlElement(ElementName = "unknownentrycapable")]
            public string UnknownEntryCapable;

            [XmlElement(ElementName = "fixedprotected")]
            public string FixedProtected;

            [XmlElement(ElementName = "fixedentrycapable")]
            public string FixedEntryCapable;

            [XmlElement(ElementName = "menuheading")]
            public string MenuHeading;

            [XmlElement(ElementName = "menuitem")]
            public string MenuItem;

            [XmlElement(ElementName = "message")]
            public string Message;

            [XmlElement(ElementName = "instruction")]
            public string Instruction;

            [XmlElement(ElementName = "helptext")]
            public string HelpText;

            [XmlElement(ElementName = "fieldprompt")]
            public string FieldPrompt;

            [XmlElement(ElementName = "outputfield")]
            public string OutputField;

            [XmlElement(ElementName = "url")]
            public string Url;

            [XmlElement(ElementName = "entryfield")]
            public string Entryfield;

            [XmlElement(ElementName = "multilineentryfield")]
            public string MultilineEntryfield;

            [XmlElement(ElementName = "optionfield")]
            public string OptionField;

            [XmlElement(ElementName = "checkfield")]
            public string CheckField;

            [XmlElement(ElementName = "subfileheading")]
            public string SubfileHeading;

            [XmlElement(ElementName = "subfiledata")]
            public string SubfileData;

            [XmlElement(ElementName = "subfiledataalternate")]
            public string SubfileDataalternate;

            [XmlElement(ElementName = "subfileentryfield")]
            public string SubfileEntryfield;

            [XmlElement(ElementName = "subfileoption")]
            public string SubfileOption;

            [XmlElement(ElementName = "functionkey")]
            public string FunctionKey;

            [XmlElement(ElementName = "pushbutton")]
            public string PushButton;

            [XmlElement(ElementName = "hovercolor")]
            public string HoverColor;

            [XmlElement(ElementName = "fieldchoice")]
            public string FieldChoice;

            [XmlElement(ElementName = "screentitle")]
            public string ScreenTitle;

            [XmlElement(ElementName = "screeninfo")]
            public string ScreenInfo;
        }

        public struct MenusSettings
        {
            [XmlElement(ElementName = "picture")]
            public string MenusPicture;

            [XmlElement(ElementName = "hover")]
            public string MenusHover;

            [XmlElement(ElementName = "down")]
            public string MenusDown;

            [XmlElement(ElementName = "disabled")]
            public string MenusDisabled;

            [XmlElement(ElementName = "usemaskcolor")]
            public string MenusUseMaskcolor;

            [XmlElement(ElementName = "maskcolor")]
            public string MenusMaskcolor;

            [XmlElement(ElementName = "shownumbers")]
            public string MenusShownumbers;
        }

        /// <summary>
        /// Each history array is written as a wrapper element with one child per entry. For
        /// example, two local entries give a "localhistory" element that holds two
        /// "localhistoryitem" elements.
        /// </summary>
        public struct RepositorySettings
        {
            [XmlElement(ElementName = "local")]
            public string LocalSidFile;

            [XmlArray("localhistory")]
            [XmlArrayItem("localhistoryitem")]
            public string[] LocalSidFileHistory;

            [XmlElement(ElementName = "shared")]
            public string SharedSidFile;

            [XmlArray("sharedhistory")]
            [XmlArrayItem("sharedhistoryitem")]
            public string[] SharedSidFileHistory;
        }

        /// <summary>
        /// Admin user names are held as "username" children of an "admins" element.
        /// </summary>
        public struct RoleManagerSettings
        {
            [XmlArray("admins")]
            [XmlArrayItem("username")]
            public string[] Admins;
        }

        public struct SignOnSettings
        {
            [XmlElement(ElementName = "username")]
            public string SignonUsername;

            [XmlElement(ElementName = "password")]
            public string SignonPassword;
        }

        public struct SkinsSettings
        {
            [XmlElement(ElementName = "activeskin")]
            public string ActiveSkin;
        }

        public struct WebServicesSettings
        {
            [XmlElement(ElementName = "namespace")]
            public string Namespace;
        }


        /// <summary>
        /// The order of these fields sets the order of child elements when XmlSerializer writes the
        /// document.
        /// </summary>
        [XmlElement(ElementName = "repository")]
        public RepositorySettings Repository;

        [XmlElement(ElementName = "skins")]
        public SkinsSettings Skins;

        [XmlElement(ElementName = "signon")]
        public SignOnSettings SignOn;

        [XmlElement(ElementName = "general")]
        public GeneralSettings General;

        [XmlElement(ElementName = "display")]
        public DisplaySettings Display;

        [XmlElement(ElementName = "commands")]
        public CommandsSettings Commands;

        [XmlElement(ElementName = "preferences")]
        public PreferencesSettings Preferences;

        [XmlElement(ElementName = "rolemanager")]
        public RoleManagerSettings RoleManager;

        [XmlElement(ElementName = "debug")]
        public DebugSettings Debug;

        [XmlElement(ElementName = "webservices")]
        public WebServicesSettings WebServices;

        /// <summary>
        /// Calling new on a struct yields all-default values, the same values the fields already
        /// hold. These assignments therefore reset the groups rather than fill them. Skins and
        /// General are not assigned and keep their defaults.
        /// </summary>
        public HttpConfiguration()
        {
            Debug = new DebugSettings();
            Preferences = new PreferencesSettings();
            SignOn = new SignOnSettings();
            Commands = new CommandsSettings();
            Display = new DisplaySettings
            {
                Appearance = new AppearanceSettings(),
                BackGround = new BackgroundSettings(),
                Menus = new MenusSettings()
            };
            // Display and Appearance are fields, not properties, so this assigns into the stored
            // struct in place. If either were a property, the compiler would reject a change to
            // the copy it returns.
            Display.Appearance.GraphicalBackgroundColours = new GraphicalBits();
            Repository = new RepositorySettings();
            RoleManager = new RoleManagerSettings();
            WebServices = new WebServicesSettings();
        }
    }
}
