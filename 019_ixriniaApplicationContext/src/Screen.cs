/*
 * Models a form built over a HostScreen, which owns the presentation space, host fields and
 * property bag. This class keeps m_Fields index-aligned with the host fields through weakly held
 * callbacks and exposes the form's properties, most with defaults from repository, settings or
 * region data. Changing a recognition or display setting calls Reload, which saves transients,
 * resets, re-recognises, makes controls, computes z-order and key order, sets focus, applies
 * layout and restores transients. Popups stack through Above and Below, events pass through an
 * event queue only while enabled, and forms save to a repository or a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ixrinia.ApplicationContext
{
    using System.Collections.Concurrent;
    using Communications;
    using Configuration;
    using Fields;
    using Fields.Interfaces;
    using License;
    using Objects;
    using OpenAccess;
    using Recognition;
    using Repository;
    using Repository.Interfaces;
    using Resources;
    using Runtime;
    using Utilities;
    using Utilities.Logging;

    /// <summary>
    /// Form object over one HostScreen. Its property values are read and written in the host
    /// screen's property bag (see the PropertyBag override at the end). Its Fields list mirrors the
    /// host fields by index, and equality follows ScreenID when both screens have one.
    /// </summary>
    [ObjectClass(ObjectClass.Form)]
    [ControlDesigner("FormControlDesigner")]
    [DisplayName("Form")]
    [DefaultProperty("Controls")]
    [DebuggerDisplay("Screen(IsAdded: {Added}, IsPopup: {Popup}, IsMasterForm: {MasterForm})")]
    [ControlSizing(ControlSizingMode.Memberwise)]
    public class Screen : DynamicObjectAccessor,
        IScreenBuilder,
        IScreen,
        IControlCanvas,
        IObjectMetaInfoAccessor,
        ISupportsOpenAccessScreenInfo
    {
        /// <summary>
        /// Visiting order for EnumFields. ZOrder picks the lowest non-negative ZOrder first and
        /// puts a container ahead of the fields whose parent it is. IndexOrder visits fields as
        /// they sit in the collection.
        /// </summary>
        public enum EnumOrder
        {
            ZOrder,
            IndexOrder
        }

        public const int FrameNonClientDefault = 17;
        public const int DesignerMarginWidth = 6;
        public const int DesignerMargin = 12;
        /// <summary>
        /// Host presentation-space limits. ApplyTransient only searches rows up to MAXROWS when
        /// locating a positional transient.
        /// </summary>
        public const int MINCOLS = 80;
        public const int MINROWS = 24;
        public const int MAXCOLS = 132;
        public const int MAXROWS = 27;
        public const int WINDOW_CXMIN = 280;
        public const int WINDOW_CYMIN = 140;
        public const int PROMPT_CX = 13;

        /// <summary>
        /// Created on the first read of Controls or FunctionKeys and disposed by Dispose; both are
        /// null until then.
        /// </summary>
        private ControlCollection m_ControlCollection;
        private FunctionKeyCollection m_FunctionKeyCollection;
        /// <summary>
        /// Message text and color come from the host Prompt field in MakeControl and are cleared by
        /// Reset, so Message falls back to an empty string on a screen without a prompt.
        /// </summary>
        private string m_MessageDefaultValue = string.Empty;
        private LookColor m_MessageForeColor = new LookColor(0, 0, 0);

        /// <summary>
        /// Set once in the constructor. The field list source, screen data and property bag all
        /// come from here.
        /// </summary>
        private readonly HostScreen m_HostScreen;
        /// <summary>
        /// Index i holds the Field for the host field whose Index is i. AddField, the host-screen
        /// callbacks and RegenerateFieldsUsingFactories keep this alignment, and the indexer,
        /// FindFieldById and MakeControls rely on it.
        /// </summary>
        private readonly ObservableRangedCollection<Field> m_Fields;
        /// <summary>
        /// Read-only view handed out as Fields. Reload sets BlockEvents on it for the whole
        /// rebuild.
        /// </summary>
        private readonly RedirectedReadonlyObservableCollection<Field> m_FieldsCastCollection;
        /// <summary>
        /// Fields MakeControls has handled in the current pass. Container detours test it so a
        /// parent is made before its children.
        /// </summary>
        private readonly HashSet<Field> m_MadeFields;
        /// <summary>
        /// Filled by SaveTransient before re-recognition and drained by ApplyTransient afterwards.
        /// </summary>
        private readonly List<Transient> m_Transients;

        /// <summary>
        /// Shared meta info for the Screen type; each instance filters it into m_ScreenMetaInfo.
        /// </summary>
        static readonly ObjectMetaInfo s_StaticScreenMetaInfo;

        /// <summary>
        /// Per-instance filtered meta info. Code sets ObjectMetaInfo to null whenever Popup, Width
        /// or Height state changes, because the read-only and browsable choices in
        /// FilterPropertyMetaInfo depend on them.
        /// </summary>
        private ObjectMetaInfo m_ScreenMetaInfo;
        private bool m_Disposed = false;
        /// <summary>
        /// True while this screen itself drives the HostScreen (AddField, Recognise). The host
        /// callbacks return early then, so m_Fields is not changed twice for one host change.
        /// </summary>
        private bool m_IgnoreHostScreenModifications = false;
        private bool m_Enabled = true;
        /// <summary>
        /// Popup stack links. Above is the popup shown over this screen; Below is the screen a
        /// popup sits on. AddPopup and RemovePopup set both sides.
        /// </summary>
        private Screen m_ScreenAbove;
        private Screen m_ScreenBelow;
        /// <summary>
        /// FocusField is the field focus was placed on, and m_ActiveControl is the field made
        /// active through SetActiveControl. The ActiveControl getter promotes FocusField when no
        /// active control is set.
        /// </summary>
        private Field m_FocusField;
        private Field m_ActiveControl;
        private bool m_Transitional = false;
        private Collection m_DroppedFiles;
        /// <summary>
        /// Null means Resizable falls back to ResizableDefault. The property is marked DontSave, so
        /// this value only lasts for the session.
        /// </summary>
        private bool? m_Resizable;
        private LookColor m_BackColorDefault;
        private ChildControlCollection m_ChildControlCollection;
        /// <summary>
        /// Created lazily by RuntimeEnvironment. Dispose unsubscribes OnVariableSet only when an
        /// environment exists.
        /// </summary>
        private IRuntimeEnvironment m_RuntimeEnvironment = null;
        /// <summary>
        /// Stored flag behind IsEventsEnabled. That property also reads false in design or emulator
        /// mode, whatever this flag holds.
        /// </summary>
        private bool m_IsEventsEnabled;
        private bool m_IsLoaded;
        /// <summary>
        /// Runtime count that TriggerTimer decrements and ClearTimer sets to zero.
        /// </summary>
        private short m_CurrentTimerCount;
        /// <summary>
        /// Created by PreMakeControls and released by Reset. ScreenLayout substitutes
        /// NullScreenLayout while this is null.
        /// </summary>
        private IScreenLayout m_ScreenLayout;

        /// <summary>
        /// Looks the type up in the registry and builds a fresh ObjectMetaInfo when none is
        /// registered, so s_StaticScreenMetaInfo is never null.
        /// </summary>
        static Screen()
        {
            s_StaticScreenMetaInfo = ObjectMetaInfoRegistry.Get(typeof(Screen)) ?? new ObjectMetaInfo(typeof(Screen));
        }

        /// <summary>
        /// Builds a new, empty HostScreen and hands it to the private constructor.
        /// </summary>
        public Screen(RecognitionConfiguration recognitionConfiguration, ISettings settings, SidRepository repository, IFieldFactory fieldFactory
            , LayoutManager layoutManager, CreateRuntimeEnvironmentDelegate createRuntimeEnvironment
            , ILicenseProvider licenseProvider
            , IEventQueue eventQueue       = null
        ) : this(new HostScreen(recognitionConfiguration, repository), recognitionConfiguration, settings, repository, fieldFactory, layoutManager, createRuntimeEnvironment, licenseProvider, eventQueue)
        {
        }

        /// <summary>
        /// Builds a HostScreen from existing screen data and hands it to the private constructor.
        /// </summary>
        public Screen(HostScreenData hostScreenData, RecognitionConfiguration recognitionConfiguration, ISettings settings, SidRepository repository, IFieldFactory fieldFactory
            , LayoutManager layoutManager, CreateRuntimeEnvironmentDelegate createRuntimeEnvironment
            , ILicenseProvider licenseProvider
            , IEventQueue eventQueue       = null
        ) : this(new HostScreen(recognitionConfiguration, repository, hostScreenData), recognitionConfiguration, settings, repository, fieldFactory, layoutManager, createRuntimeEnvironment, licenseProvider, eventQueue)
        {
            // An Open Access job screen is laid out from the job data; a copy of the data as
            // received is kept, which Reload applies again.
            if (hostScreenData is JobData jobData)
            {
                ScreenDataOriginal = jobData.Clone();
                // The private constructor has already run at this point, so the host-field
                // callbacks are attached while the job data is applied.
                jobData.ApplyJobData(HostScreen);
            }
        }

        /// <summary>
        /// Shared constructor. Both public constructors arrive here with their HostScreen, and all
        /// remaining state is initialised here.
        /// </summary>
        private Screen(HostScreen hostScreen, RecognitionConfiguration recognitionConfiguration, ISettings settings, SidRepository repository, IFieldFactory fieldFactory
            , LayoutManager layoutManager, CreateRuntimeEnvironmentDelegate createRuntimeEnvironment
            , ILicenseProvider licenseProvider
            , IEventQueue eventQueue
        ) {
            m_HostScreen = hostScreen;
            m_Fields = new ObservableRangedCollection<Field>();
            m_FieldsCastCollection = new RedirectedReadonlyObservableCollection<Field>(m_Fields);
            m_MadeFields = new HashSet<Field>();
            m_Transients = new List<Transient>();
            m_Disposed = false;
            m_Enabled = true;
            m_Transitional = false;

            FieldFactory = fieldFactory;
            LayoutManager = layoutManager;
            RecognitionConfiguration = recognitionConfiguration;
            Settings = settings;
            Repository = repository;
            CreateRuntimeEnvironment = createRuntimeEnvironment;
            // EventQueue is never null after this, so TriggerEvent, TriggerTimer and the
            // OnReceive/OnRefresh guard call it without checks.
            EventQueue = eventQueue ?? EmptyEventQueue.Default;
            LicenseProvider = licenseProvider;

            // The HostScreen holds the handlers through WeakCallbacks, which reaches this screen
            // only through a weak reference. The subscriptions alone do not keep the screen alive,
            // and once it is collected the callbacks do nothing.
            WeakCallbacks weakCallbacks = new WeakCallbacks(this);
            HostScreen.OnHostFieldAdded += weakCallbacks.OnHostScreenFieldAdded;
            HostScreen.OnHostFieldMoved += weakCallbacks.OnHostScreenFieldMoved;
            HostScreen.OnHostFieldDeleted += weakCallbacks.OnHostScreenFieldDeleted;
            HostScreen.OnHostFieldsReset += weakCallbacks.OnHostScreenFieldsReset;
        }

        public void Dispose()
        {
            // Dispose runs once; a second call returns at this check.
            if (m_Disposed)
                return;

            m_Disposed = true;

            // This runs after m_Disposed is set, so the setter skips clearing HasChanged on the
            // fields.
            IsEventsEnabled = false;

            // Reads the field rather than the RuntimeEnvironment property, so disposal never
            // creates an environment just to unsubscribe from it.
            if (m_RuntimeEnvironment != null)
                m_RuntimeEnvironment.VariableManager.VariableSet -= OnVariableSet;

            m_ControlCollection?.Dispose();
            m_FunctionKeyCollection?.Dispose();
            m_ChildControlCollection?.Dispose();
            foreach (Field field in m_Fields)
                field.Dispose();

            // Clears the popup's downward link so the screen above no longer points at this
            // disposed screen.
            if (m_ScreenAbove != null)
                m_ScreenAbove.Below = null;

            // The layout is handed back here only when the CacheLayoutObjects feature is on; Reset
            // releases it unconditionally.
            if (Features.CacheLayoutObjects.IsEnabled && m_ScreenLayout != null)
            {
                LayoutManager.ReleaseScreenLayout(m_ScreenLayout);
                m_ScreenLayout = null;
            }
        }

        public virtual bool Disposed => m_Disposed;

        public ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // Built on first use by passing every static property through
                // FilterPropertyMetaInfo. Nulls are dropped, which hides properties that do not
                // apply to this form.
                if (m_ScreenMetaInfo == null)
                {
                    List<PropertyMetaInfo> properties = new List<PropertyMetaInfo>(s_StaticScreenMetaInfo.Properties.Select(FilterPropertyMetaInfo).Where(
                        propertyMetaInfo => propertyMetaInfo != null));

                    m_ScreenMetaInfo = new ObjectMetaInfo(typeof(Screen), properties);
                }

                return m_ScreenMetaInfo;
            }
            private set
            {
                // Assigning null clears the cache and raises ObjectMetaInfo, so the next read
                // rebuilds from the current state.
                if (value != m_ScreenMetaInfo)
                {
                    m_ScreenMetaInfo = value;
                    OnPropertyChanged(nameof(ObjectMetaInfo));
                }
            }
        }

        #region Z-order and key order

        /// <summary>
        /// Assigns BaseZOrder to every windowed field that is neither a function key nor a grid
        /// part. The order starts from the saved ZOrder list, or from ConvertOldOrder when none was
        /// saved. Fields not yet listed are then inserted right after the last listed field met in
        /// field order, and frames move to the front. Each list index becomes that field's
        /// BaseZOrder.
        /// </summary>
        private void CalculateZOrder()
        {
            // ID of the most recently placed or found field. A value of -1 means a new field goes
            // to position 0.
            int lastID = -1;
            // Duplicate IDs are zeroed first, so the loop below gives those fields fresh IDs and
            // FindList sees each ID once.
            CheckUniqueFieldIDs(this);

            // Capacity FieldCount covers every candidate; InsertList grows the list by 100 if more
            // arrive.
            LIST list = MakeList(FieldCount);
            if (list == null)
                return;

            // The saved order is the ID list PersistZOrder wrote. The empty default yields an
            // empty list, which sends control to ConvertOldOrder.
            ByteList<int> savedOrder = new ByteList<int>(PropertyBag.Get((ushort)ScreenPropertyCodes.ZOrder, new byte[0]));
            if (savedOrder == null || savedOrder.Count == 0)
            {
                if (!ConvertOldOrder(list, this, false))
                {
                    FreeList(list);
                    return;
                }
            }
            else
            {
                // Each saved ID is located by a linear scan. IDs with no matching field,
                // windowless fields and function keys are dropped, and InsertList ignores an ID
                // already listed.
                foreach (int id in savedOrder)
                {
                    int index = 0;
                    for (; index < FieldCount; index++)
                    {
                        if (m_Fields[index].ID == id)
                            break;
                    }

                    // A failed AppendList stops the calculation and leaves every BaseZOrder
                    // untouched.
                    if (index < FieldCount && !m_Fields[index].HasNoWindow && m_Fields[index].HostField.Class != FieldClass.FunctionKey && !AppendList(list, id))
                    {
                        FreeList(list);
                        return;
                    }
                }
            }

            // Index to return to after following a chain of linked host fields; -1 when not inside
            // a chain.
            int linkResumeIndex = -1;
            for (int i = 0; i < FieldCount; i++)
            {
                Field field = m_Fields[i];
                bool insert = true;

                // Every visited field gets a non-zero ID, including fields left out of the list.
                if (field.ID == 0)
                    field.ID = CreateUniqueFieldID();

                // Windowless fields, function keys (ordered by CalculateKeyOrder) and grid parts
                // are kept out of the z-order list.
                if (field.HasNoWindow)
                    insert = false;
                else if (field.HostField.Class == FieldClass.FunctionKey
                    || field.HostField.Class == FieldClass.GridField
                    || field.HostField.Class == FieldClass.GridOptionField
                    || field.HostField.Class == FieldClass.GridHeadingField)
                    insert = false;

                if (insert)
                {
                    // A field already listed keeps its place and becomes the anchor for the next
                    // new field.
                    if (FindList(list, field.ID) != -1)
                    {
                        insert = false;
                        lastID = field.ID;
                    }
                }

                if (insert)
                {
                    int position;
                    // A new field goes right after the anchor. With list [A,B] and anchor A, new
                    // field C is inserted at 1, giving [A,C,B]. With no anchor it goes to position
                    // 0.
                    if (lastID == -1)
                        position = 0;
                    else
                    {
                        position = FindList(list, lastID);
                        // When the anchor is not found, position stays -1 and InsertList appends.
                        if (position >= 0)
                            position++;
                    }

                    if (!InsertList(list, position, field.ID))
                    {
                        FreeList(list);
                        return;
                    }

                    lastID = field.ID;

                    // A frame ends at index 0, the lowest order. The anchor then moves to the last
                    // entry, so the next new field is appended after everything.
                    if (field.HostField.Type == FieldType.Frame)
                    {
                        // The shift runs from the frame's slot down to 1, moving the entries before
                        // it aside. For example [A,B,F] becomes [F,A,B].
                        for (int j = FindList(list, field.ID); j > 0; j--)
                            list.pList[j] = list.pList[j - 1];

                        list.pList[0] = field.ID;
                        lastID = list.pList[list.iCount - 1];
                    }
                }

                // Linked host fields are followed at once. i is set one before Next.Index so the
                // loop increment lands on it, and the first link records where to resume. For
                // fields 0..5 with 1 linked to 4, the visit order is 0,1,4,2,3,4,5; the second
                // visit of 4 only finds it already listed.
                if (field.HostField.Next != null)
                {
                    if (linkResumeIndex == -1)
                        linkResumeIndex = i;

                    i = field.HostField.Next.Index - 1;
                }
                else if (linkResumeIndex != -1)
                {
                    // At the end of the chain, the loop continues with the field after the one
                    // that started it.
                    i = linkResumeIndex;
                    linkResumeIndex = -1;
                }
            }

            // Non-key fields are cleared to -1 first, so fields left out of the list keep ZOrder
            // -1.
            for (int i = 0; i < FieldCount; i++)
            {
                if (m_Fields[i].HostField.Class != FieldClass.FunctionKey)
                    m_Fields[i].ZOrder = -1;
            }

            // List position becomes BaseZOrder, so the first listed ID gets 0, the next 1, and so
            // on.
            for (int order = 0; order < list.pList.Length; order++)
            {
                for (int i = 0; i < FieldCount; i++)
                {
                    if (m_Fields[i].ID == list.pList[order])
                    {
                        m_Fields[i].BaseZOrder = order;
                        break;
                    }
                }
            }

            FreeList(list);
        }

        /// <summary>
        /// Same scheme as CalculateZOrder, applied to function keys only. Keys that are not zapped
        /// and have text are ordered from the saved FunctionKeyOrder list or ConvertOldOrder. New
        /// keys are inserted after the last key met in field order, and each list index becomes
        /// that key's BaseZOrder. There is no frame or linked-field handling here.
        /// </summary>
        internal void CalculateKeyOrder()
        {
            int lastID = -1;
            CheckUniqueFieldIDs(this);

            // Counts qualifying keys to size the list; InsertList grows it if more arrive.
            int keyCount = 0;
            for (int i = 0; i < FieldCount; i++)
            {
                if (m_Fields[i].HostField.Class == FieldClass.FunctionKey && !m_Fields[i].HostField.IsZapped && m_Fields[i].HostField.HasText)
                    keyCount++;
            }

            LIST list = MakeList(keyCount);
            if (list == null)
                return;

            ByteList<int> savedOrder = new ByteList<int>(PropertyBag.Get((ushort)ScreenPropertyCodes.FunctionKeyOrder, new byte[0]));
            if (savedOrder == null || savedOrder.Count == 0)
            {
                if (!ConvertOldOrder(list, this, true))
                {
                    FreeList(list);
                    return;
                }
            }
            else
            {
                foreach (int id in savedOrder)
                {
                    int index = 0;
                    for (; index < FieldCount; index++)
                    {
                        if (m_Fields[index].ID == id)
                            break;
                    }

                    // A saved ID is kept when it names a function key with text. Whether that key
                    // is zapped is not tested at this step.
                    if (index < FieldCount && m_Fields[index].HostField.Class == FieldClass.FunctionKey && m_Fields[index].HostField.HasText && !AppendList(list, id))
                    {
                        FreeList(list);
                        return;
                    }
                }
            }

            for (int i = 0; i < FieldCount; i++)
            {
                Field field = m_Fields[i];
                if (field.HostField.Class == FieldClass.FunctionKey && !field.HostField.IsZapped && field.HostField.HasText)
                {
                    if (field.ID == 0)
                        field.ID = CreateUniqueFieldID();

                    // A key already listed becomes the anchor. A new key is inserted right after
                    // the anchor, or at 0 when no anchor has been met.
                    int position = FindList(list, field.ID);
                    if (position != -1)
                    {
                        lastID = field.ID;
                    }
                    else
                    {
                        if (lastID == -1)
                            position = 0;
                        else
                        {
                            position = FindList(list, lastID);
                            if (position >= 0)
                                position++;
                        }

                        if (!InsertList(list, position, field.ID))
                        {
                            FreeList(list);
                            return;
                        }

                        lastID = field.ID;
                    }
                }
            }

            // Only function keys are reset to -1 here, so this pass leaves the z-order of other
            // fields alone.
            for (int i = 0; i < FieldCount; i++)
            {
                if (m_Fields[i].HostField.Class == FieldClass.FunctionKey)
                    m_Fields[i].ZOrder = -1;
            }

            int[] orderedIDs = list.pList;
            for (int order = 0; order < orderedIDs.Length; order++)
            {
                for (int i = 0; i < FieldCount; i++)
                {
                    if (m_Fields[i].ID == orderedIDs[order])
                    {
                        m_Fields[i].BaseZOrder = order;
                        break;
                    }
                }
            }

            FreeList(list);
        }

        /// <summary>
        /// Zeroes one ID of each duplicate pair so callers can assign a fresh one. Fields with ID 0
        /// and GridPromptField types take no part.
        /// </summary>
        private static void CheckUniqueFieldIDs(Screen screen)
        {
            List<Field> fields = screen.Fields.Cast<Field>().Where(field => field.ID != 0 && field.HostField.Type != FieldType.GridPromptField).ToList();

            for (int current = 0; current < fields.Count; current++)
            {
                Field currentField = fields[current];
                for (int previous = 0; previous < current; previous++)
                {
                    Field previousField = fields[previous];
                    // Each field is compared with every earlier field; the inner loop stops at the
                    // first clash.
                    if (!currentField.Equals(previousField) && currentField.ID == previousField.ID)
                    {
                        // A zapped later field gives up its ID. Example: X (ID 7) followed by
                        // zapped Y (ID 7) leaves Y at 0. If Y were not zapped, X would drop to 0
                        // and the later field would keep 7.
                        if (currentField.HostField.IsZapped)
                        {
                            currentField.ID = 0;
                            break;
                        }

                        previousField.ID = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills pList from each field's OldZOrder when no saved order exists. bKeys selects
        /// function keys with text; otherwise windowed non-key fields are used. Returns false only
        /// when an insert fails.
        /// </summary>
        private static bool ConvertOldOrder(LIST pList, Screen screen, bool bKeys)
        {
            for (int i = 0; i < screen.FieldCount; i++)
            {
                if (bKeys)
                {
                    if (screen[i].HostField.Class != FieldClass.FunctionKey || screen[i].HostField.IsZapped || !screen[i].HostField.HasText)
                        continue;
                }
                else
                {
                    if (screen[i].HasNoWindow || screen[i].HostField.Class == FieldClass.FunctionKey)
                        continue;
                }

                if (screen[i].ID == 0)
                    screen[i].ID = screen.CreateUniqueFieldID();

                // -1 means the field has no stored old order, so it is appended.
                int oldOrder = screen[i].OldZOrder;
                if (oldOrder == -1)
                {
                    if (!AppendList(pList, screen[i].ID))
                        return false;
                }
                else
                {
                    // The old order is clamped to the last field index and then to i-1, so it
                    // always names an earlier field. For field i=3 with OldZOrder 5 the value
                    // becomes 2; for i=0 it becomes -1.
                    if (oldOrder >= screen.FieldCount)
                        oldOrder = screen.FieldCount - 1;

                    if (oldOrder >= i)
                        oldOrder = i - 1;

                    int position;
                    if (!bKeys)
                    {
                        // For ordinary fields the slot is the list position of the nearest earlier
                        // windowed non-key field, so the new ID is inserted ahead of it. If there
                        // is no such field, position is -1 and InsertList appends.
                        for (; oldOrder >= 0; oldOrder--)
                        {
                            if (!screen[oldOrder].HasNoWindow && screen[oldOrder].HostField.Class != FieldClass.FunctionKey)
                                break;
                        }

                        if (oldOrder < 0)
                            position = -1;
                        else
                            position = FindList(pList, screen[oldOrder].ID);
                    }
                    else
                    {
                        // For keys, the clamped field index is used directly as a list position;
                        // out-of-range values append.
                        position = oldOrder;
                    }

                    if (!InsertList(pList, position, screen[i].ID))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates an empty list with room for iMax IDs plus one slot for the trailing zero.
        /// </summary>
        private static LIST MakeList(int iMax)
        {
            LIST list = new LIST { iCount = 0, iMax = iMax, pList = new int[iMax + 1] };
            list.pList[0] = 0;
            return list;
        }

        private static void FreeList(LIST p)
        {
        }

        /// <summary>
        /// Inserts at iCount, the end of the used part of the list.
        /// </summary>
        private static bool AppendList(LIST p, int dwID)
        {
            return InsertList(p, p.iCount, dwID);
        }

        /// <summary>
        /// Inserts dwID at iIndex and keeps a zero after the last used entry. A null list returns
        /// false, and an ID already present returns true without change. An index below 0 or past
        /// iCount appends, and a full array grows by 100. Example: iMax 2 holding [5,9]; inserting
        /// 4 at 1 raises iMax to 102 and gives [5,4,9,0,...].
        /// </summary>
        private static bool InsertList(LIST p, int iIndex, int dwID)
        {
            if (p == null)
                return false;

            for (int i = 0; i < p.iCount; i++)
            {
                if (p.pList[i] == dwID)
                    return true;
            }

            if (iIndex < 0 || iIndex > p.iCount)
                iIndex = p.iCount;

            if (p.iCount >= p.iMax)
            {
                int[] grown = new int[p.iMax + 100 + 1];
                if (p.pList != null)
                    Array.Copy(p.pList, grown, p.iCount);

                p.pList = grown;
                p.iMax += 100;
            }

            // Shifts entries right, from the end down to iIndex, to open the slot.
            for (int i = p.iCount; i > iIndex; i--)
                p.pList[i] = p.pList[i - 1];

            p.pList[iIndex] = dwID;
            p.iCount++;
            p.pList[p.iCount] = 0;
            return true;
        }

        /// <summary>
        /// Linear search over the used entries. Returns -1 for a null list or a missing ID.
        /// </summary>
        private static int FindList(LIST p, int dwID)
        {
            if (p == null)
                return -1;

            for (int i = 0; i < p.iCount; i++)
            {
                if (p.pList[i] == dwID)
                    return i;
            }

            return -1;
        }

        #endregion

        #region IScreen Members

        /// <summary>
        /// Gets or sets the <see cref="Screen"/> object's active control.
        /// </summary>
        [PropertyCode(ScreenPropertyCodes.ActiveControl)]
        [ReadOnly(true)]
        [RuntimeOnly(true)]
        public IField ActiveControl
        {
            // An explicitly set active control wins. Otherwise the focus field is promoted through
            // SetActiveControl and returned, which can focus it and raise ActiveControl. With
            // neither, the result is null.
            get
            {
                if (m_ActiveControl != null)
                    return m_ActiveControl;

                if (FocusField != null)
                {
                    ActiveControl = FocusField;
                    return FocusField;
                }

                return null;
            }
            // Writes go through SetActiveControl, which may pass the field on to the master form.
            set => SetActiveControl(value);
        }

        /// <summary>
        /// Gets or sets a value which will automatically detect controls aligned to DataGrid columns.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.AlignControlsToGridColumns)]
        [Advanced]
        [Description("Gets or sets a value which will automatically detect controls aligned to DataGrid columns.")]
        public bool AlignControlsToGridColumns
        {
            get
            {
                // Without a presentation space this reads false, whatever is stored.
                if (!HasPs)
                    return false;

                // Falls back to the repository's subfile setting. Writes trigger a full Reload so
                // recognition uses the new value.
                return (bool)this[nameof(AlignControlsToGridColumns), AlignControlsToGridColumnsDefault];
            }
            set
            {
                this[nameof(AlignControlsToGridColumns)] = value;
                Reload();
            }
        }
        private bool AlignControlsToGridColumnsDefault => Repository.Subfiles.AutoDetectAlignedFields;

        /// <summary>
        /// Gets or sets a value which allows drag/drop support.
        /// </summary>
        [PropertyCategory(PropertyCategories.Behaviour)]
        [PropertyCode(ScreenPropertyCodes.AllowDrop)]
        [DefaultValue(false)]
        [Advanced]
        [Description("Gets or sets a value which allows drag/drop support.")]
        public bool AllowDrop
        {
            get => (bool)this[nameof(AllowDrop)];
            set => this[nameof(AllowDrop)] = value;
        }
        /// <summary>
        /// Reading this creates the runtime environment on first use.
        /// </summary>
        private IApplicationObject AppObject => RuntimeEnvironment.Globals.AppObject();

        /// <summary>
        /// Specifies whether DateCombo controls should detect the date format from the initial text.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.AutoDetectDateFormats)]
        [Advanced]
        [Description("Specifies whether DateCombo controls should detect the date format from the initial text.")]
        public bool AutoDetectDateFormats
        {
            get => (bool)this[nameof(AutoDetectDateFormats), AutoDetectDateFormatsDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.AutoDetectDateFormats, value);
                Reload();
            }
        }
        private bool AutoDetectDateFormatsDefault => Repository.Categories.AutoDetectDateFormats;

        /// <summary>
        /// Gets or sets the background color of the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.BackColor)]
        [TypeConverter(typeof(LookColorConverter))]
        [DefaultValue(0xFFFFFF)]
        [Description("Gets or sets the background color of the form.")]
        public LookColor BackColor
        {
            // BackColorDefault, when set, replaces the display scheme's background as the fallback
            // color.
            get => (LookColor)this[nameof(BackColor), BackColorDefault ?? DisplayAttributes.BackgroundColor(DisplayCategory.BACKGROUND, 0x720000)];
            set => SetColor(ScreenPropertyCodes.BackColor, value);
        }

        public LookColor BackColorDefault
        {
            get => m_BackColorDefault;
            // Raises BackColor as well, since the default feeds BackColor's getter.
            set => SetProperty(ref m_BackColorDefault, value, nameof(BackColorDefault), nameof(BackColor));
        }

        /// <summary>
        /// Gets or sets the default calendar type used by the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.CalendarID)]
        [PropertyEditor("CalendarPropertyEditor")]
        [TypeConverter(typeof(EnumConverter<CalendarID>))]
        [DefaultValue(CalendarID.GREGORIAN)]
        [Description("Gets or sets the default calendar type used by the form.")]
        [Advanced]
        public CalendarID CalendarID
        {
            get => (CalendarID)this[nameof(CalendarID), CalendarIDDefault];
            set => SetLong(ScreenPropertyCodes.CalendarID, (int)value);
        }
        /// <summary>
        /// Reads the region data of the current host screen data.
        /// </summary>
        private int CalendarIDDefault => HostScreen.ScreenData.RegionInfo.Calendar;

        IChildControlCollection IControlCanvas.Children => this.Children;
        /// <summary>
        /// Created on first read. Enabled refreshes the fields in this collection when enabling.
        /// </summary>
        public ChildControlCollection Children => m_ChildControlCollection ?? (m_ChildControlCollection = new ChildControlCollection(this, this));

        /// <summary>
        /// Gets or sets the text of the form's title bar.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.Caption)]
        [DefaultValue("")]
        [Description("Gets or sets the text of the form's title bar.")]
        public string Caption
        {
            get => (string)this[nameof(Caption), CaptionDefault];
            set
            {
                SetText(ScreenPropertyCodes.Caption, value);

                // Summary is announced as changed only when the form has no Name.
                if (string.IsNullOrEmpty(Name))
                    OnPropertyChanged("Summary");
            }
        }
        /// <summary>
        /// The host screen's title is the Caption fallback and also TitleDefault.
        /// </summary>
        public string CaptionDefault => HostScreen.Title;

        /// <summary>
        /// Gets or sets the Coded Character Set Identifier (CCSID), which defines the form's code page and character set.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the form's code page and character set.")]
        public int CCSID
        {
            get => (int)this[nameof(CCSID), CCSIDDefault];
            set => SetLong(ScreenPropertyCodes.CCSID, value);
        }
        private int CCSIDDefault => HostScreen.ScreenData.RegionInfo.HostCodePage;

        /// <summary>
        /// Gets or sets the key to be sent to the host when close button is clicked.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.CloseKey)]
        [PropertyEditor("CloseKeyPropertyEditor")]
        [TypeConverter(typeof(EnumConverter<AidKey>))]
        [Advanced]
        [Description("Gets or sets the key to be sent to the host when close button is clicked.")]
        public AidKey CloseKey
        {
            // Only a popup, as decided by IsPopup, reports a close key; every other form reads
            // None whatever is stored. The stored or default value is converted to a short before
            // the cast.
            get => IsPopup(this) ? (AidKey)Convert.ToInt16(GetValue<ScreenPropertyCodes>(ScreenPropertyCodes.CloseKey, CloseKeyDefault)) : AidKey.None;
            set => SetShort(ScreenPropertyCodes.CloseKey, (short)value);
        }
        /// <summary>
        /// The default comes from the user's ClosePopup preference.
        /// </summary>
        private VirtualKey CloseKeyDefault => Settings.Preferences.ClosePopup;

        /// <summary>
        /// Returns the command entry control reference if any.
        /// </summary>
        [PropertyCode(ScreenPropertyCodes.CommandControl)]
        [ReadOnly(true)]
        [RuntimeOnly(true)]
        public IField CommandControl
        {
            // Returns the first non-zapped CommandEntry field in field order, or null.
            get
            {
                for (int i = 0; i < FieldCount; i++)
                    if (!this[i].HostField.IsZapped && this[i].HostField.Class == FieldClass.CommandEntry)
                        return this[i];

                return null;
            }
        }

        /// <summary>
        /// Returns a ControlCollection for the <see cref="Screen"/> object.
        /// </summary>
        [PropertyCode(ScreenPropertyCodes.Controls)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public ControlCollection Controls => m_ControlCollection ?? (m_ControlCollection = new ControlCollection(this));
        /// <summary>
        /// Controls creates its collection on first read and Dispose disposes it; this interface
        /// member returns that same instance.
        /// </summary>
        IControlCollection IScreen.Controls => this.Controls;

        /// <summary>
        /// HostPage is the effective CCSID, and Charset translates it through
        /// CodePage.TranslateECPInfo.
        /// </summary>
        public int HostPage => CCSID;
        public byte Charset => (byte)CodePage.TranslateECPInfo(CCSID);

        /// <summary>
        /// Gets or sets the recognition engine should generate read-only controls for manually identified host fields.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.CreateReadOnlyControls)]
        [DefaultValue(false)]
        [Advanced]
        [Description("Gets or sets the recognition engine should generate read-only controls for manually identified host fields.")]
        public bool CreateReadOnlyControls
        {
            get => (bool)this[nameof(CreateReadOnlyControls), CreateReadOnlyControlsDefault];
            set
            {
                this[nameof(CreateReadOnlyControls)] = value;
                Reload();
            }
        }
        private bool CreateReadOnlyControlsDefault => Repository.Categories.RecogniseAdvancedReadOnlyControls;

        /// <summary>
        /// This value can be used to nominate a custom CSS class(es).
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.CssClass)]
        [SupportedProduct(SupportedProduct.IWE)]
        [DefaultValue("")]
        [Description("This value can be used to nominate a custom CSS class(es).")]
        [Advanced]
        public string CssClass
        {
            get => (string)this[nameof(CssClass)];
            set
            {
                // An invalid value throws before anything is stored, leaving the old CssClass in
                // place.
                if (!Validate.IsValidCss(value))
                    throw new ArgumentException("Invalid CssClass entry");
                SetText(ScreenPropertyCodes.CssClass, value);
            }
        }

        /// <summary>
        /// Gets or sets the currency symbol to be used for the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.CurrencySymbol)]
        [PropertyEditor("CurrencySymbolPropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the currency symbol to be used for the form.")]
        public string CurrencySymbol
        {
            // Regional text properties fall back to the host screen's region info and reload on
            // write so recognition uses the new format.
            get => (string)GetValue(ScreenPropertyCodes.CurrencySymbol, CurrencySymbolDefault);
            set
            {
                SetText(ScreenPropertyCodes.CurrencySymbol, value);
                Reload();
            }
        }
        private string CurrencySymbolDefault => HostScreen.ScreenData.RegionInfo.Currency;

        /// <summary>
        /// Gets or sets the default date format for DateCombo controls.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.DateFormat)]
        [PropertyEditor("DateFormatPropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the default date format for DateCombo controls.")]
        public string DateFormat
        {
            get => (string)GetValue(ScreenPropertyCodes.DateFormat, DateFormatDefault);
            set
            {
                SetText(ScreenPropertyCodes.DateFormat, value);
                Reload();
            }
        }
        private string DateFormatDefault => HostScreen.ScreenData.RegionInfo.DateFormat;

        /// <summary>
        /// Gets or sets the decimal seperator character to be used for the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.DecimalSymbol)]
        [PropertyEditor("DecimalSymbolPropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the decimal seperator character to be used for the form.")]
        public string DecimalSymbol
        {
            get => (string)GetValue(ScreenPropertyCodes.DecimalSymbol, DecimalSymbolDefault);
            set
            {
                SetText(ScreenPropertyCodes.DecimalSymbol, value);
                Reload();
            }
        }
        private string DecimalSymbolDefault => HostScreen.ScreenData.RegionInfo.Decimal;

        /// <summary>
        /// Gets or sets the symbol that groups digits within numeric vaues.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.DigitGroupingSymbol)]
        [PropertyEditor("DigitGroupingSymbolPropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the symbol that groups digits within numeric vaues.")]
        public string DigitGroupingSymbol
        {
            get => (string)GetValue(ScreenPropertyCodes.DigitGroupingSymbol, DigitGroupingSymbolDefault);
            set
            {
                SetText(ScreenPropertyCodes.DigitGroupingSymbol, value);
                Reload();
            }
        }
        private string DigitGroupingSymbolDefault => HostScreen.ScreenData.RegionInfo.Thousand;

        /// <summary>
        /// Gets the collection of files dropped onto the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.DroppedFiles)]
        [DefaultValue("")]
        [RuntimeOnly]
        [Description("Gets the collection of files dropped onto the form.")]
        [ReadOnly(true)]
        public Collection DroppedFiles
        {
            // Created empty on first read, so readers only see null if null was assigned.
            get => m_DroppedFiles ?? (m_DroppedFiles = new Collection());
            set => SetProperty(ref m_DroppedFiles, value);
        }

        /// <summary>
        /// Returns a FieldsCollection for the <see cref="Screen"/> object.
        /// </summary>
        [Browsable(false)]
        IReadOnlyList<IField> IScreen.Fields => this.Fields;
        /// <summary>
        /// Read-only view over m_Fields; later inserts and removals show through it.
        /// </summary>
        public IReadOnlyList<Field> Fields => m_FieldsCastCollection;

        /// <summary>
        /// Specifies whether the recognition engine should exclude standard date formats from a list of field choices.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.FilterDateFormats)]
        [Advanced]
        [Description("Specifies whether the recognition engine should exclude standard date formats from a list of field choices.")]
        public bool FilterDateFormats
        {
            get => (bool)this[nameof(FilterDateFormats), FilterDateFormatsDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.FilterDateFormats, value);
                Reload();
            }
        }
        private bool FilterDateFormatsDefault => Repository.ComboFields.UseDateFiltering;

        /// <summary>
        /// Specifies whether the recognition engine should exclude detected numeric ranges from a list of field choices.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.FilterNumRanges)]
        [Advanced]
        [Description("Specifies whether the recognition engine should exclude detected numeric ranges from a list of field choices.")]
        public bool FilterNumRanges
        {
            get => (bool)this[nameof(FilterNumRanges), FilterNumRangesDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.FilterNumRanges, value);
                Reload();
            }
        }
        private bool FilterNumRangesDefault => Repository.ComboFields.UseNumericRangeFiltering;

        /// <summary>
        /// Specifies whether the recognition engine should detect generic wildcard values (usually beginning with an asterisk) from a list of field choices.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.FilterSmartChoices)]
        [Advanced]
        [Description("Specifies whether the recognition engine should detect generic wildcard values (usually beginning with an asterisk) from a list of field choices.")]
        public bool FilterSmartChoices
        {
            get => (bool)this[nameof(FilterSmartChoices), FilterSmartChoicesDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.FilterSmartChoices, value);
                Reload();
            }
        }
        private bool FilterSmartChoicesDefault => Repository.ComboFields.UseSmartChoiceFiltering;

        /// <summary>
        /// Gets the collection of form-level function keys.
        /// </summary>
        [PropertyCode(ScreenPropertyCodes.FunctionKeys)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public FunctionKeyCollection FunctionKeys => m_FunctionKeyCollection ?? (m_FunctionKeyCollection = new FunctionKeyCollection(this));
        /// <summary>
        /// FunctionKeys creates its collection on first read; this interface member returns that
        /// same instance.
        /// </summary>
        IFunctionKeyCollection IScreen.FunctionKeys => this.FunctionKeys;

        /// <summary>
        /// Design-only grid size stored as a short. The cast keeps only the low 16 bits of the int.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.GridHeight)]
        [DefaultValue(10)]
        [DesignOnly(true)]
        [Advanced]
        [NewlookObsolete(true)]
        public int GridHeight
        {
            get => (int)this[nameof(GridHeight)];
            set => SetShort(ScreenPropertyCodes.GridHeight, (short)value);
        }

        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.GridWidth)]
        [DefaultValue(10)]
        [DesignOnly(true)]
        [Advanced]
        [NewlookObsolete(true)]
        public int GridWidth
        {
            get => (int)this[nameof(GridWidth)];
            set => SetShort(ScreenPropertyCodes.GridWidth, (short)value);
        }

        /// <summary>
        /// Gets or sets the height of the form (in pixels).
        /// </summary>
        [PropertyCategory(PropertyCategories.Position)]
        [PropertyCode(ScreenPropertyCodes.Height)]
        [DefaultValue(0)]
        [Description("Gets or sets the height of the form (in pixels).")]
        public int Height
        {
            // Height comes from the fixed layout through InternalHeight and reads 0 when the
            // layout has no fixed size.
            [DebuggerStepThrough]
            get => InternalHeight;

            set
            {
                // Writes are accepted only on a resizable form; see Resizable.
                if (!Resizable)
                    ThrowReadOnlyPropertyException("Height");

                InternalHeight = value;
            }
        }

        /// <summary>
        /// Specifies whether the underline attribute is to be ignored (not displayed) in
        /// the GUI for non-entry capable host fields.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.IgnoreUnderlineOnStatics)]
        [Advanced]
        [Description("Specifies whether the underline attribute is to be ignored (not displayed) in the GUI for non-entry capable host fields.")]
        public bool IgnoreUnderlineOnStatics
        {
            get => (bool)this[nameof(IgnoreUnderlineOnStatics), IgnoreUnderlineOnStaticsDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.IgnoreUnderlineOnStatics, value);
                Reload();
            }
        }
        private bool IgnoreUnderlineOnStaticsDefault => Repository.Categories.ShowAdvancedIgnoreUnderline;

        /// <summary>
        /// Specifies whether the recognition engine should ignore areas of the screen that
        /// have not been written to (and not attempt to create empty controls).
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.IgnoreUnwrittenHostScreenAreas)]
        [Advanced]
        [Description("Specifies whether the recognition engine should ignore areas of the screen that have not been written to (and not attempt to create empty controls).")]
        public bool IgnoreUnwrittenHostScreenAreas
        {
            get => (bool)this[nameof(IgnoreUnwrittenHostScreenAreas), IgnoreUnwrittenHostScreenAreasDefault];
            set
            {
                SetBoolean(ScreenPropertyCodes.IgnoreUnwrittenHostScreenAreas, value);
                Reload();
            }
        }
        private bool IgnoreUnwrittenHostScreenAreasDefault => Repository.Categories.RecogniseAdvancedIgnoreUnwritten;

        /// <summary>
        /// Gets or sets the rendering engine to layout the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.LayoutEngine)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<LayoutEngine>))]
        [DefaultValue(LayoutEngine.None)]
        [Description("Gets or sets the rendering engine to layout the form.")]
        [DesignOnly(true)]
        public LayoutEngine Layout
        {
            // Read straight from the property bag with None as the default, so a form with no
            // stored value reports None.
            get => (LayoutEngine)PropertyBag.Get((ushort)ScreenPropertyCodes.LayoutEngine, (short)LayoutEngine.None);

            set
            {
                // Only a real change stores the value and reloads; assigning the current value
                // does nothing.
                if (value != Layout)
                {
                    SetShort(ScreenPropertyCodes.LayoutEngine, (short)value);
                    Reload();
                }
            }
        }

        /// <summary>
        /// Gets or sets the left offset of the form (in pixels).
        /// </summary>
        [PropertyCategory(PropertyCategories.Position)]
        [PropertyCode(ScreenPropertyCodes.Left)]
        [DefaultValue(0)]
        [Description("Gets or sets the left offset of the form (in pixels).")]
        [ReadOnly(true)]
        public int Left
        {
            // Position comes from a fixed layout and is 0 otherwise. Setting it throws
            // NotSupportedException.
            [DebuggerStepThrough]
            get => (ScreenLayout as IFixedLayout)?.Left ?? 0;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or sets the locale ID for the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.LocaleID)]
        [PropertyEditor("LocalePropertyEditor")]
        [DefaultValue(3081)]
        [DisplayName("LocaleID")]
        [DesignOnly(true)]
        [Advanced]
        [Description("Gets or sets the locale ID for the form.")]
        public int DesignerLocaleID
        {
            get => (int)this[nameof(DesignerLocaleID), LocaleIDDefault];
            set => SetLong(ScreenPropertyCodes.LocaleID, value);
        }
        /// <summary>
        /// With a presentation space the host region's locale is used; otherwise the user default
        /// LCID.
        /// </summary>
        private int LocaleIDDefault => HostScreen.HasPS ? (int)HostScreen.ScreenData.RegionInfo.Locale : (int)Locale.UserDefaultLCID;

        /// <summary>
        /// At run time, when there is a presentation space and editing comes from a session, the
        /// property's default value is used instead of the designer value.
        /// </summary>
        [PropertyCode(ScreenPropertyCodes.LocaleID2)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public uint LocaleID => HostScreen.HasPS && HostScreen.IsEditingFromSession ? (uint)GetDefaultValue(ScreenPropertyCodes.LocaleID) : (uint)DesignerLocaleID;

        /// <summary>
        /// Gets or sets the default mask color for images on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.MaskColor)]
        [TypeConverter(typeof(LookColorConverter))]
        [DefaultValue(0xC0C0C0)] // Color.Silver
        [Advanced]
        [NewlookObsolete(true)]
        [Description("Gets or sets the default mask color for images on the form.")]
        public LookColor MaskColor
        {
            get => (LookColor)this[nameof(MaskColor)];
            set => SetColor(ScreenPropertyCodes.MaskColor, value);
        }

        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.MasterForm)]
        [DefaultValue(false)]
        [Description("Gets or sets whether this is a master form.")]
        public bool MasterForm
        {
            // Read and written directly in the property bag with false as the default; only this
            // assembly can set it.
            get => PropertyBag.Get((ushort)ScreenPropertyCodes.MasterForm, false);
            internal set => PropertyBag.Set((ushort)ScreenPropertyCodes.MasterForm, value);
        }

        /// <summary>
        /// Gets or sets the text of the form's status bar.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.Message)]
        [DefaultValue("")]
        [Description("Gets or sets the text of the form's status bar.")]
        public string Message
        {
            get => (string)GetValue(ScreenPropertyCodes.Message, MessageDefault);
            set => SetText(ScreenPropertyCodes.Message, value);
        }
        /// <summary>
        /// Message falls back to the prompt text captured in MakeControl. MessageColor exposes the
        /// matching color and has no setter.
        /// </summary>
        private string MessageDefault => m_MessageDefaultValue;

        /// <summary>
        /// Gets or sets the text color of the form's status bar.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.MessageColor)]
        [TypeConverter(typeof(LookColorConverter))]
        [DefaultValue(0xC0C0C0)] // Color.Silver
        [Advanced]
        public LookColor MessageColor => m_MessageForeColor;

        /// <summary>
        /// Gets or sets the name used to identify this form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.Name)]
        [ParenthesizePropertyName]
        [DefaultValue("")]
        [Description("Gets or sets the name used to identify this form.")]
        public string Name
        {
            get => (string)this["Name"];
            set => SetText(ScreenPropertyCodes.Name, value);
        }

        /// <summary>
        /// Gets or sets the default format of any numeric output on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Regional)]
        [PropertyCode(ScreenPropertyCodes.NumericFormat)]
        [PropertyEditor("NumericFormatPropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the default format of any numeric output on the form.")]
        public string NumericFormat
        {
            get => (string)GetValue(ScreenPropertyCodes.NumericFormat, NumericFormatDefault);
            set
            {
                SetText(ScreenPropertyCodes.NumericFormat, value);
                Reload();
            }
        }
        private string NumericFormatDefault => HostScreen.ScreenData.RegionInfo.NumericFormat;

        /// <summary>
        /// Returns a reference into the HostScreen, so writes through it change the host screen's
        /// Open Access info directly.
        /// </summary>
        [Browsable(false)]
        public ref OpenAccessScreenInfo OA
        {
            [DebuggerStepThrough]
            get => ref m_HostScreen.OA;
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Activate event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnActivate)]
        [DefaultValue("")]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        [NewlookObsolete(true)]
        [Description("Gets or sets the name of the macro or script to be run when the Activate event occurs.")]
        public string OnActivate
        {
            get => (string)this["OnActivate"];
            set => SetText(ScreenPropertyCodes.OnActivate, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Click event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnClick)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        public string OnClick
        {
            // Click treats a URL stored here as a link to open, not as a script name.
            get => (string)this[nameof(OnClick)];
            set => SetText(ScreenPropertyCodes.OnClick, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when an added form is closed. 
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnClose)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when an added form is closed.")]
        public string OnClose
        {
            get => (string)this[nameof(OnClose)];
            set => SetText(ScreenPropertyCodes.OnClose, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnDblClick)]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        public string OnDblClick
        {
            get => GetText(ScreenPropertyCodes.OnDblClick, string.Empty);
            set => SetText(ScreenPropertyCodes.OnDblClick, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Deactivate event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnDeactivate)]
        [DefaultValue("")]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        [NewlookObsolete(true)]
        [Description("Gets or sets the name of the macro or script to be run when the Deactivate event occurs.")]
        public string OnDeactivate
        {
            get => GetText(ScreenPropertyCodes.OnDeactivate, string.Empty);
            set => SetText(ScreenPropertyCodes.OnDeactivate, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Drop event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnDrop)]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
        public string OnDrop
        {
            get => GetText(ScreenPropertyCodes.OnDrop, string.Empty);
            set => SetText(ScreenPropertyCodes.OnDrop, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnGotFocus)]
        [DefaultValue("")]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        public string OnGotFocus
        {
            get => GetText(ScreenPropertyCodes.OnGotFocus, string.Empty);
            set => SetText(ScreenPropertyCodes.OnGotFocus, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnLostFocus)]
        [DefaultValue("")]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        public string OnLostFocus
        {
            get => GetText(ScreenPropertyCodes.OnLostFocus, string.Empty);
            set => SetText(ScreenPropertyCodes.OnLostFocus, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the OnOpen event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnOpen)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the OnOpen event occurs.")]
        public string OnOpen
        {
            get => GetText(ScreenPropertyCodes.OnOpen, string.Empty);
            set => SetText(ScreenPropertyCodes.OnOpen, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Receive event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnReceive)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the Receive event occurs.")]
        public string OnReceive
        {
            get => GetText(ScreenPropertyCodes.OnReceive, string.Empty);
            set => SetText(ScreenPropertyCodes.OnReceive, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Refresh event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnRefresh)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the Refresh event occurs.")]
        public string OnRefresh
        {
            get => GetText(ScreenPropertyCodes.OnRefresh, string.Empty);
            set => SetText(ScreenPropertyCodes.OnRefresh, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Resize event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnResize)]
        [DefaultValue("")]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        [Description("Gets or sets the name of the macro or script to be run when the Resize event occurs.")]
        public string OnResize
        {
            get => GetText(ScreenPropertyCodes.OnResize, string.Empty);
            set => SetText(ScreenPropertyCodes.OnResize, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Send event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnSend)]
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the Send event occurs.")]
        public string OnSend
        {
            get => GetText(ScreenPropertyCodes.OnSend, string.Empty);
            set => SetText(ScreenPropertyCodes.OnSend, value);
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Timer event occurs.
        /// </summary>
        [PropertyCategory(PropertyCategories.Events)]
        [PropertyCode(ScreenPropertyCodes.OnTimer)]
        [SupportedProduct(SupportedProduct.Desktop)]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the name of the macro or script to be run when the Timer event occurs.")]
        public string OnTimer
        {
            get => GetText(ScreenPropertyCodes.OnTimer, string.Empty);
            set => SetText(ScreenPropertyCodes.OnTimer, value);
        }

        /// <summary>
        /// The application object, reached through the runtime environment, which is created on
        /// first use.
        /// </summary>
        [Browsable(false)]
        public override object Parent => AppObject;

        /// <summary>
        /// Gets or sets the background image file name.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.Picture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        [DefaultValue("")]
        [Advanced]
        [Description("Gets or sets the background image file name.")]
        public string Picture
        {
            get
            {
                // Precedence, highest first: Picture, PictureLocation, PictureTag, then the
                // settings background picture when inheriting, else empty. Example: with only
                // PictureTag set, its text is returned. Quotes around URLs are trimmed last.
                string defaultValue = InheritBackgroundImageFromSettings ? Settings.Display.BgPicture : string.Empty;
                defaultValue = GetText(ScreenPropertyCodes.PictureTag, defaultValue);
                defaultValue = GetText(ScreenPropertyCodes.PictureLocation, defaultValue);
                return GetText(ScreenPropertyCodes.Picture, defaultValue).TrimQuotesFromUrls();
            }
            set
            {
                // The setter removes the other two sources, so the new Picture is the only one
                // left.
                PropertyBag.Remove((ushort)ScreenPropertyCodes.PictureTag);
                PropertyBag.Remove((ushort)ScreenPropertyCodes.PictureLocation);
                SetText(ScreenPropertyCodes.Picture, value);
            }
        }

        /// <summary>
        /// Gets or sets the image alignment.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureAlignment)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<PictureAlignment>))]
        [DefaultValue(PictureAlignment.CenterCenter)]
        [Advanced]
        [Description("Gets or sets the image alignment.")]
        public PictureAlignment PictureAlignment
        {
            get => (PictureAlignment)this[nameof(PictureAlignment), PictureAlignmentDefault];
            set => SetShort(ScreenPropertyCodes.PictureAlignment, (short)value);
        }
        /// <summary>
        /// Picture* defaults follow the settings background only while
        /// InheritBackgroundImageFromSettings holds. OnPropertyChanged announces them again when
        /// Picture changes.
        /// </summary>
        private PictureAlignment PictureAlignmentDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgAlignment : PictureAlignment.CenterCenter;

        /// <summary>
        /// Gets or sets the image color mapping.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureColor)]
        [TypeConverter(typeof(EnumConverter<PictureColor>))]
        [DefaultValue(PictureColor.Normal)]
        [Advanced]
        [NewlookObsolete(true)]
        [Description("Gets or sets the image color mapping.")]
        public PictureColor PictureColor
        {
            get => (PictureColor)this[nameof(PictureColor), PictureColorDefault];
            set => SetShort(ScreenPropertyCodes.PictureColor, (short)value);
        }
        private PictureColor PictureColorDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgColor : PictureColor.Normal;

        /// <summary>
        /// Gets or sets the image opacity (percent).
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureOpacity)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [DefaultValue(100)]
        [Advanced]
        [Description("Gets or sets the image opacity (percent).")]
        public int PictureOpacity
        {
            get => (int)this[nameof(PictureOpacity), PictureOpacityDefault];
            set => SetShort(ScreenPropertyCodes.PictureOpacity, (short)value);
        }
        private int PictureOpacityDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgOpacity : 100;

        /// <summary>
        /// Gets or sets the image quality.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureQuality)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<PictureQuality>))]
        [DefaultValue(PictureQuality.Default)]
        [Advanced]
        [NewlookObsolete(true)]
        [Description("Gets or sets the image quality.")]
        public PictureQuality PictureQuality
        {
            get => (PictureQuality)this[nameof(PictureQuality), PictureQualityDefault];
            set => SetShort(ScreenPropertyCodes.PictureQuality, (short)value);
        }
        private PictureQuality PictureQualityDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgQuality : PictureQuality.Default;

        /// <summary>
        /// Gets or sets the way in which a picture is sized.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureSize)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<PictureSize>))]
        [DefaultValue(PictureSize.Default)]
        [Advanced]
        [Description("Gets or sets the way in which a picture is sized.")]
        public PictureSize PictureSize
        {
            get => (PictureSize)this[nameof(PictureSize), PictureSizeDefault];
            set => SetShort(ScreenPropertyCodes.PictureSize, (short)value);
        }
        private PictureSize PictureSizeDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgSize : PictureSize.Stretch;

        /// <summary>
        /// Gets or sets the way in which a picture is tiled.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.PictureTile)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<PictureTile>))]
        [DefaultValue(PictureTile.Default)]
        [Advanced]
        [NewlookObsolete(true)]
        [Description("Gets or sets the way in which a picture is tiled.")]
        public PictureTile PictureTile
        {
            get => (PictureTile)this[nameof(PictureTile), PictureTileDefault];
            set => SetShort(ScreenPropertyCodes.PictureTile, (short)value);
        }
        private PictureTile PictureTileDefault => InheritBackgroundImageFromSettings ? Settings.Display.BgTile : PictureTile.Default;

        /// <summary>
        /// Gets whether the screen is a popup screen.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.Popup)]
        [DefaultValue(false)]
        [Description("Gets whether the screen is a popup screen.")]
        [RefreshProperties(RefreshProperties.All)]
        public bool Popup
        {
            get => InternalPopup;
            set
            {
                // Popup can only change in design mode. The form then reloads inside a scope that
                // reports every property as changed.
                if (!IsDesignMode)
                    ThrowReadOnlyPropertyException("Popup");

                using (new ScopeEverythingChanged(this))
                {
                    InternalPopup = value;
                    Reload();
                }
            }
        }
        /// <summary>
        /// Without a presentation space the default is false.
        /// </summary>
        private bool PopupDefault => HasPs && HostScreen.IsPopup;

        [PropertyCategory(PropertyCategories.Position)]
        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.PopupLeft)]
        [ReadOnly(true)]
        public int PopupLeft
        {
            // A classic layout keeps separate popup coordinates, and other fixed layouts reuse
            // their plain position. Any other layout reads 0 and ignores writes.
            [DebuggerStepThrough]
            get => (ScreenLayout as ClassicScreenLayout)?.PopupLeft ?? ((ScreenLayout as IFixedLayout)?.Left ?? 0);
            set
            {
                if (ScreenLayout is ClassicScreenLayout layout)
                    layout.PopupLeft = value;
                else if (ScreenLayout is IFixedLayout fixedLayout)
                    fixedLayout.Left = value;
            }
        }

        [PropertyCategory(PropertyCategories.Position)]
        [Description("Scaled height of popup screen when opened in 'SmartClient'.")]
        [PropertyCode(ScreenPropertyCodes.PopupHeight)]
        [DisplayName("ScaledHeight")]
        [DesignOnly(true)]
        public int PopupHeight
        {
            // Same layout resolution as PopupLeft, applied to height.
            [DebuggerStepThrough]
            get => (ScreenLayout as ClassicScreenLayout)?.PopupHeight ?? ((ScreenLayout as IFixedLayout)?.Height ?? 0);
            set
            {
                if (ScreenLayout is ClassicScreenLayout layout)
                    layout.PopupHeight = value;
                else if (ScreenLayout is IFixedLayout fixedLayout)
                    fixedLayout.Height = value;
            }
        }

        [PropertyCategory(PropertyCategories.Position)]
        [PropertyCode(ScreenPropertyCodes.PopupTop)]
        [Browsable(false)]
        [ReadOnly(true)]
        public int PopupTop
        {
            [DebuggerStepThrough]
            get => (ScreenLayout as ClassicScreenLayout)?.PopupTop ?? ((ScreenLayout as IFixedLayout)?.Top ?? 0);
            set
            {
                if (ScreenLayout is ClassicScreenLayout layout)
                    layout.PopupTop = value;
                else if (ScreenLayout is IFixedLayout fixedLayout)
                    fixedLayout.Top = value;
            }
        }

        [PropertyCategory(PropertyCategories.Position)]
        [Description("Scaled width of popup screen when opened in 'SmartClient'.")]
        [PropertyCode(ScreenPropertyCodes.PopupWidth)]
        [DisplayName("ScaledWidth")]
        [DesignOnly(true)]
        public int PopupWidth
        {
            [DebuggerStepThrough]
            get => (ScreenLayout as ClassicScreenLayout)?.PopupWidth ?? ((ScreenLayout as IFixedLayout)?.Width ?? 0);
            set
            {
                if (ScreenLayout is ClassicScreenLayout layout)
                    layout.PopupWidth = value;
                else if (ScreenLayout is IFixedLayout fixedLayout)
                    fixedLayout.Width = value;
            }
        }

        /// <summary>
        /// Specifies whether the recognition engine should attempt to detect Field Choices.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.RecogniseFieldChoices)]
        [DefaultValue(true)]
        [Description("Specifies whether the recognition engine should attempt to detect Field Choices.")]
        public bool RecogniseFieldChoices
        {
            get => (bool)this[nameof(RecogniseFieldChoices)];
            set
            {
                SetBoolean(ScreenPropertyCodes.RecogniseFieldChoices, value);
                Reload();
            }
        }

        /// <summary>
        /// Specifies whether the recognition engine should attempt to detect Field Prompts.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.RecogniseFieldPrompts)]
        [DefaultValue(true)]
        [Description("Specifies whether the recognition engine should attempt to detect Field Prompts.")]
        public bool RecogniseFieldPrompts
        {
            get => (bool)this[nameof(RecogniseFieldPrompts)];
            set
            {
                SetBoolean(ScreenPropertyCodes.RecogniseFieldPrompts, value);
                Reload();
            }
        }

        /// <summary>
        /// Specifies whether the form can be resized by the user.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.Resizable)]
        [Advanced]
        [DontSave]
        [Description("Specifies whether the form can be resized by the user.")]
        [DesignOnly(true)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        public bool Resizable
        {
            // A value set in this session wins; otherwise ResizableDefault decides.
            get => m_Resizable ?? ResizableDefault;
            set
            {
                if (value != Resizable)
                {
                    m_Resizable = value;

                    // Becoming resizable writes the current size back into the layout through
                    // InternalWidth and InternalHeight, which also stamps Version. Becoming fixed
                    // resets the stored Width and Height instead.
                    if (value)
                    {
                        InternalWidth = Width;
                        InternalHeight = Height;
                    }
                    else
                    {
                        ResetPropertyValue(ScreenPropertyCodes.Width);
                        ResetPropertyValue(ScreenPropertyCodes.Height);
                    }

                    OnPropertyChanged("Resizable");
                }
            }
        }
        /// <summary>
        /// A master form is resizable by default. Any other form needs to be a non-popup with a
        /// stored Version plus a stored Width or Height. Example: a saved non-popup form with
        /// Version and Width stored defaults to true; the same form marked Popup defaults to false.
        /// </summary>
        private bool ResizableDefault => MasterForm || !Popup && IsSet(ScreenPropertyCodes.Version) && (IsSet(ScreenPropertyCodes.Width) || IsSet(ScreenPropertyCodes.Height));

        private CreateRuntimeEnvironmentDelegate CreateRuntimeEnvironment { get; }
        public override IRuntimeEnvironment RuntimeEnvironment
        {
            get
            {
                // Created by the delegate on first use. OnVariableSet is attached once at
                // creation, so variable writes update bound fields.
                if (m_RuntimeEnvironment == null)
                {
                    m_RuntimeEnvironment = CreateRuntimeEnvironment(this);
                    m_RuntimeEnvironment.VariableManager.VariableSet += OnVariableSet;
                }
                return m_RuntimeEnvironment;
            }
        }

        /// <summary>
        /// Specifies the number of times that the Timer event should be triggered for the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Timer)]
        [PropertyCode(ScreenPropertyCodes.TimerCount)]
        [Description("Specifies the number of times that the Timer event should be triggered for the form.")]
        public short TimerCount
        {
            get => (short)this[nameof(TimerCount)];
            set => this[nameof(TimerCount)] = value;
        }

        /// <summary>
        /// Specifies the interval, in milliseconds, between Timer events for the Form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Timer)]
        [PropertyCode(ScreenPropertyCodes.TimerInterval)]
        [Description("Specifies the interval, in milliseconds, between Timer events for the Form.")]
        public int TimerInterval
        {
            get => (int)this[nameof(TimerInterval)];
            set => this[nameof(TimerInterval)] = value;
        }

        /// <summary>
        /// Gets or sets the row and column (separated by a comma) of the host cursor position when
        /// the form is sent back to the host.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.SendCursor)]
        [Advanced]
        [Description("Gets or sets the row and column (separated by a comma) of the host cursor position when the form is sent back to the host.")]
        public string SendCursor
        {
            get => GetText(ScreenPropertyCodes.SendCursor, string.Empty);
            set => SetText(ScreenPropertyCodes.SendCursor, value);
        }

        /// <summary>
        /// Specifies whether list values will be displayed in combo box controls.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowDropDownListValues)]
        [DefaultValue(true)]
        [Advanced]
        [Description("Specifies whether list values will be displayed in combo box controls.")]
        public bool ShowDropDownListValues
        {
            get => (bool)this[nameof(ShowDropDownListValues)];
            set
            {
                // Throws InvalidOperationException while OnReceive or OnRefresh is being
                // processed, before anything is stored. The same guard precedes each recognition
                // setting that follows.
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowDropDownListValues, value);
                Reload();
            }
        }

        /// <summary>
        /// Specifies whether recognized field choices are shown on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowFieldChoices)]
        [Description("Specifies whether recognized field choices are shown on the form.")]
        public bool ShowFieldChoices
        {
            get => (bool)this[nameof(ShowFieldChoices), ShowFieldChoicesDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowFieldChoices, value);
                Reload();
            }
        }
        private bool ShowFieldChoicesDefault => Repository.Categories.ShowFieldChoices;

        /// <summary>
        /// Specifies whether recognized field markers (such as &gt; or *) are shown on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowFieldMarkers)]
        [Description("Specifies whether recognized field markers (such as > or *) are shown on the form.")]
        public bool ShowFieldMarkers
        {
            get => (bool)this[nameof(ShowFieldMarkers), ShowFieldMarkersDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowFieldMarkers, value);
                Reload();
            }
        }
        private bool ShowFieldMarkersDefault => Repository.Categories.ShowFieldMarkers;

        /// <summary>
        /// Specifies whether recognized grid (subfile) options are shown on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowGridOptions)]
        [Description("Specifies whether recognized grid (subfile) options are shown on the form.")]
        public bool ShowGridOptions
        {
            get => (bool)this[nameof(ShowGridOptions), ShowGridOptionsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowGridOptions, value);
                Reload();
            }
        }
        private bool ShowGridOptionsDefault => Repository.Categories.ShowSubfileOptions;

        /// <summary>
        /// Specifies whether recognized output fields will be shown with a border.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowOutputBorders)]
        [Description("Specifies whether recognized output fields will be shown with a border.")]
        public bool ShowOutputBorders
        {
            get => (bool)this[nameof(ShowOutputBorders), ShowOutputBordersDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowOutputBorders, value);
                Reload();
            }
        }
        private bool ShowOutputBordersDefault => Repository.Categories.ShowOutputBorders;

        /// <summary>
        /// Specifies whether fields recognized as screen information should be shown on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowScreenInfo)]
        [Description("Specifies whether fields recognized as screen information should be shown on the form.")]
        public bool ShowScreenInfo
        {
            get => (bool)this[nameof(ShowScreenInfo), ShowScreenInfoDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowScreenInfo, value);
                Reload();
            }
        }
        private bool ShowScreenInfoDefault => Repository.Categories.ShowScreenInfo;

        /// <summary>
        /// Specifies whether the recognized screen title should be shown on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.ShowScreenTitle)]
        [Description("Specifies whether the recognized screen title should be shown on the form.")]
        public bool ShowScreenTitle
        {
            get => (bool)this[nameof(ShowScreenTitle), ShowScreenTitleDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                SetBoolean(ScreenPropertyCodes.ShowScreenTitle, value);
                Reload();
            }
        }
        private bool ShowScreenTitleDefault => Repository.Categories.ShowTitle;

        /// <summary>
        /// Gets or sets a additional user-defined information for the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.Tag)]
        [DefaultValue(null)]
        [Advanced]
        [Description("Gets or sets a additional user-defined information for the form.")]
        public string Tag
        {
            get => GetText(ScreenPropertyCodes.Tag, string.Empty);
            set => SetText(ScreenPropertyCodes.Tag, value);
        }

        /// <summary>
        /// Gets the expanded form of 'Caption'.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.Title)]
        [DefaultValue("")]
        [Description("Gets the expanded form of 'Caption'.")]
        [ReadOnly(true)]
        [RuntimeOnly]
        public string Title
        {
            get => (string)this[nameof(Title), TitleDefault];
            set => this[nameof(Title)] = value;
        }
        public string TitleDefault => HostScreen.Title;

        /// <summary>
        /// Gets or sets the top offset of the form (in pixels).
        /// </summary>
        [PropertyCategory(PropertyCategories.Position)]
        [PropertyCode(ScreenPropertyCodes.Top)]
        [DefaultValue(0)]
        [Description("Gets or sets the top offset of the form (in pixels).")]
        [ReadOnly(true)]
        public int Top
        {
            [DebuggerStepThrough]
            get => (ScreenLayout as IFixedLayout)?.Top ?? 0;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Screen is placeholder for actual screen which hopefully will arrive soon.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [DefaultValue(false)]
        [Description("Screen is placeholder for actual screen which hopefully will arrive soon.")]
        public bool Transitional
        {
            get => m_Transitional;
            set => m_Transitional = value;
        }

        /// <summary>
        /// Specifies whether check box controls should be created for entry fields with two
        /// explicit field choices.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseCheckBoxes)]
        [Description("Specifies whether check box controls should be created for entry fields with two explicit field choices.")]
        public bool UseCheckBoxes
        {
            get => (bool)this[nameof(UseCheckBoxes), UseCheckBoxesDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseCheckBoxes)] = value;
                Reload();
            }
        }
        private bool UseCheckBoxesDefault => Repository.Categories.RecogniseCheckBoxes;

        /// <summary>
        /// Specifies whether combo box controls should be created for entry fields with multiple field
        /// choice values.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseComboBoxes)]
        [Description("Specifies whether combo box controls should be created for entry fields with multiple field choice values.")]
        public bool UseComboBoxes
        {
            get => (bool)this[nameof(UseComboBoxes), UseComboBoxesDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseComboBoxes)] = value;
                Reload();
            }
        }
        private bool UseComboBoxesDefault => Repository.Categories.RecogniseComboBoxes;

        /// <summary>
        /// Specifies whether combo box controls containing command history should be created for
        /// recognized command entry fields.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseCommandCombos)]
        [Description("Specifies whether combo box controls containing command history should be created for recognized command entry fields.")]
        public bool UseCommandCombos
        {
            get => (bool)this[nameof(UseCommandCombos), UseCommandCombosDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseCommandCombos)] = value;
                Reload();
            }
        }
        private bool UseCommandCombosDefault => Repository.Categories.RecogniseCommandEntryFields;

        /// <summary>
        /// Specifies whether date combo controls should be created for recognized date fields.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseDateCombos)]
        [Description("Specifies whether date combo controls should be created for recognized date fields.")]
        public bool UseDateCombos
        {
            get => (bool)this[nameof(UseDateCombos), UseDateCombosDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseDateCombos)] = value;
                Reload();
            }
        }
        private bool UseDateCombosDefault => Repository.Categories.RecogniseDateFields;

        /// <summary>
        /// Specifies whether the recognition engine should attempt to detect subfiles and show them
        /// as a DataGrid control.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseGrids)]
        [Description("Specifies whether the recognition engine should attempt to detect subfiles and show them as a DataGrid control.")]
        public bool UseGrids
        {
            get => (bool)this[nameof(UseGrids), UseGridsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseGrids)] = value;
                Reload();
            }
        }
        private bool UseGridsDefault => Repository.Categories.RecogniseSubfiles;

        /// <summary>
        /// Specifies whether the recognition engine should create command buttons for help hyperlinks.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseHyperlinks)]
        [Description("Specifies whether the recognition engine should create command buttons for help hyperlinks.")]
        public bool UseHyperlinks
        {
            get => (bool)this[nameof(UseHyperlinks), UseHyperlinksDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseHyperlinks)] = value;
                Reload();
            }
        }
        private bool UseHyperlinksDefault => Repository.Categories.RecogniseHyperlinks;

        /// <summary>
        /// Specifies whether repeating character patterns will display as lines.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseLines)]
        [Description("Specifies whether repeating character patterns will display as lines.")]
        public bool UseLines
        {
            get => (bool)this[nameof(UseLines), UseLinesDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseLines)] = value;
                Reload();
            }
        }
        private bool UseLinesDefault => Repository.Categories.RecogniseLines;

        /// <summary>
        /// Specifies whether the color assigned in the MaskColor property is used on the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.UseMaskColor)]
        [DefaultValue(true)]
        [Advanced]
        [NewlookObsolete(true)]
        [Description("Specifies whether the color assigned in the MaskColor property is used on the form.")]
        public bool UseMaskColor
        {
            get => (bool)this[nameof(UseMaskColor)];
            set => SetBoolean(ScreenPropertyCodes.UseMaskColor, value);
        }

        /// <summary>
        /// Specifies whether host application menus will be generated as menu button controls.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseMenus)]
        [Description("Specifies whether host application menus will be generated as menu button controls.")]
        public bool UseMenus
        {
            get => (bool)this[nameof(UseMenus), UseMenusDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseMenus)] = value;
                Reload();
            }
        }
        private bool UseMenusDefault => Repository.Categories.RecogniseMenus;

        /// <summary>
        /// Specifies whether host continuation fields are displayed as Multiline TextBox controls.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseMultiLineTextBoxes)]
        [Description("Specifies whether host continuation fields are displayed as Multiline TextBox controls.")]
        public bool UseMultiLineTextBoxes
        {
            get => (bool)this[nameof(UseMultiLineTextBoxes), UseMultiLineTextBoxesDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseMultiLineTextBoxes)] = value;
                Reload();
            }
        }
        private bool UseMultiLineTextBoxesDefault => Repository.Categories.RecogniseMLEs;

        /// <summary>
        /// Specifies whether field choices will be created as OptionButton controls where appropriate.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseOptionButtons)]
        [Description("Specifies whether field choices will be created as OptionButton controls where appropriate.")]
        public bool UseOptionButtons
        {
            get => (bool)this[nameof(UseOptionButtons), UseOptionButtonsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseOptionButtons)] = value;
                Reload();
            }
        }
        private bool UseOptionButtonsDefault => Repository.Categories.RecogniseRadioButtons;

        /// <summary>
        /// Specifies whether prompt buttons will be created for detected promptable fields.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UsePromptButtons)]
        [Description("Specifies whether prompt buttons will be created for detected promptable fields.")]
        public bool UsePromptButtons
        {
            get => (bool)this[nameof(UsePromptButtons), UsePromptButtonsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UsePromptButtons)] = value;
                Reload();
            }
        }
        private bool UsePromptButtonsDefault => Repository.Categories.RecognisePromptButtons;

        /// <summary>
        /// Specifies whether to apply Windows Themes to the form.
        /// </summary>
        [PropertyCategory(PropertyCategories.Display)]
        [PropertyCode(ScreenPropertyCodes.Themes)]
        [Advanced]
        [NewlookObsolete(false)]
        [Description("Specifies whether to apply Windows Themes to the form.")]
        public bool UseThemes
        {
            get => (bool)this[nameof(UseThemes), UseThemesDefault];
            // Unlike the recognition settings, UseThemes does not reload.
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseThemes)] = value;
            }
        }
        private bool UseThemesDefault => false;

        /// <summary>
        /// Specifies whether UpDown controls will be created for fields that appear to have a numeric range.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseUpDowns)]
        [Description("Specifies whether UpDown controls will be created for fields that appear to have a numeric range.")]
        public bool UseUpDowns
        {
            get => (bool)this[nameof(UseUpDowns), UseUpDownsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseUpDowns)] = value;
                Reload();
            }
        }
        private bool UseUpDownsDefault => Repository.Categories.RecogniseSpinButtons;

        /// <summary>
        /// Specifies whether fields containing URLs will be created as hyperlinks.
        /// </summary>
        [PropertyCategory(PropertyCategories.Recognition)]
        [PropertyCode(ScreenPropertyCodes.UseURLs)]
        [Description("Specifies whether fields containing URLs will be created as hyperlinks.")]
        public bool UseURLs
        {
            get => (bool)this[nameof(UseURLs), UseURLsDefault];
            set
            {
                ThrowExceptionWhenInOnReceiveOrOnRefreshContext();
                this[nameof(UseURLs)] = value;
                Reload();
            }
        }
        private bool UseURLsDefault => Repository.Categories.RecogniseURLs;

        /// <summary>
        /// Specifies the current view mode for the form (whether it is in graphical or emulator mode).
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.View)]
        [PropertyTypeCode(PropertyTypeCode.Int16)]
        [TypeConverter(typeof(EnumConverter<View>))]
        [DefaultValue(View.Default)]
        [Advanced]
        [Description("Specifies the current view mode for the form (whether it is in graphical or emulator mode).")]
        public View View
        {
            get => (View)this[nameof(View)];
            set
            {
                // ViewChanged fires only for a real change.
                if (value != View)
                {
                    SetShort(ScreenPropertyCodes.View, (short)value);
                    OnViewChanged();
                }
            }
        }

        /// <summary>
        /// Gets the Newlook Developer version the screen was saved with.
        /// </summary>
        [PropertyCategory(PropertyCategories.Misc)]
        [PropertyCode(ScreenPropertyCodes.Version)]
        [DefaultValue("")]
        [Description("Gets the Newlook Developer version the screen was saved with.")]
        [Browsable(false)]
        public string Version => (string)this[nameof(Version)];

        public System.Version OverrideVersion
        {
            // Parses the saved Version string. Returns null when the string is empty or not a
            // valid version; the invalid case is also traced.
            get
            {
                string versionString = Version;
                if (!string.IsNullOrEmpty(versionString))
                {
                    if (System.Version.TryParse(versionString, out System.Version result))
                        return result;

                    DebugSingleton.Trace(LogCategory.App, "Unable to parse screen override version: {0}.", versionString);
                }

                return null;
            }
        }

        /// <summary>
        /// Stamped into Version by InternalSave and by every layout width or height write.
        /// </summary>
        public string ProductVersion => "11.1.7.59220";

        /// <summary>
        /// Gets whether the screen is visible on screen or hidden.
        /// </summary>
        [PropertyCategory(PropertyCategories.Behaviour)]
        [PropertyCode(ScreenPropertyCodes.Visible)]
        [DefaultValue(true)]
        [Description("Gets or sets whether the screen is visible on screen or hidden.")]
        public bool Visible => true;

        /// <summary>
        /// Gets or sets the width of the form (in pixels).
        /// </summary>
        [PropertyCategory(PropertyCategories.Position)]
        [PropertyCode(ScreenPropertyCodes.Width)]
        [DefaultValue(0)]
        [Description("Gets or sets the width of the form (in pixels).")]
        public int Width
        {
            [DebuggerStepThrough]
            get => InternalWidth;

            set
            {
                if (!Resizable)
                    ThrowReadOnlyPropertyException("Width");

                InternalWidth = value;
            }
        }

        /// <summary>
        /// Gets the WindowState of the 'Screen'.
        /// </summary>
        [PropertyCategory(PropertyCategories.Appearance)]
        [PropertyCode(ScreenPropertyCodes.WindowState)]
        [DefaultValue(WindowState.Normal)]
        [SupportedProduct(SupportedProduct.Desktop)]
        [Description("Gets the WindowState of the 'Screen'.")]
        [RuntimeOnly]
        public WindowState WindowState => WindowState.Normal;
        #endregion

        #region Public Properties

        /// <summary>
        /// A form with no presentation space counts as added.
        /// </summary>
        public bool Added => !HasPs;

        public int FieldCount => m_Fields.Count;

        /// <summary>
        /// Plain storage with no change notification. SetActiveControl and SetFocusOnControl write
        /// it.
        /// </summary>
        public Field FocusField
        {
            get => m_FocusField;
            set
            {
                if (value != m_FocusField)
                    m_FocusField = value;
            }
        }

        /// <summary>
        /// Returns a reference to the Map object.
        /// </summary>
        public IdentifyMap IdentifyMap => HostScreen.Map;

        public string LocaleShortName => Locale.GetDefaultAbbreviatedEnglishName(LocaleID);

        public string LocaleLongName => LocaleInfo.GetLocaleDescription(LocaleID);

        /// <summary>
        /// Follows Above recursively: if A has B above and B has C above, both A.TopMost and
        /// B.TopMost are C. BottomMost does the same through Below.
        /// </summary>
        public Screen TopMost => Above == null ? this : Above.TopMost;
        public Screen BottomMost => Below == null ? this : Below.BottomMost;

        public Screen Below
        {
            get => m_ScreenBelow;
            set => m_ScreenBelow = value;
        }

        public Screen Above
        {
            get => m_ScreenAbove;
            set => m_ScreenAbove = value;
        }

        /// <summary>
        /// Null when the host screen holds no ScreenID, or an IScreenID of another type.
        /// </summary>
        public ScreenID ScreenID
        {
            get => HostScreen.ScreenID as ScreenID;
            set => HostScreen.ScreenID = value;
        }

        IScreenID IScreen.ScreenID => this.ScreenID;

        /// <summary>
        /// The change history of the form: the revisions stored under its screen ID key, in
        /// revision order. A form that was never saved has none.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChangeManagement.Revision> Revisions =>
            ScreenID?.IsPersistent == true && Repository?.SharedDatabase != null
                ? new ChangeManagement.ChangeManager(Repository.SharedDatabase).revisionHistory(ScreenID.Key).AllRevisions
                : new System.Collections.ObjectModel.ObservableCollection<ChangeManagement.Revision>();

        public HostScreen HostScreen
        {
            [DebuggerStepThrough]
            get => m_HostScreen;
        }

        /// <summary>
        /// Set by the job-data constructor to an unmodified clone; ReRecognise applies a clone of
        /// it again.
        /// </summary>
        public HostScreenData ScreenDataOriginal { get; set; }

        public HostScreenData ScreenData
        {
            get => HostScreen.ScreenData;
            // Replacement data goes through HostScreen.SetScreenData.
            internal set => HostScreen.SetScreenData(value);
        }

        public uint[] PsAttributes => HostScreen.PS.Attributes;

        public PresentationSpace PS => HostScreen.PS;

        public int PsCols => HostScreen.PSColumns;

        public int PsRows => HostScreen.PSRows;

        public int HostCursorPosition => HostScreen.CursorPosition;

        public int HostHomeCursorPosition => HostScreen.HomeCursorPosition;

        /// <summary>
        /// Scroll indicators are suppressed whenever a grid is present.
        /// </summary>
        public bool HasScrollUp => !HasGrid && HostScreen.HasScrollUp;

        public bool HasScrollDown => !HasGrid && HostScreen.HasScrollDown;

        public bool HasGrid => HostScreen.HasGrid;

        public bool HasPs => HostScreen.HasPS;

        public bool IsDesignMode
        {
            get => HostScreen.IsDesignMode;
            set => HostScreen.IsDesignMode = value;
        }

        public bool IsDataBindingEnabled { get; set; }

        public bool Enabled
        {
            get
            {
                // An explicit disable always wins. A master form is disabled under a topmost popup
                // and enabled otherwise. Any other form is enabled only when it is the topmost
                // screen. Example: base B under popup P gives B false and P true.
                if (!m_Enabled)
                    return false;

                Screen topMostScreen = TopMost;
                if (topMostScreen != null)
                {
                    if (MasterForm && topMostScreen.Popup)
                        return false;
                    else if (MasterForm)
                        return m_Enabled;
                    else if (!Equals(topMostScreen))
                        return false;
                }

                return true;
            }
            set
            {
                SetProperty(ref m_Enabled, value);
                // Children and function keys refresh their enabled state when enabling, or when a
                // popup sits above. Disabling a screen with no popup above refreshes nothing.
                if (IsUnderPopup || value)
                {
                    Children.Concat(FunctionKeys).Cast<Field>().ForEach(field => field.RefreshEnabled());
                }
            }
        }

        public bool IsDummy
        {
            get => HostScreen.IsDummy;
            set => HostScreen.IsDummy = value;
        }

        public bool IsEmulatorMode => HostScreen.IsEmulatorMode;
        /// <summary>
        /// True for forms generated from Open Access data, according to the host screen's OA info.
        /// </summary>
        public bool IsGeneratedForm => HostScreen.OA.IsGenerated;

        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.HiddenTag)]
        public string HiddenTag
        {
            get => (string)this[nameof(HiddenTag)];
            set => SetText(ScreenPropertyCodes.HiddenTag, value);
        }

        /// <summary>
        /// A popup form that did not come from the host.
        /// </summary>
        public bool AddedPopup => Popup && !HasPs;

        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.LayoutRows)]
        [PropertyTypeCode(PropertyTypeCode.Bytes)]
        public byte[] LayoutColumnArray
        {
            get => GetPointer(ScreenPropertyCodes.LayoutRows, null);
            set => SetPointer(ScreenPropertyCodes.LayoutRows, value);
        }

        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.LayoutChars)]
        [PropertyTypeCode(PropertyTypeCode.Bytes)]
        public byte[] LayoutRowArray
        {
            get => GetPointer(ScreenPropertyCodes.LayoutChars, null);
            set => SetPointer(ScreenPropertyCodes.LayoutChars, value);
        }

        public bool IsRightToLeft => HostScreen.IsRightToLeft;

        /// <summary>
        /// Tests the type of the current screen data. CalculateAllProperties checks this before
        /// running output mappings, whose cast to JobData throws InvalidCastException for other
        /// data.
        /// </summary>
        public bool IsOpenAccessScreen => ScreenData is JobData;

        public short CurrentTimerCount
        {
            get => m_CurrentTimerCount;
            set => m_CurrentTimerCount = value;
        }

        public IFieldFactory FieldFactory { get; }

        protected internal RecognitionConfiguration RecognitionConfiguration { get; }

        protected internal ISettings Settings { get; }

        /// <summary>
        /// Colors come from the settings' current display scheme.
        /// </summary>
        public GraphicalAppearanceScheme DisplayAttributes => Settings.Display.CurrentDisplayScheme;

        public bool UseFieldExit => Settings.Keyboard.UseFieldExit;

        protected internal SidRepository Repository { get; }

        protected internal IEventQueue EventQueue { get; }

        private ILicenseProvider LicenseProvider { get; }

        #endregion

        #region Events

        /// <summary>
        /// Submit is raised by the SubmitEvent overloads and Loaded by TriggerInitEvent.
        /// PreviewReloaded and Reloaded bracket each Reload, and ViewChanged follows a View change.
        /// </summary>
        public event EventHandler<SubmitEventArgs> Submit;
        public event EventHandler<LoadedEventArgs> Loaded;
        public event EventHandler<ReloadedEventArgs> PreviewReloaded;
        public event EventHandler<ReloadedEventArgs> Reloaded;
        public event EventHandler<EventArgs> ViewChanged;

        protected void OnSubmit(SubmitEventArgs args)
        {
            Submit?.Invoke(this, args);
        }

        protected void OnPreviewReloaded()
        {
            PreviewReloaded?.Invoke(this, new ReloadedEventArgs());
        }

        protected void OnViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnReloaded()
        {
            Reloaded?.Invoke(this, new ReloadedEventArgs());
        }

        #endregion

        #region event triggers

        public void SubmitEvent(HostKey hostKey)
        {
            OnSubmit(new SubmitEventArgs(hostKey));
        }

        public void SubmitEvent(IField buddyControl, HostKey hostKey)
        {
            // The args carry ActiveControl as read back after the set, which can differ from
            // buddyControl. A master-form field makes this screen's active and focus fields null,
            // so null is passed. A field of an unrelated screen leaves the previous active control
            // in place.
            ActiveControl = buddyControl;
            OnSubmit(new SubmitEventArgs(ActiveControl, hostKey));
        }

        public void SubmitEvent(HostKey key, IField autoEnter)
        {
            OnSubmit(new SubmitEventArgs(key, autoEnter));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Control IDs sorted by ZOrder, with ID 0 left out. PersistZOrder saves this list.
        /// </summary>
        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.ZOrder)]
        public List<int> ZOrder => Controls.OrderBy(control => control.ZOrder).Where(control => control.ID != 0).Select(control => control.ID).ToList();

        /// <summary>
        /// Reading this assigns IDs to keys that lack one, so it changes fields as a side effect.
        /// </summary>
        [Browsable(false)]
        [PropertyCode(ScreenPropertyCodes.FunctionKeyOrder)]
        public List<int> FunctionKeyOrder
        {
            get
            {
                List<int> ordering = new List<int>(FunctionKeys.Count);
                foreach (FunctionKeyField functionKey in FunctionKeys.Cast<IField>().OrderBy(functionKey => functionKey.ZOrder).Select(functionKey => functionKey as FunctionKeyField))
                {
                    if (functionKey.ID == 0)
                        functionKey.ID = CreateUniqueFieldID();
                    ordering.Add(functionKey.ID);
                }

                return ordering;
            }
        }

        #endregion

        [Browsable(false)]
        public string Summary => ToString();

        /// <summary>
        /// Always returns "Form", and Summary returns this same text.
        /// </summary>
        public override string ToString()
        {
            return "Form";
        }

        #region Public Methods exposed to MacroExec
        public ushort EventMask { get; set; }

        /// <summary>
        /// Makes a field the active control and gives it focus, and null clears both the active and
        /// focus fields. When the application has a master form, a field on that form is handed to
        /// it and this screen's active control is cleared. Any other field clears the master form's
        /// active control first. A field of another screen, or the field already active, changes
        /// nothing further.
        /// </summary>
        [NewlookMethod]
        public void SetActiveControl(IField control)
        {
            // The cast throws InvalidCastException for an IField that is not a Field.
            Field field = (Field)control;
            if (field == null)
            {
                m_ActiveControl = null;
                FocusField = null;
                OnPropertyChanged("ActiveControl");
                return;
            }

            IScreen appFormScreen = AppObject?.MasterForm;
            if (appFormScreen != null)
            {
                if (appFormScreen.Equals(field.Screen))
                {
                    if (!Equals(appFormScreen))
                    {
                        SetActiveControl(null);
                        appFormScreen.SetActiveControl(field);
                        return;
                    }
                }
                else
                    appFormScreen.SetActiveControl(null);
            }

            if (!Equals(field.Screen) || field.Equals(m_ActiveControl))
                return;

            FocusField = field;
            m_ActiveControl = field;
            field.SetFocus();
            OnPropertyChanged("ActiveControl");
        }

        public void Click()
        {
            // A URL in OnClick is opened as a link, and no event is queued.
            if (Validate.IsUrl(OnClick))
            {
                RuntimeEnvironment.Globals.SystemObject()?.OpenHyperlink(OnClick, string.Empty);
                return;
            }

            TriggerEvent(nameof(OnClick), OnClick);
        }

        public void DblClick()
        {
            TriggerEvent(nameof(OnDblClick), OnDblClick);
        }

        public bool IsEventsEnabled
        {
            // Events never run in design or emulator mode, whatever the stored flag says.
            get => !IsDesignMode && !HostScreen.IsEmulatorMode && m_IsEventsEnabled;
            set
            {
                if (value != m_IsEventsEnabled)
                {
                    m_IsEventsEnabled = value;
                    // Switching off clears HasChanged on every change-tracking field, except after
                    // disposal.
                    if (!m_IsEventsEnabled && !Disposed)
                        Fields.OfType<IChangeFacet>().ForEach(field => field.HasChanged = false);
                }
            }
        }

        /// <summary>
        /// Disposed screens and screens without a ScreenID compare by reference. Otherwise two
        /// Screen objects with equal ScreenIDs are equal. Objects of other types never are.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Screen screen)
            {
                // We don't want to call our 'ScreenID' property if we have been considered as disposed by
                // our parent as we may attempt to access memory that has been released
                if (Disposed || screen.Disposed)
                    return ReferenceEquals(this, screen);

                if (null == ScreenID || null == screen.ScreenID)
                    return ReferenceEquals(this, screen);

                return ScreenID.Equals(screen.ScreenID);
            }

            return false;
        }

        /// <summary>
        /// Consistent with Equals: equal ScreenIDs hash the same, and without one the object hash
        /// is used.
        /// </summary>
        public override int GetHashCode()
        {
            if (null != ScreenID)
                return ScreenID.GetHashCode();

            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the <see cref="Field"/> instance at the specified index.
        /// </summary>
        public Field this[int index]
        {
            // Indices outside 0..FieldCount-1 throw IndexOutOfRangeException rather than the
            // list's own exception.
            get
            {
                if (index < 0 || index >= FieldCount)
                    throw new IndexOutOfRangeException();
                return m_Fields[index];
            }
        }

        public bool IsLoaded
        {
            // Design mode always counts as loaded; at run time TriggerInitEvent sets the flag.
            get => IsDesignMode || m_IsLoaded;
            internal set => m_IsLoaded = value;
        }

        /// <summary>
        /// Parses a "col:row:id" key, and exactly three parts are required. Example: "5:2:300"
        /// looks up row 2, column 5 first and falls back to host ID 300. Non-numeric parts throw
        /// FormatException from Convert.
        /// </summary>
        private Field FindField(string fieldID)
        {
            string[] data = fieldID.Split(':');
            if (data.Length != 3)
                throw new Exception("Invalid field key");

            int col = Convert.ToInt32(data[0]);
            int row = Convert.ToInt32(data[1]);
            uint pHashId = Convert.ToUInt32(data[2]);
            Field retVal = (Field) FindFieldByRowCol(row, col);
            if (retVal != null)
                return retVal;

            return FindFieldById(pHashId);
        }

        IField IScreen.FindFieldById(uint id)
        {
            return FindFieldById(id);
        }

        /// <summary>
        /// Maps a host ID to the Field at the host field's index. Returns null when the host does
        /// not know the ID or the index lies outside this list.
        /// </summary>
        public Field FindFieldById(uint id)
        {
            HostField pField = HostScreen.FindFieldByID(id);
            if (pField == null)
                return null;

            if (pField.Index < 0 || pField.Index >= FieldCount)
                return null;

            return this[pField.Index];
        }

        /// <summary>
        /// Same mapping, starting from a presentation-space offset.
        /// </summary>
        public Field FindFieldByOffset(int offset)
        {
            HostField pField = HostScreen.FindField(offset);

            if (pField == null)
                return null;

            if (pField.Index < 0 || pField.Index >= FieldCount)
                return null;

            return this[pField.Index];
        }

        /// <summary>
        /// Accepts four forms: "#n" for a host ID, a name not starting with a digit, a 1-based
        /// offset such as "81" (offset 80), and a 1-based "row,col" such as "2,5" (row 1, column
        /// 4). Null or empty input gives null.
        /// </summary>
        public IField FindFieldByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            Field retVal;

            if (name[0] == '#')
            {
                // An unparsable ID after # gives null.
                if (!Int32.TryParse(name.Substring(1), out int hash))
                    return null;

                return FindFieldById((uint)hash);
            }

            // Names match case-insensitively, and the first non-zapped field in field order wins.
            if (!char.IsNumber(name[0]))
            {
                retVal = null;
                for (int i = 0; i < FieldCount; i++)
                {
                    Field pField = this[i];
                    if (!pField.HostField.IsZapped && string.Compare(pField.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        retVal = pField;
                        break;
                    }
                }
                return retVal;
            }

            int commaPos = name.IndexOf(',');
            if (commaPos < 0)
            {
                // A failed parse leaves 0 here, so the lookup runs at offset -1.
                Int32.TryParse(name, out int offset);
                return FindFieldByOffset(offset - 1);
            }

            Int32.TryParse(name.Substring(0, commaPos), out int row);
            Int32.TryParse(name.Substring(commaPos + 1), out int col);
            return FindFieldByRowCol(row - 1, col - 1);
        }

        public IField FindFieldByRowCol(int row, int col)
        {
            HostField pField = HostScreen.FindField(row, col);
            
            if (pField == null)
                return null;

            if (pField.Index < 0 || pField.Index >= FieldCount)
                return null;

            return this[pField.Index];
        }

        /// <summary>
        /// Lets script member lookups on the form resolve to fields, using any form FindFieldByName
        /// accepts.
        /// </summary>
        public override object FindMemberObject(string name)
        {
            return FindFieldByName(name);
        }

        /// <summary>
        /// Creates a new <see cref="Field"/> instance of a <see cref="FieldType"/> and inserts it into this screen
        /// at the end of the field collection.
        /// </summary>
        public Field AddField(FieldType type)
        {
            // Appends at FieldCount. The host may still place the field elsewhere, and
            // AddField(field, index) follows the host's choice.
            Field pField = FieldFactory.CreateFieldByType(this, type);
            AddField(pField, FieldCount);
            return pField;
        }

        /// <summary>
        /// Inserts a <see cref="Field"/> instance into this screen at the specified location.
        /// </summary>
        public bool AddField(Field field, int index)
        {
            // The callback is muted while the host adds the field, because this method inserts it
            // into m_Fields itself. If the host refuses, false is returned and m_Fields is
            // unchanged. Otherwise the field is inserted at the index the host actually gave it.
            HostScreen screen = HostScreen;
            HostField pField = field.HostField;
            try
            {
                m_IgnoreHostScreenModifications = true;
                if (!screen.AddField(pField, index))
                    return false;
            }
            finally
            {
                m_IgnoreHostScreenModifications = false;
            }

            index = pField.Index;
            m_Fields.Insert(index, field);
            field.Screen = this;
            return true;
        }

        /// <summary>
        /// Replaces the <see cref="Field"/> instance at the specified index. The old instance is disposed.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newField"></param>
        public void ReplaceField(int index, Field newField)
        {
            // Swaps only the Field object; the host field list is not touched. The new field takes
            // the old slot's index, and the old field is disposed after the swap.
            Field oldField = m_Fields[index];
            m_Fields[index] = newField;
            newField.HostField.Index = index;
            oldField.Dispose();
        }

        public void DeleteField(Field field)
        {
            // Only asks the host. Because the mute flag is not set, the deletion callback then
            // removes and disposes the Field.
            HostScreen.DeleteField(field.HostField.Index);
        }

        public void MoveField(int oldIndex, int newIndex)
        {
            // Only asks the host; OnHostScreenFieldMoved then moves the Field within m_Fields.
            HostScreen.MoveField(oldIndex, newIndex);
        }

        public void SetMade(Field field)
        {
            m_MadeFields.Add(field);
        }

        private void ResetMade()
        {
            m_MadeFields.Clear();
        }

        private bool IsMade(Field field)
        {
            return m_MadeFields.Contains(field);
        }

        /// <summary>
        /// Calculator over this form's own meta info and bag; CalculateAllProperties uses it for
        /// caption and picture.
        /// </summary>
        private CalculatePropertyHelper CreatePropertyCalculator(CalculatePropertyErrorCallback errorCallback = null)
        {
            return new CalculatePropertyHelper(RuntimeEnvironment, LicenseProvider, this, ObjectMetaInfo, PropertyBag, errorCallback);
        }

        internal virtual CalculatePropertyHelper CreatePropertyCalculator(IObjectAccessor instance, ObjectMetaInfo objectMetaInfo, PropertyBag propertyBag, CalculatePropertyErrorCallback errorCallback = null)
        {
            return new CalculatePropertyHelper(RuntimeEnvironment, LicenseProvider, instance, objectMetaInfo, propertyBag, errorCallback);
        }

        /// <summary>
        /// Creates a new field id which hasn't been used already
        /// </summary>
        /// <returns>an int containing the newly created field's id</returns>
        public int CreateUniqueFieldID()
        {
            // IDs come from the host screen and are narrowed to int.
            return (int)HostScreen.GetUniqueFieldID();
        }

        public void EnumFields(EnumFieldDelegate enumFieldDelegate)
        {
            EnumFields(enumFieldDelegate, EnumOrder.ZOrder);
        }

        /// <summary>
        /// Repeatedly picks the best unfinished field and passes it to the delegate; a false return
        /// stops the walk. Zapped fields and fields of ControlType.Unknown are left out. In ZOrder
        /// mode the pick is the lowest non-negative ZOrder, and a field's parent container is
        /// picked before it.
        /// </summary>
        public void EnumFields(EnumFieldDelegate enumFieldDelegate, EnumOrder order)
        {
            List<FieldPair> fields = m_Fields.Where(field => !field.HostField.IsZapped && field.Type != ControlType.Unknown).Select(field => new FieldPair(field)).ToList();

            for (int iFirst = 0; iFirst < fields.Count; iFirst++)
            {
                if (fields[iFirst].Done)
                    continue;

                int iProcess = iFirst;
                if (order == EnumOrder.ZOrder) 
                {
                    // Scans for a better pick than the current one; ties keep the earlier field.
                    for (int iSecond = 0; iSecond < fields.Count; iSecond++)
                    {
                        if (iSecond == iProcess)
                            continue;

                        if (fields[iSecond].ThisField.HostField.IsZapped)
                            continue;

                        if (fields[iSecond].Done)
                            continue;

                        // A candidate under a different, non-null parent only matters when it is
                        // the current pick's own parent. It then becomes the pick, and the scan
                        // restarts so that parent is checked in turn.
                        if (fields[iSecond].ThisField.Parent != null && !fields[iSecond].ThisField.Parent.Equals(fields[iProcess].ThisField.Parent))
                        {
                            if (fields[iSecond].ThisField.Equals(fields[iProcess].ThisField.Parent))
                            {
                                iProcess = iSecond;
                                // Set to -1 so the loop increment restarts the scan at 0.
                                iSecond = -1;
                            }
                        }
                        else if (fields[iSecond].ThisField.ZOrder != -1 && fields[iSecond].ThisField.ZOrder < fields[iProcess].ThisField.ZOrder)
                        {
                            iProcess = iSecond;
                        }
                    }
                }

                if (!enumFieldDelegate(fields[iProcess].ThisField))
                    return;

                fields[iProcess].Done = true;

                // If a later field was picked, the same first slot is tried again in the next
                // round. Example: ZOrders a=2, b=0, c=1 with no parents are visited in the order
                // b, c, a.
                if (iProcess > iFirst)
                    iFirst--;
            }
        }

        /// <summary>
        /// Growable ID list. iCount counts used entries, iMax is the capacity before the next
        /// growth, and pList is one slot longer than capacity so a zero always follows the last
        /// entry.
        /// </summary>
        internal class LIST
        {
            internal int iCount;
            internal int iMax;
            internal int[] pList;
        }

        /// <summary>
        /// Pairs a field with a visited flag for EnumFields.
        /// </summary>
        private class FieldPair
        {
            public readonly Field ThisField;
            public bool Done;

            public FieldPair(Field field)
            {
                ThisField = field;
                Done = false;
            }
        }

        private class WeakCallbacks
        {
            /// <summary>
            /// Weak reference to the screen, so host-screen subscriptions do not keep it reachable.
            /// </summary>
            private readonly WeakReference<Screen> m_Screen;

            public WeakCallbacks(Screen screen)
            {
                m_Screen = new WeakReference<Screen>(screen);
            }

            public void OnHostScreenFieldAdded(HostField pHostField)
            {
                // A collected screen gives a null target and the call is skipped; the same holds
                // for each handler below.
                m_Screen.TryGetTarget(out Screen screen);
                screen?.OnHostScreenFieldAdded(pHostField);
            }

            public void OnHostScreenFieldMoved(HostField pHostField, int iFromIndex, int iToIndex)
            {
                m_Screen.TryGetTarget(out Screen screen);
                screen?.OnHostScreenFieldMoved(pHostField, iFromIndex, iToIndex);
            }

            public void OnHostScreenFieldDeleted(HostField pHostField)
            {
                m_Screen.TryGetTarget(out Screen screen);
                screen?.OnHostScreenFieldDeleted(pHostField);
            }

            public void OnHostScreenFieldsReset()
            {
                m_Screen.TryGetTarget(out Screen screen);
                screen?.OnHostScreenFieldsReset();
            }
        }

        private void OnHostScreenFieldAdded(HostField pHostField)
        {
            if (m_IgnoreHostScreenModifications)
                return;

            Field field = null;
            // Added fields are built by class and recognised ones by type. The new Field goes to
            // the host field's index so both lists stay aligned.
            if (pHostField.IsAdded)
                field = FieldFactory.CreateFieldByClass(this, pHostField);
            else
                field = FieldFactory.CreateFieldByType(this, pHostField);

            m_Fields.Insert(pHostField.Index, field);
            field.Screen = this;
        }

        private void OnHostScreenFieldMoved(HostField pHostField, int iFromIndex, int iToIndex)
        {
            if (m_IgnoreHostScreenModifications)
                return;

            // Removal happens first, so the target index is checked against the shortened list.
            // Example: with five fields, moving 1 to 4 leaves four, 4 is not below the count, and
            // the field is appended at index 4.
            Field tempField = m_Fields[iFromIndex];
            m_Fields.RemoveAt(iFromIndex);
            if (iToIndex >= FieldCount)
                m_Fields.Add(tempField);
            else
                m_Fields.Insert(iToIndex, tempField);
        }

        private void OnHostScreenFieldDeleted(HostField pHostField)
        {
            if (m_IgnoreHostScreenModifications)
                return;

            // Get index of field
            int index = pHostField.Index;
            // Indices outside the list are ignored.
            if (index >= 0 && index < FieldCount)
            {
                // Match the field being deleted with the current focused one
                if (ActiveControl != null && ActiveControl.Equals(this[index]))
                    ActiveControl = null;

                // The Field is disposed before its slot is removed.
                m_Fields[index].Dispose();
                m_Fields.RemoveAt(index);
            }
        }

        private void OnHostScreenFieldsReset()
        {
            if (m_IgnoreHostScreenModifications)
                return;

            // Every Field is disposed before the list is emptied.
            foreach (Field field in m_Fields)
                field.Dispose();

            m_Fields.Clear();
        }

        public bool MarkScreenID(IRepository repository)
        {
            // Returns true only when the repository's default ID was applied. Otherwise the best
            // matching ID is applied and false is returned either way.
            if (repository.DefaultScreenID != null && Recognition.SidFind.ApplyDefaultScreenID(HostScreen, repository.DefaultScreenID))
                return true;

            Recognition.SidFind.ApplyBestScreenID(HostScreen);
            return false;
        }

        public bool ExtractScreenID(ScreenID screenID)
        {
            return HostScreen.ExtractScreenID(screenID);
        }
        #endregion

        #region Protected Methods

        protected override bool TryGetPropertyValue(PropertyMetaInfo propertyMetaInfo, out object outValue)
        {
            outValue = null;

            // Lookup order: a stored value, then a declared property without a value (reported as
            // absent), then a field with a matching name. The last step lets scripts read fields
            // as members of the form.
            if (base.HasPropertyValue(propertyMetaInfo.Name))
                return base.TryGetPropertyValue(propertyMetaInfo, out outValue);

            if (ObjectMetaInfo.HasProperty(this, propertyMetaInfo.Name))
                return false;

            if (FindFieldByName(propertyMetaInfo.Name) is Field field)
            {
                outValue = field;
                return true;
            }

            return base.TryGetPropertyValue(propertyMetaInfo, out outValue);
        }

        /// <summary>
        /// Same order as TryGetPropertyValue: stored value, then declared property, then field
        /// lookup by name.
        /// </summary>
        public override bool HasPropertyValue(string propertyName)
        {
            if (base.HasPropertyValue(propertyName))
                return true;

            if (ObjectMetaInfo.HasProperty(this, propertyName))
                return false;

            if (FindFieldByName(propertyName) != null)
                return true;

            return false;
        }

        protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
        {
            base.ResetPropertyValue(propertyMetaInfo);
            // Resetting Height or Width changes ResizableDefault and the read-only state chosen by
            // FilterPropertyMetaInfo. The meta info cache is therefore dropped and both properties
            // are announced.
            if (propertyMetaInfo.PropertyCode == (int)ScreenPropertyCodes.Height)
            {
                ObjectMetaInfo = null;
                OnPropertyChanged("Height");
                OnPropertyChanged("Resizable");
            }

            if (propertyMetaInfo.PropertyCode == (int)ScreenPropertyCodes.Width)
            {
                ObjectMetaInfo = null;
                OnPropertyChanged("Width");
                OnPropertyChanged("Resizable");
            }
        }

        protected override InvokeHelperBase InternalResolveInvokeHelper(string name)
        {
            // Names that resolve as properties of the Controls collection are invoked through a
            // control helper; anything else goes to the base.
            if (ObjectMetaInfo.TryGetPropertyMetaInfo(Controls, name, out PropertyMetaInfo propertyMetaInfo))
                return new ControlInvokePropertyHelper(propertyMetaInfo);

            return base.InternalResolveInvokeHelper(name);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // The picture defaults depend on whether any picture is stored, so a Picture change
            // also announces the six related properties. Their names differ from Picture, so the
            // nested calls do not repeat this block.
            if (string.Compare(propertyName, "Picture", StringComparison.Ordinal) == 0)
            {
                OnPropertyChanged("PictureAlignment");
                OnPropertyChanged("PictureColor");
                OnPropertyChanged("PictureOpacity");
                OnPropertyChanged("PictureQuality");
                OnPropertyChanged("PictureSize");
                OnPropertyChanged("PictureTile");
            }
        }
        #endregion

        /// <summary>
        /// Links the popup above this screen and turns its events on, then disables this screen and
        /// its events.
        /// </summary>
        public void AddPopup(Screen newPopup)
        {
            Above = newPopup;
            Above.IsEventsEnabled = true;
            newPopup.Below = this;

            Enabled = false;
            IsEventsEnabled = false;
        }

        /// <summary>
        /// Undoes AddPopup and disposes the popup unless it is already disposed. With no popup
        /// above, nothing happens.
        /// </summary>
        public void RemovePopup()
        {
            if (Above != null)
            {
                Above.IsEventsEnabled = false;
                Above.Below = null;

                if (!Above.Disposed)
                    Above.Dispose();

                Above = null;
                Enabled = true;
                IsEventsEnabled = true;
            }
        }

        /// <summary>
        /// In design mode the added-popup flag or the host decides. At run time a screen is a popup
        /// only when it sits above another screen and the host marks it as one.
        /// </summary>
        bool IsPopup(Screen screen)
        {
            if (IsDesignMode)
            {
                if (screen.AddedPopup)
                    return true;

                return screen.HostScreen.IsPopup;
            }

            return screen.Below != null && screen.HostScreen.IsPopup;
        }

        public bool IsUnderPopup => Above != null;

        public void Load(SidRepository repository, ScreenID screenID, bool loadScreenProperties)
        {
            // Loads through the host screen by ID, passing loadScreenProperties through.
            HostScreen.Load(screenID, loadScreenProperties, null);
        }

        public void SaveAs(SidRepository repository, ScreenID screenID)
        {
            // A null ID is rejected with E_INVALIDARG before anything is saved.
            if (null == screenID)
                throw new NewlookRuntimeEnumException<Errors>(Errors.E_INVALIDARG);

            InternalSave(repository, screenID);
        }

        public void Save(SidRepository repository)
        {
            // An unsaved form gets a new ScreenID, which is then filled from the host screen. A
            // failed extraction throws E_INVALIDARG.
            if (null == ScreenID)
                ScreenID = new ScreenID();

            if (!HostScreen.ExtractScreenID(ScreenID))
                throw new NewlookRuntimeEnumException<Errors>(Errors.E_INVALIDARG);

            InternalSave(repository, ScreenID);
        }

        [NewlookMethod]
        public string Save(string filePath)
        {
            try
            {
                // Open Access and EZEnt clients, added forms and generated forms return an empty
                // string and write nothing.
                if (RecognitionConfiguration.ClientType == ClientType.OpenAccess || RecognitionConfiguration.ClientType == ClientType.EZEnt)
                    return string.Empty;

                if (Added || IsGeneratedForm)
                    return string.Empty;

                // Relative paths are resolved against the data path.
                if (!Path.IsPathRooted(filePath))
                    filePath = DataPathResolver.RelativeToAbsolute(filePath);

                const string DefaultExtension = ".nl";
                // Extension handling: "orders" becomes "orders.nl", "orders.NL" is kept, and
                // "orders.txt" becomes "orders.txt.nl".
                if (!Path.HasExtension(filePath))
                    filePath = Path.ChangeExtension(filePath, DefaultExtension);
                else if (!Path.GetExtension(filePath).Equals(DefaultExtension, StringComparison.OrdinalIgnoreCase))
                    filePath += DefaultExtension;

                SaveScreenData(filePath);
                return filePath;
            }
            catch (Exception ex)
            {
                // Any failure, including one from path handling, is rethrown as UnableToSaveScreen
                // carrying the inner message.
                throw new NewlookRuntimeEnumException<Errors>(Errors.UnableToSaveScreen, ex.Message);
            }
        }

        public void SaveScreenData(string filename)
        {
            HostScreen.SaveScreenData(filename);
        }

        /// <summary>
        /// Fills a missing locale and CCSID, stamps Version, refreshes classic field layouts and
        /// updates author and modification data. It then writes the orders and field properties
        /// into the bag and saves through the host. The master-form and added flags are set on the
        /// ID only for the save and cleared afterwards.
        /// </summary>
        private void InternalSave(SidRepository repository, ScreenID screenID)
        {
            if (MasterForm)
                screenID.Flags |= ScreenIDOptions.IsMasterForm;

            if (Added)
                screenID.Flags |= ScreenIDOptions.Added;

            // A zero, that is unset, locale or CCSID is filled from the current data so the saved
            // form keeps it.
            if (GetLong(ScreenPropertyCodes.LocaleID, 0) == 0)
                SetLong(ScreenPropertyCodes.LocaleID, (int)ScreenData.RegionInfo.Locale);

            if (GetLong(ScreenPropertyCodes.CCSID, 0) == 0)
                SetLong(ScreenPropertyCodes.CCSID, CCSID);

            SetText(ScreenPropertyCodes.Version, ProductVersion);

            // In Classic layout, a field with any of Left, Top, Width or Height set has all four
            // written back through the ClassicFieldLayout setters before persisting.
            if (this.Layout == LayoutEngine.Classic)
            {
                foreach (Field field in this.Fields)
                {
                    if (field.Layout is ClassicFieldLayout classicFieldLayout)
                    {
                        if (field.IsSet(FieldPropertyCodes.Left) || 
                            field.IsSet(FieldPropertyCodes.Top) ||
                            field.IsSet(FieldPropertyCodes.Width) ||
                            field.IsSet(FieldPropertyCodes.Height))
                        {
                            classicFieldLayout.Left = classicFieldLayout.Left;
                            classicFieldLayout.Top = classicFieldLayout.Top;
                            classicFieldLayout.Width = classicFieldLayout.Width;
                            classicFieldLayout.Height = classicFieldLayout.Height;
                        }
                    }
                }
            }

            Configuration.Options options = Configuration.OptionsSingleton.Options;

            // Author and Company are set on the first save only; ModifiedBy and the date change on
            // every save.
            if (!screenID.IsPersistent)
            {
                screenID.Author = options.UserName;
                screenID.Company = options.Company;
            }

            screenID.ModifiedBy = options.UserName;
            screenID.DateModified = System.DateTime.Now;

            // The ID is assigned before PersistProperties and Save so both see it. The flags are
            // cleared afterwards through the ScreenID property.
            HostScreen.ScreenID = screenID;
            PersistProperties(isCopying: false);
            HostScreen.Save(repository);
            ScreenID.Flags &= ~ScreenIDOptions.IsMasterForm;
            ScreenID.Flags &= ~ScreenIDOptions.Added;
        }

        public void Delete(SidRepository repository)
        {
            // Removes a saved ID from the repository. The ID is cleared whether or not it had been
            // saved.
            if (null != ScreenID && ScreenID.IsPersistent)
                repository.ScreenIDs.DeleteItem(ScreenID);

            ScreenID = null;
        }

        protected void PersistProperties(bool isCopying = false)
        {
            // Z-order and key order are written before the fields persist their own properties.
            PersistZOrder();
            PersistFunctionKeyOrder();

            foreach (Field field in this.Fields)
                field.PersistProperties(isCopying);
        }

        protected void PersistZOrder()
        {
            List<int> ordering = ZOrder;
            // ZOrder leaves out ID 0, so this appended 0 is the only zero in the saved list.
            ordering.Add(0);
            PropertyBag.Set((ushort)ScreenPropertyCodes.ZOrder, PropertyTypeCode.Bytes, Collection.Serialize(new Collection(string.Empty, typeof(int), ordering)));
        }

        protected void PersistFunctionKeyOrder()
        {
            List<int> ordering = FunctionKeyOrder;
            ordering.Add(0);
            PropertyBag.Set((ushort)ScreenPropertyCodes.FunctionKeyOrder, PropertyTypeCode.Bytes, Collection.Serialize(new Collection(string.Empty, typeof(int), ordering)));
        }

        /// <summary>
        /// Clears host data, the active and focus fields, the prompt message, all fields and the
        /// layout. The property bag is emptied unless flags include KeepProperties.
        /// </summary>
        public void Reset(RecognitionFlags flags)
        {
            HostScreen.Reset(flags);
            m_ActiveControl = null;
            m_FocusField = null;
            m_MessageDefaultValue = string.Empty;
            m_MessageForeColor = new LookColor(0, 0, 0);
            // Host fields are freed before m_Fields is cleared directly here, without going
            // through the callbacks.
            HostScreen.FreeFields();
            m_Fields.Clear();

            LayoutManager.ReleaseScreenLayout(m_ScreenLayout);
            m_ScreenLayout = null;

            if ((flags & Recognition.RecognitionFlags.KeepProperties) != Recognition.RecognitionFlags.KeepProperties)
                PropertyBag.RemoveAll();
        }

        private readonly LayoutManager LayoutManager;
        /// <summary>
        /// Full rebuild in a fixed order: reset, clear all or part of the identification map,
        /// reapply job data and recognise. It then creates the layout, makes controls, computes
        /// orders and parents, sets focus and applies layout. MakeControls needs the layout created
        /// by PreMakeControls.
        /// </summary>
        private void ReRecognise(RecognitionFlags flags)
        {
            Reset(flags);

            // ClearGraphical wipes the map. Otherwise only cells not yet identified are reset to
            // Undefined, so manual identification survives.
            if ((flags & Recognition.RecognitionFlags.ClearGraphical) == Recognition.RecognitionFlags.ClearGraphical)
            {
                HostScreen.Map.Clear();
            }
            else
            {
                // Clear the screen in a reasonable manner, not necessarily wipe everything out
                for (int i = 0; i < HostScreen.PSRows * HostScreen.PSColumns; i++)
                    if (!HostScreen.Map[i].IsIdentified)
                        HostScreen.Map[i].Class = FieldClass.Undefined;
            }

            // Open Access screens reapply a clone of the received job data, which leaves
            // ScreenDataOriginal unchanged for the next reload.
            if (IsOpenAccessScreen)
                ((JobData) ScreenDataOriginal?.Clone())?.ApplyJobData(HostScreen);

            Recognise(flags);

            PreMakeControls();
            MakeControls();
            PostMakeControls();
            SetFocusOnControl();
            ApplyLayout();
        }

        public void Reload(bool preserveScreenProperties = true)
        {
            // Flags are KeepProperties when preserving, plus ClearGraphical for a saved form.
            // Example: preserving on a saved form gives KeepProperties|ClearGraphical. Not
            // preserving on an unsaved form gives no flags, so Reset empties the property bag.
            RecognitionFlags flags = default(RecognitionFlags);
            if (preserveScreenProperties)
                flags = RecognitionFlags.KeepProperties;
            if (null != ScreenID && ScreenID.IsPersistent)
                flags |= RecognitionFlags.ClearGraphical;
            Reload(flags, true);
        }

        private void Reload(RecognitionFlags flags, bool respectTransients)
        {
            // Design-mode edits of a saved form also get Apply.
            if (IsDesignMode && null != ScreenID && ScreenID.IsPersistent)
                flags |= RecognitionFlags.Apply;

            OnPreviewReloaded();

            using (new ScopeEverythingChanged(this))
            {
                try
                {
                    // Collection events are held back during the rebuild. The finally block
                    // releases them and raises Reloaded even if recognition throws.
                    m_FieldsCastCollection.BlockEvents = true;

                    // Transients are saved and restored only when requested and only for graphical
                    // recognition.
                    if (respectTransients && HostScreen.IsGraphicalRecogition(HostScreen))
                        SaveTransient();

                    ReRecognise(flags);

                    if (respectTransients && HostScreen.IsGraphicalRecogition(HostScreen))
                    {
                        ApplyTransient();
                        HostScreen.ApplyTempProps();        // Needs to be called in order for layout properties in the form's PBD to be applied to its fields.
                    }
                }
                finally
                {
                    m_FieldsCastCollection.BlockEvents = false;
                    OnReloaded();
                }
            }
        }

        public void ReloadWithoutTransients()
        {
            // Drops transient changes and does not keep properties, so Reset empties the bag.
            Reload(RecognitionFlags.ClearGraphical, false);
        }

        internal void AddTransient(Field field)
        {
            AddTransient(new Transient(field));
        }

        internal void AddTransient(uint dwID, Property pProp)
        {
            AddTransient(new Transient(dwID, pProp));
        }

        internal void AddTransient(int iColumn, int iRow, int iLen, Property pProp)
        {
            AddTransient(new Transient(iColumn, iRow, iLen, pProp));
        }

        /// <summary>
        /// Every overload ends here, and entries are replayed in insertion order.
        /// </summary>
        internal void AddTransient(Transient transient)
        {
            m_Transients.Add(transient);
        }

        public void FreeTransient()
        {
            m_Transients.Clear();
        }

        /// <summary>
        /// Takes a snapshot before a rebuild. It records screen properties that changed (all of
        /// them in design mode) and have a value, and copies of added fields not yet saved. It also
        /// collects the transient properties of every field except zapped ones that are not unsaved
        /// added fields.
        /// </summary>
        public void SaveTransient()
        {
            FreeTransient();

            foreach (KeyValuePair<ushort, Property> keyValuePair in PropertyBag.Properties)
            {
                Property prop = PropertyBag[keyValuePair.Key];
                if (IsDesignMode || prop.HasChanged)
                {
                    if (prop.Value != null)
                        AddTransient(0xFFFFFFFF, prop);
                }
            }

            for (int i = 0; i < FieldCount; i++)
            {
                Field field = this[i];
                // An unsaved added field is copied and still records its properties, even when
                // zapped; other zapped fields are skipped.
                if (field.HostField.IsAdded && field.HostField.IsUnsaved)
                    AddTransient(field);
                else if (field.HostField.IsZapped)
                    continue;

                field.AddTransientProperties();
            }
        }

        /// <summary>
        /// Replays the snapshot on the rebuilt screen, then empties it. Field copies are re-added,
        /// or zapped again when the copy was zapped. Property transients find their field by ID or,
        /// without one, by row, column and length.
        /// </summary>
        public void ApplyTransient()
        {
            foreach (Transient transient in m_Transients)
            {
                if (transient.CopyOfField != null)
                {
                    if (transient.CopyOfField.HostField.IsZapped)
                    {
                        Field field = FindFieldById(transient.ID);
                        if (field != null)
                        {
                            // The field rebuilt by recognition is zapped again and marked unsaved.
                            field.HostField.IsUnsaved = true;
                            field.HostField.zap();
                        }
                    }
                    else
                    {
                        Field copyOfField = transient.CopyOfField;
                        if (copyOfField != null)
                        {
                            copyOfField.Screen = this;
                            // The copy is appended at the end, though the host may place it
                            // elsewhere.
                            AddField(copyOfField, FieldCount);
                        }
                    }
                    continue;
                }

                Field foundField = null;

                if (transient.ID != 0)
                {
                    foundField = FindFieldById(transient.ID);
                }
                else
                {
                    // Row tables must be current before RowFirst and RowLast are read.
                    HostScreen.CalculateRows();
                    if (transient.Row <= MAXROWS && HostScreen.RowFirst(transient.Row) != -1)
                    {
                        // Finding any non-zapped field that is not a link and not a grid or prompt field which is at the transient's position and length.
                        for (int i2 = HostScreen.RowLast(transient.Row); i2 >= HostScreen.RowFirst(transient.Row); i2--)
                        {
                            Field currentField = this[i2];
                            // Searches the row from its last field backwards. Zapped, prompt and
                            // grid-prompt fields and grid cells with a Link are skipped. The first
                            // field with the same column and length wins.
                            if (    currentField.HostField.IsZapped 
                                || currentField.HostField.Class == FieldClass.GridPromptField 
                                || currentField.HostField.Class == FieldClass.Prompt)
                                continue;

                            if ((currentField.HostField.Class == FieldClass.GridField || currentField.HostField.Class == FieldClass.GridOptionField) && currentField.Link != null)
                                continue;

                            if (currentField.HostField.Column == transient.Column && currentField.HostField.Length == transient.Length)
                            {
                                foundField = currentField;
                                break;
                            }
                        }
                    }
                }

                if (foundField != null && transient.CopyOfProperty != null)
                {
                    var copyOfProperty = transient.CopyOfProperty.Value;

                    // For recognised fields, Caption and UseComboBoxes transients are not
                    // replayed.
                    if (!foundField.HostField.IsAdded)
                    {
                        switch ((ScreenPropertyCodes)copyOfProperty.PropertyCode)
                        {
                            case ScreenPropertyCodes.Caption:
                            case ScreenPropertyCodes.UseComboBoxes:
                                continue;
                        }
                    }

                    foundField.ApplyTransient(copyOfProperty);
                }
            }

            FreeTransient();
        }

        public void CalculateAllProperties(CalculatePropertyErrorCallback errorCallback = null)
        {
            // Screen caption and picture are calculated first, then each field in z-order, then
            // Open Access output mappings for job-data screens.
            CalculatePropertyHelper helper = CreatePropertyCalculator(errorCallback);
            CalculateCaption(helper);
            CalculatePicture(helper);

            // The lambda returns CalculateProperties' result, so a false from one field stops the
            // fields after it.
            EnumFields(field => field.CalculateProperties(errorCallback));

            if (IsOpenAccessScreen)
                CalculateOpenAccessOutputMappings();
        }

        public void CalculateCaption(CalculatePropertyHelper helper)
        {
            helper.CalculateProperty(ScreenPropertyCodes.Caption, true, false);
        }

        public void CalculatePicture(CalculatePropertyHelper helper)
        {
            helper.CalculateProperty(ScreenPropertyCodes.Picture, true, false);
            helper.CalculateProperty(ScreenPropertyCodes.PictureTag, true, false);
            helper.CalculateProperty(ScreenPropertyCodes.PictureLocation, true, false);
        }

        public void AssignVariables()
        {
            try
            {
                // Unsubscribing stops each variable write below from calling back into
                // UpdateProperties, and the finally block resubscribes. Reading RuntimeEnvironment
                // first creates and subscribes the environment, so the pair leaves exactly one
                // subscription.
                RuntimeEnvironment.VariableManager.VariableSet -= OnVariableSet;

                foreach (Field field in this.Fields.Where(candidate => !candidate.HostField.IsZapped && candidate is IVariableFacet))
                {
                    IVariableFacet innerVariableFacet = (IVariableFacet)field;
                    // Each bound, non-zapped field creates its variable if needed and pushes its
                    // current value into it; fields with no value are skipped.
                    Variable variable = field.VariableFromField(innerVariableFacet.Variable, true);
                    if (variable != null)
                    {
                        Value? value = innerVariableFacet.GetVariableValue();
                        if (value.HasValue)
                            field.UpdateVariableFromValue(variable, Value.Converter.ToValue(value.Value));
                    }
                }
            }
            finally
            {
                RuntimeEnvironment.VariableManager.VariableSet += OnVariableSet;
            }
        }

        public bool UpdateProperties(string variableName)
        {
            // Pulls a changed variable into every field bound to that name, and design mode
            // returns true at once. The first field whose variable cannot be resolved stops the
            // loop with false, and fields before it are already updated.
            if (IsDesignMode)
                return true;

            var pairs = this.Fields.Where(field => !field.HostField.IsZapped && field is IVariableFacet).Select(field => new { field, innerVariableFacet = (IVariableFacet) field });

            // Resolve input variables to their objects
            foreach (Field variableField in pairs.Where(pair => pair.innerVariableFacet.Variable == variableName).Select(pair => pair.field))
            {
                IVariableFacet innerVariableFacet = (IVariableFacet)variableField;
                Variable variable = variableField.VariableFromField(innerVariableFacet.Variable, false);
                if (variable == null)
                    return false;

                innerVariableFacet.UpdateVariableValue(variable.Value);
            }

            return true;
        }

        /// <summary>
        /// Copies values into the Open Access record. Each Input or InputAndOutput mapping's MapTo
        /// expression is evaluated, and its string result, without DBCS shift characters, is stored
        /// under the field name. The cast throws InvalidCastException when the screen data is not
        /// job data.
        /// </summary>
        public void CalculateOpenAccessInputMappings()
        {
            foreach (FieldMapping fieldMapping in ((JobData) ScreenData).FieldMappings)
            {
                if (fieldMapping.Type == FieldMappingType.Input || fieldMapping.Type == FieldMappingType.InputAndOutput)
                {
                    DebugSingleton.Trace(LogCategory.IBMiConnector, "OA: Mapping {0} -> {1}", fieldMapping.FieldName, fieldMapping.MapTo);

                    // The result is written only when TryCalculateExpression succeeds, and
                    // a failure is traced as an error.
                    if (RuntimeEnvironment.TryCalculateExpression(fieldMapping.MapTo, out Value result, out int errorPosition, new CalculateExpressionOptions { EvaluationForProperties = true }))
                    {
                        string value = ((string) result).StripDbcsShiftChars();

                        fieldMapping.RecordFormatData.SetFieldValue(fieldMapping.FieldName, value);
                    }
                    else
                    {
                        DebugSingleton.Trace(LogCategory.IBMiConnector, "OA: ERROR: Unable to calculate mapping expression.");
                    }
                }
            }
        }

        /// <summary>
        /// Works in the reverse direction. Each Output or InputAndOutput mapping's value, without
        /// DBCS shift characters, is assigned to the l-value that MapTo names. Failures are traced
        /// and the next mapping continues.
        /// </summary>
        public void CalculateOpenAccessOutputMappings()
        {
            foreach (FieldMapping fieldMapping in ((JobData) ScreenData).FieldMappings)
            {
                if (fieldMapping.Type == FieldMappingType.Output || fieldMapping.Type == FieldMappingType.InputAndOutput)
                {
                    string value = fieldMapping.Value.StripDbcsShiftChars();

                    DebugSingleton.Trace(LogCategory.IBMiConnector, "OA: Mapping {0} -> {1} (assigning \"{2}\")", fieldMapping.FieldName, fieldMapping.MapTo, value);

                    if (RuntimeEnvironment.TryCalculateLValue(fieldMapping.MapTo, out LValue lvalue))
                    {
                        if (!lvalue.Set(Value.From(value)))
                        {
                            DebugSingleton.Trace(LogCategory.IBMiConnector, "OA: ERROR: Unable to set OA mapping l-value.");
                        }
                    }
                    else
                    {
                        DebugSingleton.Trace(LogCategory.IBMiConnector, "OA: ERROR: Unable to resolve OA mapping l-value.");
                    }
                }
            }
        }

        public void Recognise(RecognitionFlags flags, PropertyTypeErrorCallbackDelegate callback = null)
        {
            // Host changes are muted during recognition, and m_Fields is rebuilt from the host
            // fields afterwards, so the callbacks never see a half-built list. A false result from
            // the engine is only traced.
            RecognitionEngine engine = new RecognitionEngine(Repository, CreateHostScreenHistory());
            try
            {
                m_IgnoreHostScreenModifications = true;
                if (!engine.Recognise(HostScreen, flags, RecognitionConfiguration.RecogLevel, callback))
                    DebugSingleton.Trace(LogCategory.App, "Screen recognise() returned 0. Screen probably has no fields.");
            }
            finally
            {
                m_IgnoreHostScreenModifications = false;
            }

            RegenerateFieldsUsingFactories();
        }

        /// <summary>
        /// The history holds the host screens stacked above the bottom of this screen's chain, top
        /// first. Example: B with P1 above and P2 above that gives [P2, P1]. A chain with nothing
        /// above the bottom gets an empty history.
        /// </summary>
        private HostScreenHistory CreateHostScreenHistory()
        {
            Screen bottomMostScreen = BottomMost;
            if (bottomMostScreen?.Above != null)
            {
                List<Screen> screens = new List<Screen>();

                for (Screen screen = bottomMostScreen.TopMost; screen != bottomMostScreen; screen = screen.Below)
                    screens.Add(screen);

                return new HostScreenHistory(screens.Select(screen => screen.HostScreen));
            }

            return new HostScreenHistory();
        }

        /// <summary>
        /// Rebuilds one Field per host field, by class for Undefined types and by type otherwise.
        /// Inserting at the host index requires the host fields to arrive in ascending index order
        /// starting at 0.
        /// </summary>
        public void RegenerateFieldsUsingFactories()
        {
            m_Fields.Clear();
            foreach (HostField pField in HostScreen.Fields)
            {
                Field field = null;
                if (pField.Type == FieldType.Undefined)
                    field = FieldFactory.CreateFieldByClass(this, pField);
                else
                    field = FieldFactory.CreateFieldByType(this, pField);

                m_Fields.Insert(pField.Index, field);
            }
        }

        public void PreMakeControls()
        {
            // Set home cursor position from host screen data
            HostScreen.HomeCursorPosition = ScreenData.HomeCursor;
            // The home cursor is copied before the layout is created; MakeControls and
            // ScreenLayout rely on the layout made here.
            m_ScreenLayout = LayoutManager.CreateScreenLayout(this, PropertyBag);
        }

        /// <summary>
        /// Creates controls for all non-zapped fields, with containers before their contents and
        /// linked fields in chain order. The outer loop runs at least two passes and continues past
        /// the second only while a pass detoured to an unmade container; 9999 passes is the
        /// ceiling.
        /// </summary>
        public void MakeControls()
        {
            ResetMade();

            for (int en = 1; en <= 9999; en++)
            {
                bool bFoundIWE = false;
                int iIWEOffset = -1;

                for (int i = 0; i < FieldCount; i++)
                {
                    Field field = this[i];

                    // Fields without a host ID receive one before they are made.
                    if (!field.HostField.IsZapped && field.HostField.ID == 0)
                        field.ID = (int)HostScreen.GetUniqueFieldID();

                    if (!IsMade(field) && !field.HostField.IsZapped)
                    {
                        Field container = field.FieldParent;
                        // Detour: when the field's container is not made yet, the resume point is
                        // recorded and the loop jumps to the container. Example: field 3 inside
                        // container 7 sets the resume point to 2 and continues at 7; once 7 is
                        // made, the loop returns to 3.
                        if (container != null && !IsMade(container))
                        {
                            bFoundIWE = true;
                            if (iIWEOffset == -1)
                                iIWEOffset = i - 1;
                            i = container.HostField.Index - 1;
                            continue;
                        }

                        try
                        {
                            MakeControl(i);
                            SetMade(field);
                        }
                        catch (Exception)
                        {
                            DebugSingleton.Trace(LogCategory.App, "Unable to make field {0} (class={1}, type={2}).", i, field.Class, field.Type);
                            // The failing field is traced, and the exception continues to the
                            // caller.
                            throw;
                        }
                    }

                    // A field still unmade here is zapped. It is marked so it is not revisited,
                    // and a linked chain is still followed from it.
                    if (!IsMade(field))
                    {
                        SetMade(field);
                        if (field.HostField.Next != null)
                        {
                            if (iIWEOffset == -1)
                                iIWEOffset = i;

                            i = field.HostField.Next.Index - 1;
                            continue;
                        }
                    }

                    // After a detour or a chain, the loop goes back to the saved point.
                    if (iIWEOffset != -1)
                    {
                        i = iIWEOffset;
                        iIWEOffset = -1;
                    }
                }

                if (!bFoundIWE && en >= 2)
                    break;
            }
        }

        public bool MakeControl(int fieldIndex)
        {
            Field field = this[fieldIndex];
            // A host Prompt field produces no control; its text and color become the form's
            // message defaults. Every other field creates its control. The result is always true.
            if (field.HostField.Type == FieldType.Prompt)
            {
                m_MessageDefaultValue = field.HostField.VisibleText;
                LookColor color = DisplayAttributes.ForegroundColor(DisplayCategory.UNKNOWNPROTECTED, field.HostField.HostAttribute.ToUInt32());
                m_MessageForeColor = color;
            }
            else
            {
                field.Create();
                SetMade(field);
            }
            return true;
        }

        public void PostMakeControls()
        {
            // Orders are computed first, because the parent checks below and later focus handling
            // read IDs and ZOrder.
            CalculateZOrder();
            CalculateKeyOrder();

            // Validate 'ParentID' of fields. If the 'ParentID' is less than -1, field wont be under any container.
            List<Field> parentingFields = Fields.Where(field => field is IControlCanvas || field is IControlContainerField).ToList();
            foreach (Field field in Fields)
            {
                // Example: ParentID 12 with no canvas or container field of ID 12 becomes -1, and
                // ParentID -3 also becomes -1.
                if (field.ParentID >= 0 && parentingFields.All(canvasField => canvasField.ID != field.ParentID))
                    field.ParentID = -1;
                else if (field.ParentID < -1)
                    field.ParentID = -1;

                field.UpdateDependentFields();
            }
        }

        public bool SetFocusOnControl()
        {
            // Design mode returns false. A screen with zero rows or columns also returns false,
            // which avoids dividing by zero.
            if (IsDesignMode)
                return false;

            int iCursor = HostScreen.CursorPosition;
            if (HostScreen.PSRows == 0 || HostScreen.PSColumns == 0)
                return false;

            // Converts the cursor offset to row and column: with 80 columns, offset 165 is row 2,
            // column 5.
            int cursorRow = iCursor / HostScreen.PSColumns;
            int cursorColumn = iCursor % HostScreen.PSColumns;

            // Takes the field under the cursor, else the first tab stop by z-order.
            Field focusedField = FindFocusedHostField(cursorRow, cursorColumn) ?? GetFirstTabItem();
            if (focusedField == null)
                FocusField = null;
            else
            {
                // A grid part passes focus to the linked DataGridField and selects the cell at the
                // field's host row and column. With no linked grid, FocusField is left as it was.
                if (focusedField.HostField.Type == FieldType.GridPromptField ||
                    focusedField.HostField.Type == FieldType.DataGrid)
                {
                    DataGridField grid = (DataGridField) focusedField.Link;
                    if (grid != null)
                    {
                        FocusField = grid;
                        IDataGridCell cell = grid.Rows.Where(row => row != null).Select(row => new { row, matchedCell = row.FirstOrDefault(gridCell => gridCell.HostColumn == focusedField.HostField.Column && gridCell.HostRow == focusedField.HostField.Row) }).Where(pair => pair.matchedCell != null).Select(pair => pair.matchedCell).FirstOrDefault();
                        if (cell != null)
                        {
                            grid.RowIndex = cell.RowIndex;
                            grid.ColIndex = cell.ColumnPtr.Index;
                            grid.ActiveCell = cell;
                        }
                    }
                }
                else
                {
                    FocusField = focusedField;
                }

                // Tab pages and groups that hold the field are brought forward.
                ActivateParentFields(focusedField);
            }

            return true;
        }

        /// <summary>
        /// Returns the first field in field order under the cursor, skipping zapped, protected
        /// non-display, prompt, line, space and Any fields. Linked fields are matched on their host
        /// position, others on their output position. Example: output column 10 with length 5
        /// covers columns 10 to 14. An invisible match ends the search with null.
        /// </summary>
        private Field FindFocusedHostField(int cursorRow, int cursorColumn)
        {
            Field selectedField = null;
            foreach (Field tempField in Fields)
            {
                if (tempField.HostField.IsZapped)
                    continue;

                if (!tempField.HostField.HostAttribute.IsDisplay && tempField.HostField.HostAttribute.IsProtected)
                    continue;

                if (tempField.HostField.Type == FieldType.Prompt ||
                    tempField.HostField.Type == FieldType.Line ||
                    tempField.HostField.Type == FieldType.Space ||
                    tempField.HostField.Type == FieldType.Any)
                    continue;

                if (tempField.HostField.Type == FieldType.Linked)
                {
                    if (cursorRow != tempField.HostField.Row)
                        continue;

                    if (cursorColumn < tempField.HostField.Column)
                        continue;

                    if (cursorColumn > tempField.HostField.Column + tempField.HostField.Length - 1)
                        continue;
                }
                else
                {
                    if (cursorRow != tempField.HostField.OutRow)
                        continue;

                    if (cursorColumn < tempField.HostField.OutColumn)
                        continue;

                    if (cursorColumn > tempField.HostField.OutColumn + tempField.HostField.OutLength - 1)
                        continue;
                }

                if (!tempField.Visible)
                    break;

                selectedField = tempField;
                break;
            }

            return selectedField;
        }

        /// <summary>
        /// Walks up the container chain, starting from the linked field for grid prompts and data
        /// grids. Each tab page sets its parent's ActivePageIndex, and each SmartNavGroup sets its
        /// parent's ActiveGroupIndex.
        /// </summary>
        private static void ActivateParentFields(Field focusedField)
        {
            Field fieldParent = focusedField.FieldParent;

            if (focusedField.HostField.Type == FieldType.GridPromptField)
                fieldParent = focusedField.Link;
            else if (focusedField.HostField.Type == FieldType.DataGrid)
                fieldParent = focusedField.Link;

            while (fieldParent != null)
            {
                if (fieldParent.HostField.Type == FieldType.TabPage)
                {
                    object index = ((TabPageField)fieldParent).Index;
                    ObjectMetaInfo.SetProperty(fieldParent.FieldParent, "ActivePageIndex", index);
                }

                if (fieldParent.HostField.Type == FieldType.SmartNavGroup)
                {
                    object index = ((SmartNavGroupField)fieldParent).Index;
                    ObjectMetaInfo.SetProperty(fieldParent.FieldParent, "ActiveGroupIndex", index);
                }

                fieldParent = fieldParent.FieldParent;
            }
        }

        public virtual void ApplyLayout()
        {
            // Fields matched by the zapping rules are zapped before layout.
            Fields.Select(field => field.HostField).Where(RecognitionEngine.IsZappedByRules).ForEach(hostField => hostField.zap());

            // Trace
            if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Classification, LogLevel.Verbose) &&
                DebugSingleton.IsLogCategoryEnabled(LogCategory.Screen, LogLevel.Verbose))
            {
                RecognitionEngine.TraceFields("--Prior layout---------------------------------------", HostScreen, true);
            }

            // A new form with no stored Layout switches to Canvas when the feature is on. Layout
            // reads None until then, so this assignment triggers Reload and, with it, a nested
            // ApplyLayout.
            if (Features.CanvasLayout.IsEnabled && HostScreen.ScreenID == null && !this.HasPropertyValue(nameof(Layout)))
                this.Layout = LayoutEngine.Canvas;

            // Layout is applied only for graphical recognition.
            if (HostScreen.IsGraphicalRecogition(HostScreen))
                ScreenLayout.ApplyLayout();
        }

        /// <summary>
        /// Adjusts one property's meta info to this form's state, and returning null hides the
        /// property. CloseKey is read-only unless the form is a popup. OnReceive, OnRefresh and
        /// OnSend exist only with a presentation space, and OnOpen and OnClose only without one.
        /// Width and Height are editable only in design mode on a resizable form.
        /// </summary>
        private PropertyMetaInfo FilterPropertyMetaInfo(PropertyMetaInfo propertyInfo)
        {
            ScreenPropertyCodes propertyCode = (ScreenPropertyCodes)propertyInfo.PropertyCode;
            switch (propertyCode)
            {
                case ScreenPropertyCodes.CloseKey:
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(!IsPopup(this)));

                case ScreenPropertyCodes.CCSID:
                    {
                        // CCSID is fixed for host-sent data of a non-generated form with a
                        // presentation space.
                        return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(HostScreen.HasPS && HostScreen.ScreenData.IsFromHost && IsGeneratedForm == false));
                    }

                case ScreenPropertyCodes.LocaleID:
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(HostScreen.HasPS));

                case ScreenPropertyCodes.OnReceive:
                case ScreenPropertyCodes.OnRefresh:
                case ScreenPropertyCodes.OnSend:
                    return HostScreen.HasPS ? propertyInfo : null;

                case ScreenPropertyCodes.OnOpen:
                case ScreenPropertyCodes.OnClose:
                    return HostScreen.HasPS ? null : propertyInfo;

                case ScreenPropertyCodes.Width:
                    return IsDesignMode && Resizable ? propertyInfo : new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(true));

                case ScreenPropertyCodes.Height:
                    return IsDesignMode && Resizable ? propertyInfo : new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(true));

                case ScreenPropertyCodes.Popup:
                    // Popup is editable only on an added form that is not a master form. View,
                    // below, is fixed on added or master forms.
                    bool isPopupReadOnly = !Added || MasterForm;
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(isPopupReadOnly));

                case ScreenPropertyCodes.PopupWidth:
                    // The popup size is visible and editable only on popups.
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(!Popup), new BrowsableAttribute(Popup));

                case ScreenPropertyCodes.PopupHeight:
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(!Popup), new BrowsableAttribute(Popup));

                case ScreenPropertyCodes.View:
                    bool isViewReadOnly = (Added || MasterForm);
                    return new PropertyMetaInfo(propertyInfo, new ReadOnlyAttribute(isViewReadOnly));
                default:
                    return propertyInfo;
            }
        }

        /// <summary>
        /// Finds the tab stop with the lowest ZOrder at or above fromField's ZOrder, counting
        /// fromField itself. Fields rejected by ControlCollection.Filter are skipped, and on a tie
        /// the earlier field wins. Without fromField, every ZOrder from -1 up qualifies.
        /// </summary>
        public Field GetFirstTabItem(Field fromField = null)
        {
            // Starting upper bound, above any ZOrder this search expects.
            int iTargetZOrder = 2000000000;
            int iZOrder = -1;
            Field iTargetField = null;

            if (fromField != null)
                iZOrder = fromField.ZOrder;
            
            foreach (Field field in m_Fields)
            {
                if (ControlCollection.Filter(field) == false && field.TabStop && field.ZOrder >= iZOrder && field.ZOrder < iTargetZOrder)
                {
                    iTargetZOrder = field.ZOrder;
                    iTargetField = field;
                }
            }

            return iTargetField;
        }

        //
        // Timer Event functions
        //
        public void ClearTimer()
        {
            m_CurrentTimerCount = 0;
        }

        /// <summary>
        /// Returns early when an OnTimer event for this screen is already queued, so timer events
        /// do not pile up. The count is decremented only when both TimerCount and the current count
        /// are positive.
        /// </summary>
        public void TriggerTimer()
        {
            // Bail if this event is already queued
            if (EventQueue.Any(eventQueueItem => object.Equals(eventQueueItem.EventScreen, this) && eventQueueItem.Event?.EventName == nameof(OnTimer)))
                return;

            TriggerEvent(nameof(OnTimer), OnTimer);

            // If we still have more to run, we decrement the count here
            if (TimerCount > 0 && m_CurrentTimerCount > 0)
                m_CurrentTimerCount--;
        }

        private bool InheritBackgroundImageFromSettings
        {
            get
            {
                // Master forms never inherit. Other forms inherit only when none of Picture,
                // PictureLocation and PictureTag holds text.
                if (MasterForm)
                    return false;

                string picture = GetText(ScreenPropertyCodes.PictureTag, string.Empty);
                picture = GetText(ScreenPropertyCodes.PictureLocation, picture);
                return string.IsNullOrEmpty(GetText(ScreenPropertyCodes.Picture, picture));
            }
        }

        private void ThrowExceptionWhenInOnReceiveOrOnRefreshContext()
        {
            // Recognition settings must not change while OnReceive or OnRefresh is being
            // processed.
            if (EventQueue.IsProcessingEvent("OnReceive") || EventQueue.IsProcessingEvent("OnRefresh"))
                throw new InvalidOperationException();
        }

        /// <summary>
        /// With events disabled nothing is queued and Success is returned. Otherwise the queue's
        /// result is returned after the base class has also handled the event.
        /// </summary>
        [Browsable(false)]
        public override TriggerResult TriggerEvent(string eventName, string runnableName, object state = null)
        {
            TriggerResult res = TriggerResult.Success;
            if (IsEventsEnabled)
            {
                res = EventQueue.TriggerEvent(this, null, eventName, runnableName);
                base.TriggerEvent(eventName, runnableName, state);
            }

            return res;
        }

        public void TriggerInitEvent()
        {
            TriggerInitEvent(false);
        }

        /// <summary>
        /// Runs the load events: OnOpen for added forms, OnRefresh for a refreshed host screen,
        /// else OnReceive, each on the form and then the application, followed by OnResize. A
        /// Trappable result ends the chain. The finally block always clears key capture, marks the
        /// form loaded and raises Loaded with the event type, even when events are disabled.
        /// </summary>
        public void TriggerInitEvent(bool screenRefreshed)
        {
            LoadEventType eventType = LoadEventType.Open;

            try
            {
                RuntimeEnvironment.CapturingKeys = true;

                if (!IsEventsEnabled)
                    return;

                if (!HasPs)
                {
                    eventType = LoadEventType.Open;

                    if (TriggerEvent("OnOpen", OnOpen) == TriggerResult.Trappable)
                        return;

                    if (AppObject != null && AppObject.TriggerEvent("OnOpen", AppObject.OnOpen) == TriggerResult.Trappable)
                        return;
                }
                else if (screenRefreshed)
                {
                    eventType = LoadEventType.Refresh;

                    if (TriggerEvent("OnRefresh", OnRefresh) == TriggerResult.Trappable)
                        return;

                    if (AppObject != null && AppObject.TriggerEvent(nameof(OnRefresh), AppObject.OnRefresh) == TriggerResult.Trappable)
                        return;
                }
                else
                {
                    eventType = LoadEventType.Receive;

                    if (TriggerEvent("OnReceive", OnReceive) == TriggerResult.Trappable)
                        return;

                    if (AppObject != null && AppObject.TriggerEvent("OnReceive", AppObject.OnReceive) == TriggerResult.Trappable)
                        return;
                }

                if (TriggerEvent("OnResize", OnResize) == TriggerResult.Trappable)
                    return;

                if (AppObject != null)
                    AppObject.TriggerEvent("OnResize", AppObject.OnResize);
            }
            finally
            {
                RuntimeEnvironment.CapturingKeys = false;
                IsLoaded = true;
                Loaded?.Invoke(this, new LoadedEventArgs(eventType));
            }
        }

        public void TriggerCloseEvents()
        {
            // Only added forms get close events. A Trappable result from the form skips the
            // application's OnClose.
            if (!Added)
                return;

            if (TriggerEvent("OnClose", OnClose) == TriggerResult.Trappable)
                return;

            AppObject?.TriggerEvent("OnClose", AppObject.OnClose);
        }

        /// <summary>
        /// A form without a presentation space that is not a master form never sends. The matching
        /// function key's OnClick runs first, and any non-Success result cancels. The AID key is
        /// then recorded, and OnSend runs on the form and the application; Trappable or Cancel from
        /// either gives Cancel.
        /// </summary>
        public TriggerResult TriggerSendEvent(VirtualKey virtualKey)
        {
            IFunctionKeyField functionKeyField = FindFunctionKeyMatchKeyCode(virtualKey);

            // Hit the repository hard and determine if this key should NOT be sent to the host, (unless we have no screen attached)
            bool sendKey = true;
            if (!HostScreen.HasPS && !MasterForm)
            {
                sendKey = false;
            }
            else
            {
                sendKey = functionKeyField == null || functionKeyField.SendKey;
            }

            TriggerResult bMayCancel = TriggerResult.Success;
            if (functionKeyField != null)
                bMayCancel = functionKeyField.TriggerEvent("OnClick", functionKeyField.OnClick);

            if (!sendKey || bMayCancel != TriggerResult.Success)
                return TriggerResult.Cancel;

            if (AppObject != null && virtualKey.IsAidKey())
                AppObject.LastAIDKey = (HostKey) (short) virtualKey;

            TriggerResult res;

            res = TriggerEvent("OnSend", OnSend);
            if (TriggerResult.Trappable == res || TriggerResult.Cancel == res)
                return TriggerResult.Cancel;

            res = AppObject?.TriggerEvent("OnSend", AppObject.OnSend) ?? TriggerResult.Success;
            if (TriggerResult.Trappable == res || TriggerResult.Cancel == res)
                return TriggerResult.Cancel;

            return TriggerResult.Success;
        }

        /// <summary>
        /// Searches from the last field down, so a later key wins when two share a code; zapped
        /// keys are skipped.
        /// </summary>
        private IFunctionKeyField FindFunctionKeyMatchKeyCode(VirtualKey nKeyCode)
        {
            // Attempt to locate the FKey being operated on
            for (int i = FieldCount - 1; i >= 0; i--)
            {
                if (!this[i].HostField.IsZapped && this[i].HostField.Type == FieldType.FunctionKey)
                {
                    IFunctionKeyField functionKeyField = (IFunctionKeyField) this[i];
                    if ((int)functionKeyField.OutputKey == (short)nKeyCode)
                        return functionKeyField;
                }
            }
            return null;
        }

        private void OnVariableSet(Variable variable, Index index)
        {   
            // Raised by the variable manager; refreshes the fields bound to that variable.
            UpdateProperties(variable.Name);
        }

        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        /// <summary>
        /// Stored in the bag, defaulting to the host's popup state. Setting it makes a resizable
        /// form fixed, which resets its size. Otherwise the meta info is dropped and Resizable,
        /// Width and Height are announced.
        /// </summary>
        internal bool InternalPopup
        {
            get => PropertyBag.Get((ushort)ScreenPropertyCodes.Popup, PopupDefault);
            set
            {
                PropertyBag.Set((ushort)ScreenPropertyCodes.Popup, value);
                OnPropertyChanged(nameof(Popup));

                if (Resizable)
                    Resizable = false;
                else
                {
                    ObjectMetaInfo = null;
                    OnPropertyChanged("Resizable");
                    OnPropertyChanged("Width");
                    OnPropertyChanged("Height");
                }
            }
        }

        internal int InternalWidth
        {
            // Width of the fixed layout, 0 otherwise. Writes are ignored when there is no fixed
            // layout.
            get => (ScreenLayout as IFixedLayout)?.Width ?? 0;
            set
            {
                if (ScreenLayout is IFixedLayout fixedLayout)
                {
                    // Each write stamps Version. The first stored width, or a write when no
                    // Version was stored, drops the meta info, since it changes ResizableDefault.
                    // Example: a form with no Width stored has its cache cleared, and a later
                    // write does not clear it again.
                    var widthWasSet = IsSet(ScreenPropertyCodes.Width) && IsSet(ScreenPropertyCodes.Version);
                    fixedLayout.Width = value;
                    this.SetText(ScreenPropertyCodes.Version, ProductVersion);

                    if (!widthWasSet)
                        ObjectMetaInfo = null;

                    OnPropertyChanged("Width");
                }
            }
        }

        internal int InternalHeight
        {
            get => (ScreenLayout as IFixedLayout)?.Height ?? 0;
            set
            {
                if (ScreenLayout is IFixedLayout fixedLayout)
                {
                    // Height follows the same handling as InternalWidth.
                    var heightWasSet = IsSet(ScreenPropertyCodes.Height) && IsSet(ScreenPropertyCodes.Version);
                    fixedLayout.Height = value;
                    this.SetText(ScreenPropertyCodes.Version, ProductVersion);

                    if (!heightWasSet)
                        ObjectMetaInfo = null;

                    OnPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Returns NullScreenLayout while no layout exists, so readers never get null.
        /// </summary>
        public IScreenLayout ScreenLayout
        {
            [DebuggerStepThrough]
            get => m_ScreenLayout ?? NullScreenLayout.Instance;
            private set => m_ScreenLayout = value;
        }

        /// <summary>
        /// Properties live in the host screen's bag. The base bag is used only while m_HostScreen
        /// is still unset during construction.
        /// </summary>
        protected override PropertyBag PropertyBag => (m_HostScreen != null) ? m_HostScreen.PropertyBag : base.PropertyBag;
    }
}
