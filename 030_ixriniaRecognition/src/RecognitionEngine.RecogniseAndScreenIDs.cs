/*
 * Recognises one host screen. Recognise points the engine at the screen, resets its window and
 * flag state, and can match the screen against repository screen IDs, loading the match plus any
 * chained continuation IDs. It then builds fields from the presentation space and runs a fixed
 * order of Check passes that split, reclassify and zap fields before they are mapped to rows and
 * columns. The passes share instance state set up at the start (m_Screen, m_Locale, m_HostPage and
 * the locale-filtered repository records), so that setup must come first. Static helpers decide
 * whether display switches hide a field, and static debug flags read once from app settings gate
 * trace output.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using FieldClassType = ixrinia.Repository.Interfaces.FieldClass;

namespace ixrinia.Recognition
{
    public partial class RecognitionEngine
    {
        #region Properties

        // Debugging flags.

        private static bool FULLDUMP { get; set; }
        /// <summary>
        /// Like FULLDUMP, each flag starts false and changes only when LoadFromAppConfig finds its
        /// app setting and the value parses as a boolean. Because the flags are static, one setting
        /// applies to every engine instance.
        /// </summary>
        private static bool DEBUG_BORDERS { get; set; }
        private static bool DEBUG_CHOICES { get; set; }
        private static bool DEBUG_ERRMSG { get; set; }
        private static bool DEBUG_FIELDS { get; set; }
        private static bool DEBUG_FNCKEY { get; set; }
        private static bool DEBUG_HELP { get; set; }
        private static bool DEBUG_MENU { get; set; }
        private static bool DEBUG_PROMPTS { get; set; }
        private static bool DEBUG_SUBFILE { get; set; }
        private static bool DEBUG_TITLE { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Seven keys held in one readonly array; readonly fixes the array reference, but its
        /// elements stay writable.
        /// </summary>
        private readonly VirtualKey[] m_SpecialKeys = new VirtualKey[] { VirtualKey.ENTER, VirtualKey.CLEAR, VirtualKey.ERASEEOF, VirtualKey.ERASEINP, VirtualKey.SYSREQ,
            VirtualKey.READ_NORMAL_INPUT, VirtualKey.READ_INQUIRY_MSG_ONLY };

        #endregion

        #region RTL support

        private int m_RtlDirection = 1;

        #endregion

        #region Construction

        /// <summary>
        /// Takes the repository used for screen ID, border, filter, subfile-marker and check-value
        /// lookups. When no history is passed, a fresh HostScreenHistory is created, so
        /// m_HostScreenHistory is never null after construction. Counts and row markers start at 0,
        /// menu entries and menu field slots at -1, and the menu, header and subfile flags at
        /// false, giving a blank state before the first Recognise call.
        /// </summary>
        public RecognitionEngine(IRepository repository, HostScreenHistory hostScreenHistory = null)
        {
            this.m_SidRepository = repository;
            this.m_HostScreenHistory = hostScreenHistory ?? new HostScreenHistory();

            this.m_Locale = 0;
            this.m_HostPage = 0;

            this.m_ChoiceMapLength = 0;
            this.m_MenuEntry1 = -1;
            this.m_MenuEntry2 = -1;
            this.m_MenuItemCount = 0;

            this.m_IsMenuSuspect = false;
            this.m_IsMenuKnown = false;

            this.m_SubfileCount = 0;
            this.m_iRowHdr = 0;
            this.m_iRowTop = 0;
            this.m_iMinHdr = 0;
            this.m_iMinTop = 0;
            this.m_iMaxTop = 0;
            this.m_iRowBtm = 0;
            this.m_iRowVary = 0;
            this.m_PromptCount = 0;
            this.m_IsHeaderKnown = false;
            this.m_bIsHeaderMaybe = false;
            this.m_IsSubfileKnown = false;
            this.m_IsSubfileIdentified = false;

            this.m_SubMarkers = new List<ISubMarker>();
            this.m_CheckValues = new List<ICheckValue>();
            // These start as empty arrays and lists rather than null, so code that walks them
            // before Recognise replaces or fills them sees zero items.
            this.m_Borders = new IBorder[0];
            this.m_Filters = new List<FilterAggregate>();

            // The sizes are fixed: 1025 choice-map slots, MAXMENUS menu slots, 27 entries per row
            // array and 132 per pattern array. An index past these bounds throws
            // IndexOutOfRangeException.
            this.m_ChoiceMap = new FieldClassType[1025];
            this.m_MenuFields = new int[MAXMENUS];
            this.m_MenuNumbers = new int[MAXMENUS];
            this.m_RowType = new RowType[27];
            this.m_bRowSure = new bool[27];
            this.m_dwRowColor = new uint[27];
            this.m_iRowEdit = new int[27];
            this.m_bRowText = new bool[27];
            this.m_iPatCnt = new int[132];
            this.m_iPatLen = new int[132];
            this.m_iPatVry = new int[132];
            this.m_pCell = new uint[0];

            // Every choice-map slot is set to the FieldClass value 0.
            for (int i = 0; i < 1025; i++)
                m_ChoiceMap[i] = 0;

            for (int i = 0; i < MAXMENUS; i++)
            {
                m_MenuFields[i] = -1;
                m_MenuNumbers[i] = 0;
            }

            // Only the first 27 of the 132 m_iPatVry entries are touched here. The Array.Clear
            // calls below zero every entry of all three pattern arrays.
            for (int i = 0; i < 27; i++)
            {
                m_RowType[i] = RowType.Empty;
                m_bRowSure[i] = false;
                m_dwRowColor[i] = 0;
                m_iRowEdit[i] = 0;
                m_bRowText[i] = false;
                m_iPatVry[i] = 0;
            }

            Array.Clear(m_iPatCnt, 0, m_iPatCnt.Length);
            Array.Clear(m_iPatLen, 0, m_iPatLen.Length);
            Array.Clear(m_iPatVry, 0, m_iPatVry.Length);

        }
        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the debug
        /// flags are fixed for the process unless LoadFromAppConfig is called again.
        /// GetEntryAssembly can return null, for example under an unmanaged host, and then the exe
        /// configuration is not opened. The Configuration object that OpenExeConfiguration returns
        /// is not kept either way, and the flags are always read from
        /// ConfigurationManager.AppSettings.
        /// </summary>
        static RecognitionEngine()
        {
            if (null != System.Reflection.Assembly.GetEntryAssembly())
            {
                ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetEntryAssembly().Location);
            }

            LoadFromAppConfig(ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// Each key is optional: TryGetBoolean sets a flag only when its key is present and parses,
        /// so a missing or malformed value leaves that flag as it was. The single out variable
        /// debugValue is reused for every key and is read only right after a successful
        /// TryGetBoolean.
        /// </summary>
        private static void LoadFromAppConfig(System.Collections.Specialized.NameValueCollection appSettingsCollection)
        {
            if (appSettingsCollection.TryGetBoolean("RecognitionFullDump", out var debugValue))
            {
                RecognitionEngine.FULLDUMP = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugBorders", out debugValue))
            {
                RecognitionEngine.DEBUG_BORDERS = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugChoices", out debugValue))
            {
                RecognitionEngine.DEBUG_CHOICES = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugErrorMessages", out debugValue))
            {
                RecognitionEngine.DEBUG_ERRMSG = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugFields", out debugValue))
            {
                RecognitionEngine.DEBUG_FIELDS = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugFunctionKeys", out debugValue))
            {
                RecognitionEngine.DEBUG_FNCKEY = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugHelp", out debugValue))
            {
                RecognitionEngine.DEBUG_HELP = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugMenu", out debugValue))
            {
                RecognitionEngine.DEBUG_MENU = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugPrompts", out debugValue))
            {
                RecognitionEngine.DEBUG_PROMPTS = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugSubfile", out debugValue))
            {
                RecognitionEngine.DEBUG_SUBFILE = debugValue;
            }

            if (appSettingsCollection.TryGetBoolean("RecognitionDebugTitle", out debugValue))
            {
                RecognitionEngine.DEBUG_TITLE = debugValue;
            }
        }

        #endregion

        #region Recognition

        /// <summary>
        /// Main screen recognition/analysis routine.
        /// </summary>
        /// <param name="screen">HostScreen to analyze.</param>
        /// <param name="flags">RecognitionFlags that define how screen will be analysed.</param>
        /// <param name="recogLevel">Level of recognition desired</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool Recognise(HostScreen screen, RecognitionFlags flags, RecognitionLevel recogLevel, PropertyTypeErrorCallbackDelegate callback = null)
        {
            // bHandled becomes true when a popup window is found or a screen ID is loaded, and it
            // later decides whether ApplyMap runs.
            bool bHandled = false;

            // The region locale and host code page are provisional here. The LocaleCode and
            // HostPageCode screen properties may replace them after the screen ID search.
            m_Screen = screen;
            m_Locale = screen.ScreenData.RegionInfo.Locale;
            m_HostPage = screen.ScreenData.RegionInfo.HostCodePage;

            // This must follow the m_Screen assignment, because ClearFoundLocations empties the
            // location lists on m_Screen. The borders are then copied into an array, so later
            // passes work on a fixed snapshot of the repository list.
            ClearFoundLocations();

            // Get the list of RUI records into an array.

            m_Borders = m_SidRepository.Borders.Borders.ToArray();

            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.Recognition, ">>> Recognition started");

            TracePS(m_Screen.PS);

            // Make sure the status-map array is the correct size.

            if (screen.Map == null)
                screen.Map = new IdentifyMap(screen.PSRows, screen.PSColumns);

            // Copy and strip off the attribute flags from the RecognitionLevel parameter.

            screen.RecogLevel = (RecognitionLevel)screen.GetShort(ScreenPropertyCodes.RecogLevel, -1);
            // RecogLevel is reread from the screen property with -1 as default. The five SBA,
            // attribute and NID flags left from an earlier recognition are then cleared, so this
            // pass starts without them.
            screen.RemoveFlag(
                ScreenFlags.SBA_FOR_8000 |
                ScreenFlags.SBA_USED |
                ScreenFlags.ATTRBS_FOR_8000 |
                ScreenFlags.NID_25 |
                ScreenFlags.NID_PLUSMIDDLE);

            // With no Open Access window, the window spans the whole presentation space. For
            // example, 24 rows by 80 columns gives row 0, column 0, width 80 and height 24. The
            // popup test after Build compares these values with the logical size.
            if (screen.OA.Window == null)
            {
                screen.WindowRow = 0;
                screen.WindowColumn = 0;
                screen.WindowWidth = screen.PSColumns;
                screen.WindowHeight = screen.PSRows;
            }

            // The logical size always starts equal to the PS size; a window size that differs from
            // it after Build marks a popup.
            screen.LogicalColumns = screen.PSColumns;
            screen.LogicalRows = screen.PSRows;

            // An emulator-mode screen with no presentation space has its RecogLevel forced to
            // GraphicalOnly.
            if (HostScreen.IsEmulatorRecognition(screen) && !screen.HasPS)
            {
                screen.RecogLevel = RecognitionLevel.GraphicalOnly;
            }

            // NEW_WINDOW is cleared here. It may be set again for a GUI-only screen without a PS,
            // or when the built window is smaller than the logical screen.
            screen.RemoveFlag(ScreenFlags.NEW_WINDOW);

            //*** Check for popup window.

            if (RecognitionLevel.EmulatorOnly != recogLevel && screen.HasPS && CheckPopupWindows())
            {
                // The && chain short-circuits, so CheckPopupWindows runs only when the requested
                // level is above EmulatorOnly and the screen has a PS.
                bHandled = true;
            }

            // Applied IDs are cleared before the search; LoadAdditionalScreenIDs adds back the
            // matched ID and each continuation ID.
            screen.ClearAppliedScreenIDs();

            if (RecognitionLevel.EmulatorOnly != recogLevel)
            {
                // A screen ID match counts as handled. When nothing matches, a generated Open
                // Display File screen gets an explanatory message written into its PS.
                if (flags.HasFlag(RecognitionFlags.SearchForScreenID))
                {
                    if (SearchForScreenID(screen, flags, callback))
                    {
                        bHandled = true;
                    }
                    else
                    {
                        DisplayErrorIfGeneratedScreen(screen);
                    }
                }

                // For a screen without a PS, NEW_WINDOW follows the GUIOnlyFlag screen property,
                // defaulting to off.
                if (!screen.HasPS)
                {
                    if (screen.GetBoolean(ScreenPropertyCodes.GUIOnlyFlag, false))
                    {
                        screen.AddFlag(ScreenFlags.NEW_WINDOW);
                    }
                    else
                    {
                        screen.RemoveFlag(ScreenFlags.NEW_WINDOW);
                    }
                }
            }

            // Set the "locale" and "hostPage" values for CID and SBCS.

            m_Locale = (uint)screen.GetLong(ScreenPropertyCodes.LocaleCode, (int)screen.ScreenData.RegionInfo.Locale);
            // These property values override the region values read at the start.
            // CopyRecordsFromRepository filters by m_Locale, so the copy has to come after this
            // point.
            m_HostPage = (short)screen.GetLong(ScreenPropertyCodes.HostPageCode, screen.ScreenData.RegionInfo.HostCodePage);

            // Copy the appropriate checkValues, borders, etc. from repository.

            CopyRecordsFromRepository();

            // Build initial array of fields from the PS.

            TraceFields("--Prior build---------------------------------------", screen, FULLDUMP);

            // Build turns the PS into the initial field list, which every later pass reworks; the
            // traces on each side record the list before and after.
            screen.Build(true, flags);

            TraceFields("--After build---------------------------------------", screen, FULLDUMP);

            //*** See if the PopupWindow flag can be cleared.

            if (screen.WindowWidth != screen.LogicalColumns || screen.WindowHeight != screen.LogicalRows)
            {
                // A window that differs from the logical size in either dimension marks the screen
                // as a popup, for example a 10 by 40 window on a 24 by 80 screen.
                screen.AddFlag(ScreenFlags.NEW_WINDOW);
                if (FULLDUMP)
                    DebugSingleton.Trace(LogCategory.Recognition, string.Format(">>> Popup window detected at {0},{1} to {2},{3} (log size = {4} x {5})",
                                             screen.WindowColumn, screen.WindowRow,
                                             screen.WindowColumn + screen.WindowWidth, screen.WindowRow + screen.WindowHeight,
                                             screen.LogicalRows, screen.LogicalColumns));
            }

            // Runs for every screen that reaches this point, including those that take the
            // emulator branch below.
            CheckOS400Screen();

            // Add special screen before moving to GUI.
            if (HostScreen.IsEmulatorRecognition(screen))
            {
                // A generated Open Display File gets a notice written at column 0 of rows 2 and 3,
                // and an exit hint on the last row.
                if (screen.OA.IsGenerated)
                {
                    string msg1 = string.Format("This Open Display File ({0}/{1})", screen.OA.ObjectLibrary, screen.OA.ObjectFile);
                    screen.PS.SetText(0, 2, msg1);
                    msg1 = string.Format("cannot be shown within Emulator, please use Graphical mode.");
                    screen.PS.SetText(0, 3, msg1);
                    msg1 = string.Format("F3=Exit");
                    screen.PS.SetText(0, screen.PS.Rows - 1, msg1);
                }

                // Emulator mode returns early after only CheckLongFields. None of the later passes
                // run, and neither do ApplyMap, MapFields or BuildTitle.
                CheckLongFields();

                DebugSingleton.Trace(LogCategory.Fields, $"End of analysis: ({screen.Fields.Count})");

                TraceFields("--At end---------------------------------------", screen, true);

                DebugSingleton.Trace(LogCategory.Recognition, ">>> Recognition finished", FULLDUMP);

                return (true);
            }
            else if (screen.FieldCount == 0)
            {
                // This is the only path that returns false. An empty field list is accepted for
                // design mode, PS-less or dummy screens, but fails recognition for any other
                // screen.
                if (screen.IsDesignMode || (screen.HasPS == false) || (screen.IsDummy == true))
                    return (true);
                else
                    return (false);
            }

            //*** Now, analyse our recognised set of fields.

            if (bHandled || !flags.HasFlag(RecognitionFlags.SearchForScreenID))
                screen.ApplyMap();

            // ApplyMap above runs only when bHandled is true or no screen ID search was requested.
            // A searched screen with no match and no popup therefore enters the passes without it.
            TraceFields("--After applyMap()-----------------------------------------", screen, FULLDUMP);

            // The pass order matters: each pass sees the splits, zaps and classes set by the
            // passes before it, and each trace snapshot shows the field list after the pass it
            // names.
            CheckPadding1();
            TraceFields("--After checkPadding1()------------------------------------", screen, FULLDUMP);

            CheckUnwrittenFields();
            TraceFields("--After checkUnwrittenFields()-----------------------------", screen, FULLDUMP);

            CheckLongFields();
            TraceFields("--After checkLongFields()----------------------------------", screen, FULLDUMP);

            CheckAdjoiningFields();             // Split up adjoining fields if type differs
            TraceFields("--After checkAdjoiningFields()-----------------------------", screen, FULLDUMP);

            // CheckFilters and CheckSubfileMarkers each run twice. They run first with true,
            // before the structural passes, and again with false among the field-level passes near
            // the end.
            CheckFilters(true);
            TraceFields("--After checkFilters(1)------------------------------------", screen, FULLDUMP);

            CheckSubfileMarkers(true);
            TraceFields("--After checkSubfileMarkers()------------------------------", screen, FULLDUMP);

            CheckEmbeddedCommands();
            TraceFields("--After checkEmbeddedCommands()----------------------------", screen, FULLDUMP);

            CheckFieldPrompts();
            TraceFields("--After checkFieldPrompts()--------------------------------", screen, FULLDUMP);

            CheckLines();
            TraceFields("--After checkLines()---------------------------------------", screen, FULLDUMP);

            CheckFieldGroups();
            TraceFields("--After checkFieldGroups()---------------------------------", screen, FULLDUMP);

            CheckScreenTitle();
            TraceFields("--After checkScreenTitle()---------------------------------", screen, FULLDUMP);

            CheckFieldMarkers();
            TraceFields("--After checkFieldMarkers()--------------------------------", screen, FULLDUMP);

            CheckFunctionKeys();
            TraceFields("--After checkFunctionKeys()--------------------------------", screen, FULLDUMP);

            CheckErrorLine();
            TraceFields("--After checkErrorLine()-----------------------------------", screen, FULLDUMP);

            CheckOptions();
            TraceFields("--After checkOptions()-------------------------------------", screen, FULLDUMP);

            CheckMenus();
            TraceFields("--After checkMenus()---------------------------------------", screen, FULLDUMP);

            CheckHelpText();
            TraceFields("--After checkHelpText()------------------------------------", screen, FULLDUMP);

            CheckSubfiles();
            TraceFields("--After checkSubfiles()------------------------------------", screen, FULLDUMP);

            CheckCommandLine();
            TraceFields("--After checkCommandLine()---------------------------------", screen, FULLDUMP);

            // CheckUrls runs after the menu, option and subfile passes, so fields already classed
            // as options, menu items, subfile markers or sole choices are skipped by it.
            CheckUrls();
            TraceFields("--After checkUrls()----------------------------------------", screen, FULLDUMP);

            CheckHyperlinks();
            TraceFields("--After checkHyperlinks()----------------------------------", screen, FULLDUMP);

            CheckSplitChoices();
            TraceFields("--After checkSplitChoices()--------------------------------", screen, FULLDUMP);

            CheckFieldSequence();
            TraceFields("--After checkFieldSequence()-------------------------------", screen, FULLDUMP);

            CheckPromptButtons();
            TraceFields("--After checkPromptButtons()-------------------------------", screen, FULLDUMP);

            //*** Field level checking below here !!!

            CheckMultipleChoices();
            TraceFields("--After checkMultChoices()---------------------------------", screen, FULLDUMP);

            CheckChoiceLinks();
            TraceFields("--After checkChoiceLinks()---------------------------------", screen, FULLDUMP);

            CheckFilters(false);
            TraceFields("--After checkFilters(2)------------------------------------", screen, FULLDUMP);

            CheckSubfileMarkers(false);
            TraceFields("--After checkSubfileMarkers(2)-----------------------------", screen, FULLDUMP);

            CheckPadding2();
            TraceFields("--After checkPadding2()------------------------------------", screen, FULLDUMP);

            CheckFieldTypes();
            TraceFields("--After checkFieldTypes()----------------------------------", screen, FULLDUMP);

            CheckRemainingFields();
            TraceFields("--After checkRemainingFields()-----------------------------", screen, FULLDUMP);

            CheckStaticSpaces();

            if (HostScreen.IsGraphicalRecogition(screen))
                screen.ApplyTempProps();

            DebugSingleton.Trace(LogCategory.Fields, $"End of analysis: ({screen.Fields.Count})");

            TraceFields("--At end---------------------------------------", screen, true);

            DebugSingleton.Trace(LogCategory.Recognition, ">>> Recognition finished", FULLDUMP);

            //*** Map the fields in terms of rows and columns.

            screen.MapFields();

            // BuildTitle runs after MapFields has mapped the final field list; from here the
            // method always returns true.
            screen.BuildTitle();

            return true;
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Check if a HostField should be zapped according to plugin rules
        /// </summary>
        /// <param name="hostField"></param>
        /// <returns></returns>
        public static bool IsZappedByRules(HostField hostField)
        {
            // Each display switch that is off hides its own classes: Title, ScreenInfo, Subfile
            // and SubfileMarker, and FieldMarker. hostScreen comes from the field itself, so the
            // field must belong to a screen.
            HostScreen hostScreen = hostField.Screen;

            // title
            if (!hostScreen.ShowTitle)
            {
                if (hostField.Class == FieldClassType.Title)
                {
                    return true;
                }
            }

            // screen information
            if (!hostScreen.ShowScreenInfo)
            {
                if (hostField.Class == FieldClassType.ScreenInfo)
                {
                    return true;
                }
            }

            // subfile options
            if (!hostScreen.ShowSubfileOptions)
            {
                if (hostField.Class == FieldClassType.Subfile || hostField.Class == FieldClassType.SubfileMarker)
                {
                    return true;
                }
            }

            // field markers
            if (!hostScreen.ShowFieldMarkers)
            {
                if (hostField.Class == FieldClassType.FieldMarker)
                {
                    return true;
                }
            }

            // choices
            if (!hostScreen.ShowFieldChoices)
            {
                if (hostField.Class == FieldClassType.Choice)
                {
                    // A Choice with no link is never hidden. If it links to an EntryWithDropDown,
                    // PushButton or ComboBox, it stays visible. If it links to an Entry, it is
                    // hidden only when a later unzapped ChoiceEntry points back at it.
                    HostField link = hostField.Link;
                    if (link != null)
                    {
                        // checkboxes, pushbuttons and comboboxes
                        if (link.Class == FieldClassType.EntryWithDropDown || link.Class == FieldClassType.PushButton || link.Class == FieldClassType.ComboBox)
                        {
                            return false;
                        }

                        // entry fields
                        if (link.Class == FieldClassType.Entry && IsEntryFieldWithChoicesZapped(hostScreen, hostField))
                        {
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans forward from the field after hostField for an unzapped ChoiceEntry whose Link is
        /// that same object. For example, a choice at index 5 and a ChoiceEntry at index 8 linked
        /// to it gives true. Fields before the choice are never examined, and a negative start
        /// index ends the loop at once.
        /// </summary>
        private static bool IsEntryFieldWithChoicesZapped(HostScreen hostScreen, HostField hostField)
        {
            for (int index = hostField.Index + 1; index >= 0 && index < hostScreen.Fields.Count; index++)
            {
                if (!hostScreen.Fields[index].IsZapped && hostScreen.Fields[index].Class == FieldClassType.ChoiceEntry
                                                                                && ReferenceEquals(hostScreen.Fields[index].Link, hostField))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fields that another field links to are kept even when zapped, so a link target is not
        /// deleted while a field still points to it. SoleChoice fields also stay. ToArray fixes the
        /// selection before DeleteField alters screen.Fields.
        /// </summary>
        private static void DeleteZappedUnlinkedFields(HostScreen screen)
        {
            List<HostField> linkedFields = GetLinkedFields(screen);

            foreach (HostField field in screen.Fields.Except(linkedFields).Where(field => (field.IsZapped || IsZappedByRules(field)) && field.Class != FieldClassType.SoleChoice).ToArray())
            {
                screen.DeleteField(field);
            }
        }
        /// <summary>
        /// Returns each distinct field that is a Link target, counting only pairs where the linking
        /// field or its target is unzapped. For example, a zapped field A linking to a zapped field
        /// B does not keep B.
        /// </summary>
        public static List<HostField> GetLinkedFields(HostScreen screen)
        {
            return screen.Fields.Where(field => field.Link != null && BothNotZapped(field)).Select(field => field.Link).Distinct().ToList();
        }
        /// <summary>
        /// Returns true unless both the field and its link are zapped. Link must be non-null;
        /// GetLinkedFields ensures this by testing it first in its &amp;&amp; chain.
        /// </summary>
        private static bool BothNotZapped(HostField @field)
        {
            return !@field.IsZapped || !@field.Link.IsZapped;
        }
        /// <summary>
        /// Assigns the found ID to screen.ScreenID even when it is null, which clears any ID left
        /// from before. Returns true once the first Load succeeds. Continuation IDs are loaded only
        /// when no specific ID was requested, and PreserveProperties turns off property loading for
        /// the first and chained loads. Any exception from loading is traced with the ID name and
        /// rethrown with throw;, which keeps its stack trace.
        /// </summary>
        private bool SearchForScreenID(HostScreen screen, RecognitionFlags flags, PropertyTypeErrorCallbackDelegate callback)
        {
            IScreenID scrID = FindScreenID(screen, flags);

            bool loaded = false;
            screen.ScreenID = scrID;

            if (scrID == null)
            {
                DebugSingleton.Trace(LogCategory.Recognition, ">>> HostScreen not previously known");
            }
            else
            {
                DebugSingleton.Trace(LogCategory.Recognition, ">>> Host screen matches known screen ID '" + scrID.Name + "'");

                try
                {
                    screen.Load(pID: scrID,
                                loadScreenProperties: !flags.HasFlag(RecognitionFlags.PreserveProperties),
                                callback: callback);
                    loaded = true;

                    TraceFields("--After first load---------------------------------------", screen, FULLDUMP);

                    if (!flags.HasFlag(RecognitionFlags.SpecificScreenID))
                        LoadAdditionalScreenIDs(screen: screen,
                                                loadScreenProperties: !flags.HasFlag(RecognitionFlags.PreserveProperties),
                                                screenID: scrID);
                }
                catch (Exception ex)
                {
                    DebugSingleton.Trace(LogCategory.Title, "Unable to load screen information!");
                    DebugSingleton.Trace(LogCategory.Title, $"Error loading {scrID.Name}, {ex.Message}");
                    throw;
                }
            }

            return loaded;
        }

        /// <summary>
        /// Acts only on generated Open Display File screens. It overwrites PS text at column 0 of
        /// rows 2, 3 and 4 and of the last row, and changes nothing else.
        /// </summary>
        private void DisplayErrorIfGeneratedScreen(HostScreen screen)
        {
            if (screen.OA.IsGenerated)
            {
                string msg1 = $"This Open Display File ({screen.OA.ObjectLibrary}/{screen.OA.ObjectFile})";
                screen.PS.SetText(0, 2, msg1);
                msg1 = $"does not have a matching form defined within the current repository.";
                screen.PS.SetText(0, 3, msg1);
                msg1 = $"Please contact your administrator.";
                screen.PS.SetText(0, 4, msg1);
                msg1 = $"F3=Exit";
                screen.PS.SetText(0, screen.PS.Rows - 1, msg1);
            }
        }

        /// <summary>
        /// With SpecificScreenID, the existing ID is returned as is, after MatchMovingScreen for a
        /// moving screen, whose result is not checked. Otherwise a screen with a PS is searched
        /// from the start of the repository. An ID on a PS-less screen is kept only if the
        /// repository holds an equal ID, and a screen with neither ID nor PS gets null.
        /// </summary>
        private IScreenID FindScreenID(HostScreen screen, RecognitionFlags flags)
        {
            if (screen.HasScreenID)
            {
                if (flags.HasFlag(RecognitionFlags.SpecificScreenID))
                {
                    var screenInfo = screen.ScreenID;

                    if (ScreenIDFlags.MovingScreen == (ScreenIDFlags.MovingScreen & screenInfo.Flags))
                    {
                        screen.MatchMovingScreen(screenInfo);
                    }

                    return (screenInfo);
                }
                else if (screen.HasPS)
                {
                    return SearchScreenIDs(screen);
                }
                else if (m_SidRepository.ScreenIDs.FirstOrDefault(id => id.Equals(screen.ScreenID)) != null)
                {
                    return screen.ScreenID;
                }
            }
            else if (screen.HasPS)
            {
                return SearchScreenIDs(screen);
            }

            return null;
        }

        /// <summary>
        /// The first ID is recorded as applied before the loop. While the current ID carries
        /// Continued, the repository is searched again starting after it; each match sets SID_41,
        /// is recorded and is loaded on top. For example, with IDs [A (Continued), B, C] where the
        /// screen fails B and matches C, A leads to C, and the loop ends because C lacks Continued.
        /// A NewlookRuntimeException stops the chain after tracing, while other exceptions
        /// propagate.
        /// </summary>
        private IScreenID LoadAdditionalScreenIDs(HostScreen screen, bool loadScreenProperties, IScreenID screenID)
        {
            screen.AddAppliedScreenID(screenID);

            while (ScreenIDFlags.Continued == (ScreenIDFlags.Continued & screenID.Flags))
            {
                screenID = SearchScreenIDs(screen, screenID);

                if (screenID == null)
                    break;

                screen.AddFlag(ScreenFlags.SID_41);
                screen.AddAppliedScreenID(screenID);

                if (loadScreenProperties)
                {
                    // screen.ScreenID moves to the continuation ID only when properties are being
                    // loaded; otherwise it stays on the first match.
                    screen.ScreenID = screenID;
                }

                try
                {
                    screen.Load(screenID, loadScreenProperties);
                }
                catch (NewlookRuntimeException ex)
                {
                    DebugSingleton.Trace(LogCategory.Title, $"Error loading {screenID.Name}, {ex.Message}");
                    break;
                }

                TraceFields("--After next load---------------------------------------", screen, FULLDUMP);
            }

            // Returns the last ID reached in the chain, or null when a search found none.
            return screenID;
        }

        /// <summary>
        /// Empties the border, check-value, filter and sub-marker location lists on m_Screen, so
        /// results from an earlier screen do not carry over. m_Screen must be set first.
        /// </summary>
        private void ClearFoundLocations()
        {
            m_Screen.m_BorderLocations.Clear();
            m_Screen.m_CheckValueLocations.Clear();
            m_Screen.m_FilterLocations.Clear();
            m_Screen.m_SubMarkerLocations.Clear();
        }

        /// <summary>
        /// Rebuilds the three record lists on each call, keeping only records whose SupportsLocale
        /// accepts m_Locale. Filters are wrapped in FilterAggregate, while sub-markers and check
        /// values are added as they are. Clearing first stops repeated Recognise calls from piling
        /// up records.
        /// </summary>
        private void CopyRecordsFromRepository()
        {
            m_Filters.Clear();
            foreach (var iceRec in m_SidRepository.Filters.Filters)
            {
                if (iceRec.SupportsLocale(m_Locale))
                {
                    m_Filters.Add(new FilterAggregate(iceRec));
                }
            }

            m_SubMarkers.Clear();
            foreach (var iceRec in m_SidRepository.Subfiles.SubMarkers)
            {
                if (iceRec.SupportsLocale(m_Locale))
                {
                    m_SubMarkers.Add(iceRec);
                }
            }

            m_CheckValues.Clear();
            foreach (var iceRec in m_SidRepository.CheckFields.CheckValues)
            {
                if (iceRec.SupportsLocale(m_Locale))
                {
                    m_CheckValues.Add(iceRec);
                }
            }
        }

        /// <summary>
        /// Find a match in the list of SymSids for this screen.
        /// </summary>
        /// <returns>The SID that was found, or null.</returns>
        private IScreenID SearchScreenIDs(HostScreen pScr, IScreenID pContinue = null)
        {
            // A linear search in repository order in which the first ID passing every test wins.
            // With pContinue, the search resumes just after that ID, found by reference; if it is
            // not in the list, the search starts at 0. The locale test uses the screen's region
            // locale, not m_Locale.
            IScreenID pResult = null;
            var scrIDs = m_SidRepository.ScreenIDs.ToArray();

            int iIndex = 0;

            // Find the "Continue" screen info.

            if (pContinue != null)
            {
                for (int i = 0; i < scrIDs.Length; i++)
                {
                    if (scrIDs[i] == pContinue)
                    {
                        iIndex = (i + 1);
                        break;
                    }
                }
            }

            for (int i = iIndex; i < scrIDs.Length; i++)
            {
                IScreenID pScrID = scrIDs[i];

                if (!pScrID.SupportsLocale(pScr.ScreenData.RegionInfo.Locale))
                {
                    continue;
                }

                // General checks first

                if (ScreenIDFlags.Disabled != (ScreenIDFlags.Disabled & pScrID.Flags) &&
                    ScreenIDFlags.NoAttrsFrom8000 != (ScreenIDFlags.NoAttrsFrom8000 & pScrID.Flags) &&
                    ScreenIDFlags.PreserveSysReq != (ScreenIDFlags.PreserveSysReq & pScrID.Flags))
                {
                    // IDs flagged Disabled, NoAttrsFrom8000 or PreserveSysReq never match. The
                    // window size must equal the ID's unless IgnoreSize or Trim is set; for
                    // example, a 24 by 80 ID fails on a 27 by 132 window.
                    if (ScreenIDFlags.IgnoreSize == (ScreenIDFlags.IgnoreSize & pScrID.Flags) ||
                        ScreenIDFlags.Trim == (ScreenIDFlags.Trim & pScrID.Flags) ||
                        (pScrID.WindowHeight == pScr.WindowHeight &&
                            pScrID.WindowWidth == pScr.WindowWidth))
                    {
                        // Without AnyClient, thin and mobile clients need ThinClients and every
                        // other client type needs SmartClients. A continue inside the switch moves
                        // on to the next ID.
                        if (!pScrID.AnyClient)
                        {

                            switch (pScr.Configuration.ClientType)                            {

                                case ClientType.ClientThin:
                                case ClientType.ClientMobile:
                                    if (!pScrID.ThinClients)
                                    {
                                        continue;
                                    }
                                    break;

                                default:
                                    if (!pScrID.SmartClients)
                                    {
                                        continue;
                                    }
                                    break;
                            }
                        }

                        // A generated-form ID matches only a generated Open Access screen whose
                        // record format matches, and it never reaches the layout tests below.
                        if (pScrID.IsGeneratedForm)
                        {
                            if (pScr.IsOpenAccessScreen &&
                                pScr.OA.IsGenerated &&
                                pScr.MatchRecordFormat(pScrID))
                            {
                                pResult = pScrID;
                                break;
                            }

                            continue;
                        }

                        // Other IDs are tested only on screens that are not generated; for a
                        // generated screen the loop moves on. A moving-screen ID needs
                        // MatchMovingScreen to succeed. Any other ID needs the same window row and
                        // column unless Trim is set, and then MatchScreen with 0.
                        if (!pScr.OA.IsGenerated)
                        {
                            if (ScreenIDFlags.MovingScreen == (ScreenIDFlags.MovingScreen & pScrID.Flags))
                            {
                                if (!pScr.MatchMovingScreen(pScrID))
                                {
                                    continue;
                                }

                                pResult = pScrID;
                            }
                            else
                            {
                                if ((ScreenIDFlags.Trim == (ScreenIDFlags.Trim & pScrID.Flags)) ||
                                    (pScrID.WindowRow == pScr.WindowRow &&
                                     pScrID.WindowColumn == pScr.WindowColumn))
                                {
                                    if (pScr.MatchScreen(pScrID, 0))
                                    {
                                        pResult = pScrID;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Reached only after a match has set pResult.
                            break;
                        }
                    }
                }
            }

            return pResult;
        }

        #endregion

        #region Check for various patterns

        /// <summary>
        /// Find protected text that forms a URL, split it into its own field and mark it as a URL label.
        /// </summary>
        private void CheckUrls()
        {
            // Works only in graphical recognition with RecogniseUrls on. A candidate must be
            // protected and have text, and must not be an option, menu item, subfile marker or
            // sole choice. A recognised field is processed only if it is already a Url.
            if (!HostScreen.IsGraphicalRecogition(m_Screen))
                return;

            if (!m_Screen.RecogniseUrls)
                return;

            // FieldCount is reread on every iteration, so parts created by SplitField are visited
            // too, and text after one URL can be scanned for another.
            for (int index = 0; index < m_Screen.FieldCount; index++)
            {
                HostField field = m_Screen.Fields[index];

                if (field.IsZapped || !field.IsProtected || !field.HasText ||
                    field.Is(FieldClassType.Option) || field.Is(FieldClassType.MenuItem) ||
                    field.Is(FieldClassType.SubfileMarker) || field.Is(FieldClassType.SoleChoice))
                    continue;

                bool isUrl = false;

                if (field.IsRecognised)
                {
                    if (!field.Is(FieldClassType.Url))
                        continue;

                    isUrl = true;
                }

                string text = field.Text;
                int start = 0;

                while (start != -1 && start < text.Length)
                {
                    int pos = text.IndexOfAny(" :".ToCharArray(), start);
                    if (pos == -1)
                        break;

                    // For a scheme separator go back to the start of its word.
                    if (text[pos] == ':' && pos > start)
                    {
                        pos = text.IndexOf(' ', start, pos - start);
                        if (pos == -1)
                            pos = start;
                    }

                    while (pos < text.Length && text[pos] == ' ')
                        pos++;

                    if (pos >= text.Length)
                        break;

                    start = pos;

                    if (Validate.IsUrl(text.Substring(start)))
                    {
                        isUrl = true;
                        break;
                    }

                    // On failure, start jumps to the next space, or to -1, which ends the loop.
                    // Each test covers all the remaining text, not just one word.
                    if (start < text.Length)
                        start = text.IndexOf(' ', start);
                }

                if (isUrl)
                {
                    // The text before the URL is split off, and the URL part becomes field
                    // index+1. Advancing index also keeps the loop from visiting it a second time.
                    // A failed split ends the whole scan, leaving all later fields untouched.
                    if (start > 0)
                    {
                        if (m_Screen.SplitField(field, start) == null)
                            break;

                        index++;
                        field = m_Screen.Fields[index];
                        text = field.Text;
                        start = 0;
                    }

                    int end = -1;
                    if (start >= 0 && start < text.Length)
                        end = text.IndexOf(' ', start);

                    if (end <= 0 || m_Screen.SplitField(field, end) != null)
                    {
                        field.Class = FieldClassType.Url;
                        field.Type = FieldType.Label;
                        field.Flags |= 0x1010;
                        field.OutputText = field.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Remove padding fields from the screen structure from a given row.
        /// These fields no longer display on the screen.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private bool RemovePadding(HostScreen screen, int row)
        {
            // Zaps each padding field from RowFirst to RowLast of the row, inclusive. The result
            // is the value of the last zap call made, not whether any zap succeeded; an empty row,
            // or one with no padding, gives false.
            bool bResult = false;

            if (screen.RowCount(row) == 0)
                return false;

            for (int i = screen.RowFirst(row); i <= screen.RowLast(row); i++)
            {
                HostField pFf = screen.Fields[i];

                if (pFf.IsPadding() == true)
                    bResult = pFf.zap();
            }

            return bResult;
        }

        /// <summary>
        /// Check "this" field, split before the beginning of the text if any leading spaces there are.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool SplitLeadingSpaces(HostField field)
        {
            // Counts the leading spaces and splits there; for example, "   Name" splits at 3 into
            // "   " and "Name". Unprotected or empty fields are left alone. The method returns
            // true whenever it asks for a split, whatever SplitField does, and an all-space text
            // asks for a split at its own length.
            if (!field.IsProtected)
                return false;

            string text = field.Text;
            if (string.IsNullOrEmpty(text))
                return false;

            int r = 0;
            while (r < text.Length && text[r] == ' ')
                r++;

            if (r > 0)
            {
                field.Screen.SplitField(field, r);
                return true;
            }

            return (false);
        }


        /// <summary>
        /// Split a protected field at the text that follows the first run of the given number of spaces.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="spaces"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        private bool SplitSpaces(HostField field, int spaces, int start)
        {
            // Finds the first run of the given number of spaces at or after the first non-blank
            // from start, then splits at the next non-blank after that run. For example, "Name
            // Value" with spaces 2 and start 0 finds the run at 4, and FirstNonBlank gives 6, so
            // the field splits into "Name  " and "Value".
            if (!field.IsProtected)
                return false;

            string text = field.Text;
            if (string.IsNullOrEmpty(text))
                return false;

            if (text.Length <= start)
                return false;

            start = text.FirstNonBlank(start);

            // spaces must lie between 0 and 5, the length of this template; a larger or negative
            // count makes Substring throw ArgumentOutOfRangeException.
            string szSpaces = "     ";
            szSpaces = szSpaces.Substring(0, spaces);

            // The bound text.Length - spaces leaves out the last possible position, so a run
            // ending on the final character, as in "ab  " with spaces 2, is never found. A run
            // with no non-blank after it returns false without splitting.
            for (int i = start; i < (text.Length - spaces); i++)
            {
                if (text.Substring(i, spaces) == szSpaces)
                {
                    i = text.FirstNonBlank(i);

                    if (i >= text.Length) return false;

                    field.Screen.SplitField(field, i);
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
