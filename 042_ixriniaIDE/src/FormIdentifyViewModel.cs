/*
 * Backs the screen identification tab: the user selects rectangles of a host screen, then assigns
 * field classes, marks screen-ID cells, groups fields, sets a window area, or types text and
 * attributes into an overlay map. That overlay is `m_Screen.IdentifyMap`, indexed row-major as
 * `row * PsCols + col`, and it sits beside the host presentation space read through
 * `HostScreen.PS`. Each edit changes map cells, raises VisualsChanged for the affected rows and
 * raises IdentifyChanged through Changed. Selection changes run NormalizeSelections, then
 * UpdateProperties to summarise the selected cells into the property grid, then SetupMenuItems to
 * sync the context-menu checks. Cut, copy, paste and delete are routed in through the CommandSink.
 */
using System.Collections.ObjectModel;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Designer;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TextDataFormat = ixrinia.Utilities.TextDataFormat;

namespace ixrinia.IDE
{
    /// <summary>
    /// Exposes its command handling by forwarding ICommandSink calls to a CommandSink instance that
    /// the constructor fills. The identify commands are separate DelegateCommands bound from the
    /// context menu.
    /// </summary>
    public class FormIdentifyViewModel : TabViewModel, ICommandSink
    {
        #region Fields
    
        /// <summary>
        /// Caret state is in zero-based screen cells. DoPaste, AddCharacter and the other edit
        /// methods turn CaretRow and CaretColumn into a map offset as `CaretRow * PsCols +
        /// CaretColumn`.
        /// </summary>
        private bool m_IsCaretVisible;
        private int m_CaretRow;
        private int m_CaretColumn;
        /// <summary>
        /// This is the screen being identified. Almost every method dereferences it without a null
        /// check, so most operations need a screen to be set first.
        /// </summary>
        private Screen m_Screen;

        /// <summary>
        /// Built lazily on first read and then reused, so the same item instances are handed to the
        /// view on every read.
        /// </summary>
        private List<IMenuItemViewModel> m_ToolsMenuItems;
        private FontFamily m_MonospacedFontFamily;
        /// <summary>
        /// A value of 0 means "not set yet". The getter replaces 0 with the 12pt default, so
        /// assigning 0 restores the default on the next read.
        /// </summary>
        private double m_MonospacedFontSize;

        // Identification Menu Items
        private MenuItemViewModel m_SetScreenIDMenuItem;
        private MenuItemViewModel m_SetGroupingMenuItem;
        private MenuItemViewModel m_SetWindowAreaMenuItem;
        /// <summary>
        /// Built once. It holds the same MenuItemViewModel instances returned by the
        /// SetScreenIDMenuItem, SetGroupingMenuItem and SetWindowAreaMenuItem properties, so
        /// changes made by SetupMenuItems show up in this list.
        /// </summary>
        private List<IMenuItemViewModel> m_ContextMenuItems;

        // Identification Properties
        private IdentifyProperties m_Properties;
        /// <summary>
        /// Created lazily with SupportsDefaultAll turned off. UpdateProperties hands it the
        /// Properties object each time the selection summary is rebuilt.
        /// </summary>
        private PropertyGridViewModel m_PropertyGridViewModel;
        /// <summary>
        /// True while UpdateProperties writes into Properties. OnPropertiesPropertyChanged checks
        /// it so those writes are not treated as user edits.
        /// </summary>
        private bool m_UpdatingProperties;

        // Current Selection
        private FieldClass m_SelectedRecognisedClass;
        /// <summary>
        /// Holds the class shared by every selected cell that is marked identified, or
        /// `(FieldClass)(-1)` when the cells differ or any cell is unidentified. SetCategory
        /// compares against it to toggle a category off, and SetupMenuItems uses it to decide which
        /// menu item is checked.
        /// </summary>
        private FieldClass m_SelectedIdentifiedClass;
        /// <summary>
        /// Only this setter and the selection methods change it. The editing methods work on
        /// Selections, not on this value.
        /// </summary>
        private IdentifySelection m_CurrentSelection;
        /// <summary>
        /// Holds rectangles in screen cells. After NormalizeSelections, each one is a merged
        /// single-row span or a stack of equal spans, and most commands iterate every cell from Top
        /// to Bottom-1 and Left to Right-1.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<IdentifySelection> m_Selections;
        /// <summary>
        /// Holds the group number of the field last touched by SetGrouping; 0 means ungrouped.
        /// SetupMenuItems turns the grouping menu item into "ungroup" whenever this is nonzero.
        /// </summary>
        private int m_SelectedGroup;

        #endregion

        #region Events

        /// <summary>
        /// Raised through Changed after any edit to the identify map, the grouping or the window
        /// area.
        /// </summary>
        public event EventHandler IdentifyChanged;
        /// <summary>
        /// Raised by InvalidateGrouping, from SetGrouping and from the SelectedGroup setter.
        /// </summary>
        public event EventHandler GroupingChanged;
        /// <summary>
        /// Raised by SetWindowArea after it changes the host screen's window rectangle and clears
        /// the selection.
        /// </summary>
        public event EventHandler WindowAreaChanged;

        /// <summary>
        /// VisualsChangedEventArgs carries an inclusive row range; InvalidateRow sends the same row
        /// as both start and end.
        /// </summary>
        public delegate void VisualsUpdatedEventHandler(object sender, VisualsChangedEventArgs e);
        public event VisualsUpdatedEventHandler VisualsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Injected through the constructor. Copy writes ANSI text to it, and paste reads ANSI text
        /// from it.
        /// </summary>
        private IClipboard Clipboard
        {
            get;
            set;
        }

        /// <summary>
        /// Takes a FieldClass parameter and has no can-execute check. Every category entry in the
        /// context menu shares this one command and differs only in CommandParameter.
        /// </summary>
        public DelegateCommand SetCategoryCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The parameter is the bool to write into IsScreenID. SetupMenuItems sets the menu item's
        /// parameter to the inverse of its checked state, so each click toggles the flag.
        /// </summary>
        public DelegateCommand SetScreenIDCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The parameter is true to group and false to ungroup. SetupMenuItems picks the value from
        /// SelectedGroup.
        /// </summary>
        public DelegateCommand SetGroupingCommand
        {
            get;
            private set;
        }

        public DelegateCommand SetWindowAreaCommand
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Gets the clipboard from the application service provider and passes an InMemoryClipboard
        /// as the fallback argument to GetService.
        /// </summary>
        public FormIdentifyViewModel(Screen screen)
            : this(screen, ServiceProvider.Current.GetService<IClipboard>(new InMemoryClipboard()))
        {
        }

        /// <summary>
        /// A single status bar instance is kept for the life of the tab and returned by the
        /// StatusBar override.
        /// </summary>
        private FormIdentifyStatusBarViewModel m_FormIdentifyStatusBarViewModel = new FormIdentifyStatusBarViewModel();

        /// <summary>
        /// Assigns Screen first so the font setup in its setter runs before anything else. The
        /// commands are created here, before any lazily built menu item reads them.
        /// </summary>
        public FormIdentifyViewModel(Screen screen, IClipboard clipboard)
        {
            Screen = screen;

            Clipboard = clipboard;

            #region ICommandSink configuration

            // Cut, Copy, Paste and Delete are standard WPF ApplicationCommands. They reach this
            // view model only through CanExecuteCommand and ExecuteCommand below.
            CommandSink = new CommandSink();

            CommandSink.RegisterCommand(ApplicationCommands.Cut, (p) => CanCut, (p) => DoCut());
            CommandSink.RegisterCommand(ApplicationCommands.Copy, (p) => CanCopy, (p) => DoCopy());

            CommandSink.RegisterCommand(ApplicationCommands.Paste, (p) => CanPaste, (p) => DoPaste());

            CommandSink.RegisterCommand(ApplicationCommands.Delete, (p) => CanClear, (p) => DoClear());

            SetCategoryCommand = new DelegateCommand(p => SetCategory((FieldClass)p));
            // SetScreenIDCommand and SetGroupingCommand cast their parameter to bool, so the menu
            // items bound to them need a bool CommandParameter; SetupMenuItems assigns it.
            SetScreenIDCommand = new DelegateCommand(p => SetScreenID((bool)p), p => CanSetScreenID);
            SetGroupingCommand = new DelegateCommand(p => SetGrouping((bool)p), p => CanSetGrouping);
            SetWindowAreaCommand = new DelegateCommand(p => SetWindowArea(), p => CanSetWindowArea);

            #endregion
        }

        #region Caret Position and Screen Identification

        public bool IsCaretVisible
        {
            get { return m_IsCaretVisible; }
            set { SetProperty(ref m_IsCaretVisible, value, "IsCaretVisible"); }
        }

        public int CaretRow
        {
            get { return m_CaretRow; }
            set { SetProperty(ref m_CaretRow, value, "CaretRow"); }
        }

        public int CaretColumn
        {
            get { return m_CaretColumn; }
            set { SetProperty(ref m_CaretColumn, value, "CaretColumn"); }
        }

        /// <summary>
        /// Assigning the same screen again does nothing. A null screen raises the change
        /// notification but keeps the previous font family.
        /// </summary>
        public Screen Screen
        {
            get { return m_Screen; }
            set
            {
                if (value != m_Screen)
                {
                    m_Screen = value;
                    OnPropertyChanged("Screen");

                    if (m_Screen != null)
                    {
                        // Chooses fonts from the screen's CCSID and puts the preferred families
                        // ahead of the "Global Monospace" family, so that family only serves as
                        // the final fallback.
                        string preferredFontFamilies = FontFallback.GetPreferredFontFamilies(m_Screen.CCSID, false);
                        MonospacedFontFamily = new FontFamily(preferredFontFamilies + "Global Monospace");
                    }
                }
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// These entries carry only routed IdentifyCommands, so whichever command binding handles
        /// them does the work, not this class.
        /// </summary>
        public List<IMenuItemViewModel> ToolsMenuItems
        {
            get
            {
                if (m_ToolsMenuItems == null)
                {
                    m_ToolsMenuItems = new List<IMenuItemViewModel>()
                    {
                        new SeparatorViewModel() { Name="miToolsSep6" },
                        new MenuItemViewModel() { Name="miExportToNL", Text=UIStrings.MenuExportToNLFile, Command=IdentifyCommands.ExportToNL },
                        new SeparatorViewModel() { Name="miToolsSep7" },
                        new MenuItemViewModel() { Name="miSetDefaultScreenID", Text=UIStrings.MenuSetDefaultScreenID, Command=IdentifyCommands.SetDefaultScreenID },
                        new MenuItemViewModel() { Name="miClearDefaultScreenID", Text=UIStrings.MenuClearDefaultScreenID, Command=IdentifyCommands.ClearDefaultScreenID }
                    };
                }

                return m_ToolsMenuItems;
            }
        }

        public System.Windows.Media.FontFamily MonospacedFontFamily
        {
            get
            {
                if (m_MonospacedFontFamily == null)
                {
                    // Used when no screen has set a CCSID-specific family yet.
                    m_MonospacedFontFamily = new System.Windows.Media.FontFamily("Global Monospace");
                }

                return m_MonospacedFontFamily;
            }

            set
            {
                if (value != m_MonospacedFontFamily)
                {
                    m_MonospacedFontFamily = value;
                    OnPropertyChanged("MonospacedFontFamily");
                }
            }
        }

        /// <summary>
        /// Screen font size, in device-independent units (defaults to 12pt).
        /// </summary>
        public double MonospacedFontSize
        {
            get
            {
                if (0 == m_MonospacedFontSize)
                {
                    // FontSizeConverter turns points into device-independent units at 96 per inch,
                    // so "12pt" becomes 12 × 96 / 72 = 16.
                    m_MonospacedFontSize = (double)(new System.Windows.FontSizeConverter().ConvertFrom("12pt"));
                }

                return m_MonospacedFontSize;
            }

            set
            {
                if (value != m_MonospacedFontSize)
                {
                    m_MonospacedFontSize = value;
                    OnPropertyChanged("MonospacedFontSize");
                }
            }
        }

        /// <summary>
        /// The tab caption comes from the localized UI strings.
        /// </summary>
        public override string Header
        {
            get
            {
                return UIStrings.IdentifyTab;
            }
        }

        /// <summary>
        /// Returns a resource key in braces rather than a file path.
        /// </summary>
        public override string ImagePath
        {
            get
            {
                return "{lookIdentifyImage}";
            }
        }

        public override StatusBarViewModel StatusBar
        {
            get { return m_FormIdentifyStatusBarViewModel; }
        }

        #endregion


        #region Identify Menu Items

        /// <summary>
        /// Checkable, so SetupMenuItems can show whether the selection is already part of the
        /// screen ID.
        /// </summary>
        private MenuItemViewModel SetScreenIDMenuItem
        {
            get
            {
                if (m_SetScreenIDMenuItem == null)
                {
                    m_SetScreenIDMenuItem = new MenuItemViewModel()
                    {
                        Command = SetScreenIDCommand,
                        Text = UIStrings.IdentifySetScreenID,
                        IsCheckable = true
                    };
                }

                return m_SetScreenIDMenuItem;
            }
        }

        /// <summary>
        /// Its Text and CommandParameter are rewritten by SetupMenuItems, which switches it between
        /// grouping and ungrouping.
        /// </summary>
        private MenuItemViewModel SetGroupingMenuItem
        {
            get
            {
                if (m_SetGroupingMenuItem == null)
                {
                    m_SetGroupingMenuItem = new MenuItemViewModel()
                    {
                        Command = SetGroupingCommand,
                        Text = UIStrings.IdentifyGroupFields
                    };
                }

                return m_SetGroupingMenuItem;
            }
        }

        /// <summary>
        /// Has no check mark. Its command is only enabled while there is at most one selection.
        /// </summary>
        private MenuItemViewModel SetWindowAreaMenuItem
        {
            get
            {
                if (m_SetWindowAreaMenuItem == null)
                {
                    m_SetWindowAreaMenuItem = new MenuItemViewModel()
                    {
                        Command = SetWindowAreaCommand,
                        Text = UIStrings.IdentifySetWindowArea,
                    };
                }

                return m_SetWindowAreaMenuItem;
            }
        }

        /// <summary>
        /// Built once. Menu items that carry a FieldClass CommandParameter become check items, and
        /// CheckIdentifyMenuItems walks this tree, including submenus, to check the one matching
        /// the current class.
        /// </summary>
        public List<IMenuItemViewModel> ContextMenuItems
        {
            get
            {
                if (m_ContextMenuItems == null)
                {
                    m_ContextMenuItems = new List<IMenuItemViewModel>()
                    {
                        new HeaderViewModel() { Text = UIStrings.ScreenIdentification },
                        SetScreenIDMenuItem,
                        new SeparatorViewModel(),
                        new HeaderViewModel() { Text = UIStrings.ScreenTools },
                        SetWindowAreaMenuItem,
                        SetGroupingMenuItem,
                        new SeparatorViewModel(),
                        new HeaderViewModel(){ Text=UIStrings.FieldRecognition},
                        new MenuItemViewModel() { Text = UIStrings.IdentifyUnknown, Command = SetCategoryCommand, CommandParameter = FieldClass.Undefined, IsCheckable = true },
                        new MenuItemViewModel() { Text = UIStrings.IdentifyIgnore, Command = SetCategoryCommand, CommandParameter = FieldClass.Ignore, IsCheckable = true },
                        new SeparatorViewModel(),
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifyScreen,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifyFunctionKey, Command = SetCategoryCommand, CommandParameter = FieldClass.FunctionKey, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMessage, Command = SetCategoryCommand, CommandParameter = FieldClass.Message, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMessageMarker, Command = SetCategoryCommand, CommandParameter = FieldClass.MessageMarker, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyScreenInfo, Command = SetCategoryCommand, CommandParameter = FieldClass.ScreenInfo, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyScreenTitle, Command = SetCategoryCommand, CommandParameter = FieldClass.ScreenTitle, IsCheckable = true }
                            }
                        },
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifyField,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifyCheckField, Command = SetCategoryCommand, CommandParameter = FieldClass.CheckField, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyComboEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.ComboEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyDateEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.DateEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyEntryField, Command = SetCategoryCommand, CommandParameter = FieldClass.EntryField, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyChoiceValue, Command = SetCategoryCommand, CommandParameter = FieldClass.CodeField, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyChoiceDescription, Command = SetCategoryCommand, CommandParameter = FieldClass.ChoiceDescription, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyFieldMarker, Command = SetCategoryCommand, CommandParameter = FieldClass.FieldMarker, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyFieldPrompt, Command = SetCategoryCommand, CommandParameter = FieldClass.FieldPrompt, IsCheckable = true},
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMLE, Command = SetCategoryCommand, CommandParameter = FieldClass.MLEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyNumericEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.NumericEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyOptionField, Command = SetCategoryCommand, CommandParameter = FieldClass.OptionField, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyOutputField, Command = SetCategoryCommand, CommandParameter = FieldClass.OutputField, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyPromptableCombo, Command = SetCategoryCommand, CommandParameter = FieldClass.PromptableCombo, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyPromptableEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.PromptableEntry, IsCheckable = true }
                            }
                        },
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifyMenu,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMenuEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.MenuItemEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMenuHeading, Command = SetCategoryCommand, CommandParameter = FieldClass.MenuCaption, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyMenuItem, Command = SetCategoryCommand, CommandParameter = FieldClass.MenuItemDescription, IsCheckable = true }
                            }
                        },
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifySubfile,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifySubfileData, Command = SetCategoryCommand, CommandParameter = FieldClass.SubfileDetailEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifySubfileHeading, Command = SetCategoryCommand, CommandParameter = FieldClass.SubfileHeading, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifySubfileMarker, Command = SetCategoryCommand, CommandParameter = FieldClass.SubfileMarker, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifySubfileOption, Command = SetCategoryCommand, CommandParameter = FieldClass.SubfileOption, IsCheckable = true }
                            }
                        },
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifyCommand,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifyCommandEntry, Command = SetCategoryCommand, CommandParameter = FieldClass.CommandEntry, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyCommandPrompt, Command = SetCategoryCommand, CommandParameter = FieldClass.CommandPrompt, IsCheckable = true }
                            }
                        },
                        new MenuItemViewModel()
                        {
                            Text = UIStrings.IdentifyMiscellaneous,
                            Children = new ObservableCollection<IMenuItemViewModel>()
                            {
                                new MenuItemViewModel() { Text = UIStrings.IdentifyHelpText, Command = SetCategoryCommand, CommandParameter = FieldClass.HelpText, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyHyperlink, Command = SetCategoryCommand, CommandParameter = FieldClass.Hyperlink, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyInstruction, Command = SetCategoryCommand, CommandParameter = FieldClass.Instruction, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyLine, Command = SetCategoryCommand, CommandParameter = FieldClass.Line, IsCheckable = true },
                                new MenuItemViewModel() { Text = UIStrings.IdentifyURL, Command = SetCategoryCommand, CommandParameter = FieldClass.URLAddress, IsCheckable = true },
                                new SeparatorViewModel(),
                                new MenuItemViewModel() { Text = UIStrings.IdentifyFixed, Command = SetCategoryCommand, CommandParameter = FieldClass.FixedText, IsCheckable = true }
                            }
                        },

                        new SeparatorViewModel(),
                        new MenuItemViewModel() { Command = ApplicationCommands.Cut, Text = UIStrings.MenuCut, IconSource = "{lookCutImage}" },
                        new MenuItemViewModel() { Command = ApplicationCommands.Copy, Text = UIStrings.MenuCopy, IconSource = "{lookCopyImage}" },
                        new MenuItemViewModel() { Command = ApplicationCommands.Paste, Text = UIStrings.MenuPaste, IconSource = "{lookPasteImage}" },
                        new SeparatorViewModel(),
                        new MenuItemViewModel() { Command = ApplicationCommands.Delete, Text = UIStrings.MenuDelete, IconSource = "{lookDeleteImage}" }
                    };
                }

                return m_ContextMenuItems;
            }
        }

        #endregion

        #region Delete Commands

        /// <summary>
        /// With several selections no single rectangle can be cleared, so Delete is disabled. With
        /// none, DoClear clears the whole screen.
        /// </summary>
        private bool CanClear
        {
            get
            {
                return Selections.Count <= 1;
            }
        }

        /// <summary>
        /// Reverts user edits in the chosen area: new text, new attributes, the identified flag and
        /// the class. It leaves IsScreenID and the host presentation space untouched.
        /// </summary>
        private void DoClear()
        {
            Rect selection;
            bool isChanged = false;

            if (Selections.Count == 1)
            {
                selection = Selections[0].Rect;
            }
            else
            {
                // With no selection, the area covers the whole screen, PsCols wide and PsRows
                // high.
                selection = new Rect(new Point(0, 0), new Size(m_Screen.PsCols, m_Screen.PsRows));
            }

            // Row and column bounds are half-open, so a Rect with Top 2 and Height 1 visits row 2
            // only.
            for (int pos = (int)selection.Top; pos < (int)selection.Bottom; pos++)
            {
                bool isRowChanged = false;
                for (int col = (int)selection.Left; col < (int)selection.Right; col++)
                {
                    // Computes a row-major offset. On an 80-column screen, row 3 column 5 is 3 ×
                    // 80 + 5 = 245.
                    int offset = pos * m_Screen.PsCols + col;
                    IdentifyMapData identifyData = m_Screen.IdentifyMap[offset];

                    // Only cells carrying an edit are reset, so only rows that actually changed
                    // are repainted.
                    if (identifyData.IsNewText || identifyData.IsNewAttribute || identifyData.IsIdentified)
                    {
                        identifyData.IsNewText = false;
                        identifyData.IsNewAttribute = false;
                        identifyData.IsIdentified = false;
                        identifyData.Class = Repository.Interfaces.FieldClass.Undefined;

                        Changed();

                        isRowChanged = true;
                    }
                }

                if (isRowChanged)
                {
                    isChanged = true;
                    // Invalidates row by row, so the view repaints only the rows that had an
                    // edited cell.
                    InvalidateRow(pos);
                }
            }

            if (isChanged)
            {
                Changed();
            }
        }

        #endregion

        #region Cut, Copy and Paste Commands

        /// <summary>
        /// Follows the same rule as CanCopy and CanClear, since DoCut is simply a copy followed by
        /// a clear.
        /// </summary>
        private bool CanCut
        {
            get
            {
                return Selections.Count <= 1;
            }
        }

        /// <summary>
        /// The order matters: DoCopy must read the edited text before DoClear removes it.
        /// </summary>
        private void DoCut()
        {
            DoCopy();
            DoClear();
        }

        private bool CanCopy
        {
            get
            {
                return Selections.Count <= 1;
            }
        }

        /// <summary>
        /// Builds text for the selection, or for the whole screen when nothing is selected.
        /// User-entered text from the identify map takes precedence over the host character in each
        /// cell.
        /// </summary>
        private void DoCopy()
        {
            ixrinia.Communications.PresentationSpace ps = m_Screen.HostScreen.PS;
            Rect area;

            if (Selections.Count == 1)
            {
                area = Selections[0].Rect;
            }
            else
            {
                // With no selection, the height comes from the presentation space's own row count
                // (`ps.Rows`).
                area = new Rect(new Point(0, 0), new Size(m_Screen.PsCols, ps.Rows));
            }

            string text = "";
            for (int pos = (int)area.Top; pos < (int)area.Bottom; pos++)
            {
                for (int col = (int)area.Left; col < (int)area.Right; col++)
                {
                    int offset = pos * m_Screen.PsCols + col;
                    ixrinia.Recognition.IdentifyMapData identifyData = m_Screen.IdentifyMap[offset];

                    if (identifyData.IsNewText)
                    {
                        text += identifyData.Character.ToString();
                    }
                    else if (identifyData.IsNewAttribute || ps.Cell(offset).IsAttribute)
                    {
                        // Attribute cells are written as U+00A0. OverwriteText turns that
                        // character back into a new attribute, so attributes survive a copy and
                        // paste inside this view.
                        text += "\xA0";
                    }
                    else
                    {
                        // Host characters are used only when the cell has no edit of its own in
                        // the identify map.
                        char ch = ps.Cell(offset).Character;

                        // Shift-out and shift-in control characters are dropped from the copied
                        // text.
                        if (ch != DBCS.ShiftOutCharacter && ch != DBCS.ShiftInCharacter)
                        {
                            if (DBCS.IsDBCSCharacter(m_Screen.HostPage, ch))
                            {
                                // A double-byte character fills two cells, so the loop skips the
                                // next column to avoid copying its trailing half.
                                col++;
                            }

                            text += ch.ToString();
                        }
                    }
                }

                // Rows end with CRLF only for multi-row areas. A single-row selection copies with
                // no line break, and in a multi-row area the last row also gets one.
                if (area.Height > 1)
                {
                    text += "\r\n";
                }
            }

            // Always writes ANSI format. DoPaste also reads ANSI, although CanPaste accepts
            // Unicode too.
            Clipboard.SetText(text, TextDataFormat.ANSI);
        }

        private bool CanPaste
        {
            get
            {
                if (Selections.Count > 1)
                {
                    return false;
                }

                // Enabled whenever the clipboard holds text in either format, as long as there is
                // at most one selection.
                return Clipboard.ContainsText(TextDataFormat.Unicode) || Clipboard.ContainsText(TextDataFormat.ANSI);
            }
        }

        /// <summary>
        /// Picks the paste origin in this order: the single selection's top-left, then the caret if
        /// it is visible, then the screen origin. The area always runs to the screen's
        /// bottom-right, so pasted text is not clipped to the selection.
        /// </summary>
        private void DoPaste()
        {
            var ps = m_Screen.HostScreen.PS;
            Rect area;

            if (Selections.Count == 1)
            {
                // Uses the Rect(Point, Point) constructor, so this is a corner-to-corner area. A
                // selection at column 10, row 5 on an 80×24 screen gives Left 10, Top 5, Right 80,
                // Bottom 24.
                area = new Rect(new Point(Selections[0].Left, Selections[0].Top), new Point(m_Screen.PsCols, m_Screen.PsRows));
            }
            else if (IsCaretVisible)
            {
                area = new Rect(new Point(CaretColumn, CaretRow), new Point(m_Screen.PsCols, m_Screen.PsRows));
            }
            else
            {
                area = new Rect(new Point(0, 0), new Size(m_Screen.PsCols, m_Screen.PsRows));
            }

            string text = Clipboard.GetText(TextDataFormat.ANSI);
            OverwriteText(area, text);
        }

        #endregion

        #region Identify Field

        /// <summary>
        /// Assigns one class to every selected cell and raises the identified flag, except when
        /// clearing. Afterwards it repaints, rebuilds the properties, updates the menu checks and
        /// reports the change.
        /// </summary>
        private void SetCategory(FieldClass category)
        {
            // Choosing Undefined (the "Unknown" menu entry) writes Undefined and clears the
            // identified flag instead of marking the cells.
            bool on = category != FieldClass.Undefined;

            // Choosing the category that the selection is already identified as toggles it off.
            // Clicking a checked item therefore unchecks it.
            if (category == m_SelectedIdentifiedClass)
            {
                category = FieldClass.Undefined;
                on = false;
            }

            // Tracks the outermost rows touched across all selections so a single VisualsChanged
            // covers them. Selections on rows 3 and 7 repaint rows 3 through 7.
            int minRow = 27; int maxRow = 0;
            foreach (IdentifySelection selection in Selections)
            {
                minRow = Math.Min(minRow, selection.Top);
                maxRow = Math.Max(maxRow, selection.Bottom - 1);

                for (int pos = selection.Top; pos < selection.Bottom; pos++)
                {
                    // The offset starts at the row's Left cell and is advanced once per column,
                    // matching `pos * PsCols + col`.
                    int offset = pos * m_Screen.PsCols + selection.Left;

                    for (int col = selection.Left; col < selection.Right; col++)
                    {
                        ixrinia.Recognition.IdentifyMapData identifyData = m_Screen.IdentifyMap[offset];
                        identifyData.Class = category;
                        identifyData.IsIdentified = on;

                        offset++;
                    }
                }
            }

            // Repainting happens before UpdateProperties, which reads the new classes back out of
            // the map.
            InvalidateRows(minRow, maxRow);

            // UpdateProperties must come before SetupMenuItems, because it recomputes
            // m_SelectedIdentifiedClass, which SetupMenuItems reads to set the check marks.
            UpdateProperties();
            SetupMenuItems();
            Changed();
        }

        #endregion

        #region Screen Identification

        /// <summary>
        /// Disabled with an empty selection, since there are no cells to mark.
        /// </summary>
        private bool CanSetScreenID
        {
            get
            {
                return Selections.Count > 0;
            }
        }

        /// <summary>
        /// Sets or clears the screen-ID flag on every selected cell, using the same row tracking
        /// and refresh sequence as SetCategory. The identified flag and the class are left
        /// unchanged.
        /// </summary>
        private void SetScreenID(bool onOff)
        {
            int minRow = 27; int maxRow = 0;
            foreach (IdentifySelection selection in Selections)
            {
                minRow = Math.Min(minRow, selection.Top);
                maxRow = Math.Max(maxRow, selection.Bottom - 1);

                for (int pos = selection.Top; pos < selection.Bottom; pos++)
                {
                    int offset = pos * m_Screen.PsCols + selection.Left;

                    for (int col = selection.Left; col < selection.Right; col++)
                    {
                        ixrinia.Recognition.IdentifyMapData identifyData = m_Screen.IdentifyMap[offset];
                        identifyData.IsScreenID = onOff;

                        offset++;
                    }
                }
            }

            InvalidateRows(minRow, maxRow);

            UpdateProperties();
            SetupMenuItems();
            Changed();
        }

        #endregion

        #region Screen Grouping

        /// <summary>
        /// Grouping needs at least one selection to find a starting field.
        /// </summary>
        private bool CanSetGrouping
        {
            get
            {
                return (Selections.Count > 0);
            }
        }

        /// <summary>
        /// Looks up the field at the left end of each selected row. Grouping gives a single new
        /// group number to that field and the following fields on the same row that start left of
        /// the selection's right edge. Ungrouping resets every field on the screen that has that
        /// field's group number.
        /// </summary>
        private void SetGrouping(bool group)
        {
            int groupNo = 0;

            if (group)
            {
                // Every call that groups creates a fresh number, so selections grouped in one call
                // share a group, and separate calls never merge groups.
                groupNo = NextHighestGroupNumber(m_Screen);
            }

            foreach (IdentifySelection selection in Selections)
            {
                for (int pos = selection.Top; pos < selection.Bottom; pos++)
                {
                    // Only the cell at the selection's left edge is used to find a field. A row
                    // whose left cell is outside any field is skipped.
                    int offset = pos * m_Screen.PsCols + selection.Left;
                    Field field = m_Screen.FindFieldByOffset(offset);

                    if (field != null)
                    {
                        if (group)
                        {
                            field.HostField.GroupField = groupNo;

                            // Relies on fields being stored in screen order. The scan stops at the
                            // first field on a different row, or at the first one starting at or
                            // beyond the selection's right edge.
                            for (int f = field.Index + 1; f < m_Screen.FieldCount; f++)
                            {
                                Field screenField = m_Screen[f];

                                if (screenField.Row != field.Row || screenField.Column >= selection.Right)
                                {
                                    break;
                                }

                                screenField.HostField.GroupField = groupNo;
                            }
                        }
                        else
                        {
                            // The group number is captured before any field is reset, so every
                            // field sharing the group is cleared, including ones outside the
                            // selection.
                            int targetGroupNo = field.HostField.GroupField;

                            for (int f = 0; f < m_Screen.FieldCount; f++)
                            {
                                Field screenField = m_Screen[f];

                                if (screenField.HostField.GroupField == targetGroupNo)
                                {
                                    screenField.HostField.GroupField = 0;
                                }
                            }

                            field.HostField.GroupField = 0;
                        }

                        // After ungrouping this is 0, which switches the menu item back to "group"
                        // on the next SetupMenuItems.
                        SelectedGroup = field.HostField.GroupField;
                    }
                }
            }

            // Raised even when no field was found, so listeners always refresh the grouping
            // display.
            InvalidateGrouping();
            Changed();
        }

        #endregion

        #region Window Area

        /// <summary>
        /// Takes the window from a single selection, or resets it to the full screen with none;
        /// several selections cannot define one window.
        /// </summary>
        private bool CanSetWindowArea
        {
            get
            {
                return Selections.Count <= 1;
            }
        }

        /// <summary>
        /// Writes the window rectangle into the host screen and sets the screen ID's IgnorePos
        /// flag. The flag is true only for a window smaller than the screen.
        /// </summary>
        private void SetWindowArea()
        {
            // With no selection, the window is reset to the whole presentation space, and the
            // screen ID goes back to matching positions.
            if (Selections.Count == 0)
            {
                m_Screen.HostScreen.WindowColumn = 0;
                m_Screen.HostScreen.WindowRow = 0;
                m_Screen.HostScreen.WindowWidth = m_Screen.PsCols;
                m_Screen.HostScreen.WindowHeight = m_Screen.PsRows;

                m_Screen.ScreenID.IgnorePos = false;
            }
            else
            {
                // Copies the selection's Left, Top, Width and Height unchanged, so the window uses
                // the same zero-based cell coordinates.
                IdentifySelection selection = Selections[0];

                m_Screen.HostScreen.WindowColumn = selection.Left;
                m_Screen.HostScreen.WindowRow = selection.Top;
                m_Screen.HostScreen.WindowWidth = selection.Width;
                m_Screen.HostScreen.WindowHeight = selection.Height;

                m_Screen.ScreenID.IgnorePos = true;
            }

            // Clears the selection and, through its default argument, rebuilds the properties and
            // menu state as well.
            ClearSelections();

            // Changed is raised only when a WindowAreaChanged handler is attached.
            if (WindowAreaChanged != null)
            {
                WindowAreaChanged(this, new EventArgs());
                Changed();
            }
        }

        #endregion

        #region Identify

        /// <summary>
        /// Marks the cell at the caret as a new attribute in the identify map. IsInputAllowed rules
        /// on the caret position first, and nothing happens if input is not allowed there.
        /// </summary>
        public void AddAttribute()
        {
            var ps = m_Screen.HostScreen.PS;
            int offset = CaretRow * m_Screen.PsCols + CaretColumn;

            // Passes a space as the character so the double-width checks in IsInputAllowed do not
            // apply to an attribute.
            if (!IsInputAllowed(CaretRow, CaretColumn, ' '))
            {
                return;
            }

            char ch = ps.Cell(offset).Character;

            // If the host cell under the caret holds a double-byte character, the cell after it
            // held that character's second half, so its edits are cleared too.
            if (DBCS.IsDBCSCharacter(m_Screen.HostPage, ch))
            {
                IdentifyMapData right = m_Screen.IdentifyMap[offset + 1];
                right.IsNewText = false;
                right.IsNewAttribute = false;
                right.IsIdentified = false;
                right.Character = (char)0;
            }

            // Only the edit flags and the character change; the identified flag and the class of
            // the caret cell are kept.
            IdentifyMapData data = m_Screen.IdentifyMap[offset];
            data.IsNewText = false;
            data.IsNewAttribute = true;
            data.Character = (char)0;

            InvalidateRow(CaretRow);
            Changed();
        }

        /// <summary>
        /// Writes a typed character into the identify map at the caret. Edits in neighbouring cells
        /// are adjusted so that double-width characters keep occupying two cells.
        /// </summary>
        public void AddCharacter(char ch)
        {
            var ps = m_Screen.HostScreen.PS;
            int offset = CaretRow * m_Screen.PsCols + CaretColumn;

            if (!IsInputAllowed(CaretRow, CaretColumn, ch))
            {
                return;
            }

            // Overwriting a host double-byte character clears any edit in the cell after it, which
            // held that character's second half.
            if (DBCS.IsDBCSCharacter(m_Screen.HostPage, ps.Cell(offset).Character))
            {
                IdentifyMapData left = m_Screen.IdentifyMap[offset + 1];
                left.IsNewText = false;
                left.IsNewAttribute = false;
                left.IsIdentified = false;
                left.Character = (char)0;
            }

            // Stores the character as new text, which replaces any new attribute in the same cell.
            IdentifyMapData data = m_Screen.IdentifyMap[offset];
            data.IsNewAttribute = false;
            data.IsNewText = true;
            data.Character = ch;

            // A typed double-byte character also claims the next cell as new text holding a space
            // (0x20). IsInputAllowed has already rejected the last column in this case, so offset
            // + 1 stays on the same row.
            if (DBCS.IsDBCSCharacter(m_Screen.HostPage, ch))
            {
                IdentifyMapData right = m_Screen.IdentifyMap[offset + 1];
                right.IsNewAttribute = false;
                right.IsNewText = true;
                right.Character = (char)0x20;
            }

            InvalidateRow(CaretRow);
            Changed();
        }

        /// <summary>
        /// Only undoes edits, removing new text or a new attribute at the caret. Host characters,
        /// the class and the identified flag are untouched.
        /// </summary>
        public void DeleteCharacter()
        {
            int offset = CaretRow * m_Screen.PsCols + CaretColumn;
            IdentifyMapData data = m_Screen.IdentifyMap[offset];

            if (data.IsNewAttribute || data.IsNewText)
            {
                data.IsNewAttribute = false;
                data.IsNewText = false;
                data.Character = (char)0;

                InvalidateRow(CaretRow);
                Changed();
            }
        }

        /// <summary>
        /// Writes text into the map row by row inside the given rectangle. Characters go one per
        /// cell, with line breaks and the right edge both moving to the next row, and writing stops
        /// at the rectangle's bottom.
        /// </summary>
        public void OverwriteText(Rect rect, string text)
        {
            bool changed = false;
            int row = (int)rect.Top;
            int col = (int)rect.Left;

            foreach (char ch in text)
            {
                // A CR or LF moves col to the right edge, so the next printable character wraps to
                // the next row. A CRLF pair wraps only once, because both characters set the same
                // column.
                if (ch == '\r' || ch == '\n')
                {
                    col = (int)rect.Right;
                    continue;
                }

                // Rows are repainted as they are left; the last row written is repainted after the
                // loop. With Left 2 and Right 80, "AB\r\nC" puts A at column 2, B at column 3 and
                // C at column 2 of the next row.
                if (col >= (int)rect.Right)
                {
                    InvalidateRow(row);
                    row += 1;
                    col = (int)rect.Left;
                }

                // Text beyond the rectangle's bottom is dropped.
                if (row >= (int)rect.Bottom)
                {
                    break;
                }

                int offset = row * m_Screen.PsCols + col;

                // A character rejected by IsInputAllowed still uses up its column, so later
                // characters keep their positions.
                if (IsInputAllowed(row, col, ch))
                {
                    IdentifyMapData data = m_Screen.IdentifyMap[offset];

                    // U+00A0 is the marker DoCopy writes for attribute cells; here it turns back
                    // into a new attribute.
                    if (ch == 0xA0)
                    {
                        data.IsNewText = false;
                        data.IsNewAttribute = true;
                        data.Character = (char)0x20;
                    }
                    else
                    {
                        data.IsNewAttribute = false;
                        data.IsNewText = true;
                        data.Character = ch;
                    }

                    changed = true;
                }

                col += 1;

                // Double-byte characters take two columns, matching how AddCharacter writes them.
                if (DBCS.IsDBCSCharacter(m_Screen.HostPage, ch))
                {
                    col += 1;
                }
            }

            // Raises Changed only if at least one cell was written.
            if (changed)
            {
                InvalidateRow(row);
                Changed();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Moves the caret one cell in the direction of dir, wrapping across row ends and round the
        /// screen. It skips any column that would land on the second half of a double-byte
        /// character.
        /// </summary>
        public void IncrementCaretPosition(int dir)
        {
            var ps = m_Screen.HostScreen.PS;

            int row = CaretRow;
            int col = CaretColumn;

            while (true)
            {
                // The out-of-range column values are deliberate. Setting col to PsCols, or to -1,
                // means the next `col += dir` lands on the last, or first, column of the new row.
                col += dir;
                // Moving back from column 0 goes to the previous row, or to the last row when
                // already on row 0. The loop then steps back into that row's last column.
                if (col < 0)
                {
                    col = m_Screen.PsCols;
                    row -= 1;

                    if (row < 0)
                    {
                        row = m_Screen.PsRows - 1;
                    }
                }
                else if (col >= m_Screen.PsCols)
                {
                    // Moving past the last column continues at column 0 of the next row, wrapping
                    // to row 0 after the last row. Column 0 ends the loop at once through the
                    // final else.
                    col = -1;
                    row += 1;

                    if (row >= m_Screen.PsRows)
                    {
                        row = 0;
                    }
                }
                else if (col > 0)
                {
                    // If the cell before col holds a double-byte character, col is its trailing
                    // half, so the loop moves on by another step in the same direction.
                    int offset = row * m_Screen.PsCols + col;
                    var cell = ps.Cell(offset - 1);
                    if (!DBCS.IsDBCSCharacter(m_Screen.HostPage, cell.Character))
                    {
                        break;
                    }
                }
                else
                {
                    // Column 0 cannot be the second half of a character, so it is always accepted.
                    break;
                }
            }

            CaretRow = row;
            CaretColumn = col;
        }

        /// <summary>
        /// Decides whether an edit may go at a cell. Input is allowed only when no unprotected
        /// attribute sits on the cell, and the nearest attribute to its left is protected or
        /// absent. A double-byte character also needs a following cell in the row that is not an
        /// unprotected attribute.
        /// </summary>
        private bool IsInputAllowed(int row, int col, char ch)
        {
            var ps = m_Screen.HostScreen.PS;
            int offset = row * ps.Columns + col;
            var cell = ps.Cell(offset);

            // The cell itself may not be the attribute that starts an unprotected field.
            if (cell.IsAttribute && !cell.IsProtected)
            {
                return false;
            }

            // The `ch > 0` test keeps NUL out of the double-byte lookup.
            if (ch > 0 && DBCS.IsDBCSCharacter(m_Screen.HostPage, ch))
            {
                // The last-column check looks at the cell being written.
                if (col >= ps.Columns - 1)
                {
                    return false;
                }

                var right = ps.Cell(offset + 1);
                if (right.IsAttribute && !right.IsProtected)
                {
                    return false;
                }
            }

            // Scans backwards from the previous cell to the nearest attribute and lets that
            // attribute decide. The scan can cross row boundaries, since the offsets are linear.
            for (offset -= 1; offset >= 0; offset -= 1)
            {
                cell = ps.Cell(offset);

                if (cell.IsAttribute)
                {
                    if (cell.IsProtected)
                    {
                        break;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Reached when no attribute lies to the left of the cell, as at the top of a screen
            // before its first field; input is allowed there.
            return true;
        }

        private void InvalidateGrouping()
        {
            if (GroupingChanged != null)
            {
                GroupingChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The start and end rows are both set to this one row.
        /// </summary>
        private void InvalidateRow(int row)
        {
            if (VisualsChanged != null)
            {
                VisualsChanged(this, new VisualsChangedEventArgs(row, row));
            }
        }

        private void InvalidateRows(int startRow, int endRow)
        {
            if (VisualsChanged != null)
            {
                VisualsChanged(this, new VisualsChangedEventArgs(startRow, endRow));
            }
        }

        /// <summary>
        /// Public, so the view can report edits made outside these methods through the same
        /// IdentifyChanged event.
        /// </summary>
        public void Changed()
        {
            if (IdentifyChanged != null)
            {
                IdentifyChanged.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Syncs the context menu with the state that UpdateProperties has just computed, which is
        /// why every caller runs UpdateProperties first.
        /// </summary>
        private void SetupMenuItems()
        {
            // Identification properties
            SetScreenIDMenuItem.IsChecked = Properties.ScreenID;
            // The parameter is the opposite of the current check, so executing the command flips
            // the screen-ID flag on the selection.
            SetScreenIDMenuItem.CommandParameter = !SetScreenIDMenuItem.IsChecked;

            // Grouping

            bool isGrouped = SelectedGroup != 0;

            // A nonzero SelectedGroup means the last touched field is grouped, so the same menu
            // item offers ungrouping and sends false.
            SetGroupingMenuItem.Text = isGrouped ? UIStrings.IdentifyUngroupFields : UIStrings.IdentifyGroupFields;
            SetGroupingMenuItem.CommandParameter = !isGrouped;

            // Checks the category item that matches the class shared by all identified selected
            // cells. For a mixed or unidentified selection, the `(FieldClass)(-1)` value leaves
            // every item unchecked.
            CheckIdentifyMenuItems(ContextMenuItems, m_SelectedIdentifiedClass);
        }

        /// <summary>
        /// Walks the menu tree recursively. Only items whose CommandParameter is a FieldClass are
        /// touched; the screen-ID and grouping items carry bools and are left as they are.
        /// </summary>
        private void CheckIdentifyMenuItems(IList<IMenuItemViewModel> menuItems, FieldClass fieldClass)
        {
            foreach (IMenuItemViewModel menuItem in menuItems)
            {
                if (menuItem.CommandParameter != null && menuItem.CommandParameter is FieldClass)
                {
                    // Undefined is never shown as checked, even though the "Unknown" item carries
                    // it as its parameter.
                    menuItem.IsChecked = fieldClass != FieldClass.Undefined && (FieldClass)menuItem.CommandParameter == fieldClass;
                }

                if (menuItem.Children.Count > 0)
                {
                    CheckIdentifyMenuItems(menuItem.Children, fieldClass);
                }
            }
        }

        /// <summary>
        /// Returns one more than the largest group number in use. Fields in groups 0, 2 and 5 give
        /// 6, and a screen with no grouped fields gives 1.
        /// </summary>
        private int NextHighestGroupNumber(Screen screen)
        {
            int maxNumber = 0;

            for (int n = 0; n < m_Screen.FieldCount; n++)
            {
                maxNumber = Math.Max(maxNumber, screen[n].HostField.GroupField);
            }

            return maxNumber = maxNumber + 1;
        }

        #endregion

        #region ICommandSink stuff

        /// <summary>
        /// Filled in the constructor with the clipboard and delete handlers. The two methods below
        /// forward to it, with `handled` reporting whether it knew the command.
        /// </summary>
        public CommandSink CommandSink
        {
            get;
            private set;
        }

        public bool CanExecuteCommand(System.Windows.Input.ICommand command, object parameter, out bool handled)
        {
            return CommandSink.CanExecuteCommand(command, parameter, out handled);
        }

        public void ExecuteCommand(System.Windows.Input.ICommand command, object parameter, out bool handled)
        {
            CommandSink.ExecuteCommand(command, parameter, out handled);
        }

        #endregion

        #region IdentifyProperties

        /// <summary>
        /// Created on first use, and this view model subscribes so it hears grid edits. Every other
        /// access goes through this getter, so the subscription is always in place.
        /// </summary>
        public IdentifyProperties Properties
        {
            get
            {
                if (m_Properties == null)
                {
                    m_Properties = new IdentifyProperties();
                    m_Properties.PropertyChanged += OnPropertiesPropertyChanged;
                }

                return m_Properties;
            }
        }

        /// <summary>
        /// Holds the grid that displays Properties. UpdateProperties sets SortCategories to false
        /// and resets its instance.
        /// </summary>
        public PropertyGridViewModel PropertiesGridViewModel
        {
            get
            {
                if (m_PropertyGridViewModel == null)
                {
                    m_PropertyGridViewModel = new PropertyGridViewModel();
                    m_PropertyGridViewModel.SupportsDefaultAll = false;
                }

                return m_PropertyGridViewModel;
            }
        }

        /// <summary>
        /// Summarises every selected cell into Properties: each property keeps its value while all
        /// cells agree and becomes an empty string when they differ. It also sets the recognised
        /// and identified class fields used by SetCategory and the menu.
        /// </summary>
        internal void UpdateProperties()
        {
            Screen screen = Screen;
            ixrinia.Communications.PresentationSpaceCell cell = null;
            bool isFirst = true;

            // Writes below change Properties; the flag stops OnPropertiesPropertyChanged from
            // feeding them back into SetScreenID or SetCategory.
            m_UpdatingProperties = true;

            // Starts false and is set to true if any selected cell is part of the screen ID.
            Properties.InternalScreenID = false;

            foreach (IdentifySelection selection in Selections)
            {
                for (int pos = selection.Top; pos < selection.Bottom; pos++)
                {
                    for (int col = selection.Left; col < selection.Right; col++)
                    {
                        int offset = pos * screen.PsCols + col;
                        IdentifyMapData identifyData = screen.IdentifyMap[offset];
                        string update;
                        cell = screen.HostScreen.PS.Cell(offset);

                        // Groups following cells into one run while their map data equals this
                        // cell's and none is an attribute. Cells 10 to 14 with equal data and a
                        // selection right edge of 15 give a run of 5.
                        int repeatCount = 1;
                        while (col + repeatCount < selection.Right)
                        {
                            offset = pos * screen.PsCols + col + repeatCount;
                            IdentifyMapData next = screen.IdentifyMap[offset];
                            // The check uses Equals on IdentifyMapData, so what counts as the same
                            // depends on that type's Equals.
                            if (!identifyData.Equals(next) || screen.HostScreen.PS.Cell(offset).IsAttribute)
                            {
                                break;
                            }

                            repeatCount++;
                        }

                        // Walks back to the nearest attribute cell, which starts the field this
                        // run belongs to. If the run's own cell is an attribute, it is its own
                        // field start.
                        ixrinia.Communications.PresentationSpaceCell fieldStartCell = cell;
                        int fieldStartPos = pos * screen.PsCols + col;
                        while (fieldStartPos > 0 && !fieldStartCell.IsAttribute)
                        {
                            fieldStartPos -= 1;
                            fieldStartCell = screen.HostScreen.PS.Cell(fieldStartPos);
                        }

                        if (fieldStartPos < 0)
                        {
                            fieldStartCell = new ixrinia.Communications.PresentationSpaceCell();
                        }

                        FieldClass recognisedClass = identifyData.Class;
                        // unchecked((FieldClass)(-1)) stands for "not identified" and "mixed selection". It
                        // can never match a real category, so no menu item gets checked for it.
                        FieldClass identifiedClass = identifyData.IsIdentified ? identifyData.Class : unchecked((FieldClass)(-1));

                        // The first run sets the values, and each later run only compares against
                        // them. That is why the same first/else pattern repeats for every property
                        // below.
                        if (isFirst)
                        {
                            m_SelectedRecognisedClass = recognisedClass;
                            m_SelectedIdentifiedClass = identifiedClass;
                        }
                        else
                        {
                            if (recognisedClass != m_SelectedRecognisedClass)
                            {
                                m_SelectedRecognisedClass = unchecked((FieldClass)(-1));
                            }

                            // Like the recognised class, this compares identifiedClass, so an
                            // unidentified cell clears the identified class.
                            if (identifiedClass != m_SelectedIdentifiedClass)
                            {
                                m_SelectedIdentifiedClass = unchecked((FieldClass)(-1));
                            }
                        }

                        // One screen-ID cell anywhere in the selection is enough to set the flag.
                        if (identifyData.IsScreenID)
                        {
                            Properties.InternalScreenID = true;
                        }

                        // Type and UnicodeValue are checked for every character in the run, while
                        // the attribute properties below use only the run's last cell.
                        for (int index = col; index < col + repeatCount; index++)
                        {
                            offset = pos * screen.PsCols + index;
                            cell = screen.HostScreen.PS.Cell(offset);
                            char ch = cell.Character;

                            if (cell.IsAttribute)
                            {
                                update = "Attribute";
                                ch = ' ';
                            }
                            else if (ch == ixrinia.Utilities.DBCS.ShiftOutCharacter)
                            {
                                update = "SO Marker";
                                ch = ' ';
                            }
                            else if (ch == ixrinia.Utilities.DBCS.ShiftInCharacter)
                            {
                                update = "SI Marker";
                                ch = ' ';
                            }
                            else if (ixrinia.Utilities.DBCS.IsDBCSCharacter(screen.HostPage, ch))
                            {
                                update = "DBCS Character";
                                // Skips the trailing half of a double-byte character, matching the
                                // two-cell width used elsewhere.
                                index++;
                            }
                            else
                            {
                                update = "SBCS Character";
                            }

                            if (isFirst)
                            {
                                Properties.Type = update;
                            }
                            else
                            {
                                if (Properties.Type != update)
                                {
                                    Properties.Type = "";
                                }
                            }

                            // Shows the code as four hex digits: 'A' gives "0x0041". Attribute, SO
                            // and SI cells were set to a space above, so they show "0x0020".
                            update = "0x" + ((int)ch).ToString("X4");
                            if (isFirst)
                            {
                                Properties.UnicodeValue = update;
                            }
                            else
                            {
                                if (Properties.UnicodeValue != update)
                                {
                                    Properties.UnicodeValue = "";
                                }
                            }
                        }

                        // `cell` now holds the last cell read in the run loop, so the display
                        // attributes describe the run's last character.
                        update = cell.IsBlinking ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Blink = update;
                        }
                        else
                        {
                            if (Properties.Blink != update)
                            {
                                Properties.Blink = "";
                            }
                        }

                        update = cell.IsColumnSeparators ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.ColumnSeparator = update;
                        }
                        else
                        {
                            if (Properties.ColumnSeparator != update)
                            {
                                Properties.ColumnSeparator = "";
                            }
                        }

                        update = cell.IsDisplay ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Display = update;
                        }
                        else
                        {
                            if (Properties.Display != update)
                            {
                                Properties.Display = "";
                            }
                        }

                        update = cell.IsProtected ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Protected = update;
                        }
                        else
                        {
                            if (Properties.Protected != update)
                            {
                                Properties.Protected = "";
                            }
                        }

                        update = cell.IsReverseImage ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Reverse = update;
                        }
                        else
                        {
                            if (Properties.Reverse != update)
                            {
                                Properties.Reverse = "";
                            }
                        }

                        update = cell.IsUnderlined ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Underscore = update;
                        }
                        else
                        {
                            if (Properties.Underscore != update)
                            {
                                Properties.Underscore = "";
                            }
                        }

                        // Takes the foreground from the cell's colour and assumes a black
                        // background.
                        update = cell.Color.ToString();
                        string bg = "Black";

                        // Reverse image swaps them: the cell colour becomes the background and
                        // black the foreground.
                        if (cell.IsReverseImage)
                        {
                            bg = update;
                            update = "Black";
                        }

                        if (isFirst)
                        {
                            Properties.Foreground = update;
                            Properties.Background = bg;
                        }
                        else
                        {
                            if (Properties.Foreground != update)
                            {
                                Properties.Foreground = "";
                            }

                            if (Properties.Background != bg)
                            {
                                Properties.Background = "";
                            }
                        }

                        // A zero format word is the default when no field is found, so every flag
                        // below reads "No".
                        FieldFormatWord ffw = new FieldFormatWord(0);

                        // Looks up the field at the cell after its start attribute. An attribute
                        // at offset 100 means the field is found at 101.
                        Field field = screen.FindFieldByOffset(fieldStartPos + 1);
                        if (field != null)
                        {
                            ffw = field.FFW;
                        }

                        // "Yes" here means the format word has a nonzero CodeId.
                        update = ffw.CodeId != 0 ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.FieldFormatWord = update;
                        }
                        else
                        {
                            if (Properties.FieldFormatWord != update)
                            {
                                Properties.FieldFormatWord = "";
                            }
                        }

                        update = (ffw.IsAutoEnter) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.AutoEnter = update;
                        }
                        else
                        {
                            if (Properties.AutoEnter != update)
                            {
                                Properties.AutoEnter = "";
                            }
                        }

                        update = (ffw.IsBypass) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Bypass = update;
                        }
                        else
                        {
                            if (Properties.Bypass != update)
                            {
                                Properties.Bypass = "";
                            }
                        }

                        update = (ffw.IsDupEnable) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.DupEnable = update;
                        }
                        else
                        {
                            if (Properties.DupEnable != update)
                            {
                                Properties.DupEnable = "";
                            }
                        }

                        update = (ffw.IsFieldExitRequired) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.FieldExitRequired = update;
                        }
                        else
                        {
                            if (Properties.FieldExitRequired != update)
                            {
                                Properties.FieldExitRequired = "";
                            }
                        }

                        // Converts the shift/edit code into a display label; codes not listed fall
                        // to "Reserved".
                        switch (ffw.FieldShiftEdit)
                        {
                            case FieldShiftEditCodes.AlphabeticShift:
                                update = "Alphabetic shift";
                                break;

                            case FieldShiftEditCodes.AlphabeticOnly:
                                update = "Alphabetic only";
                                break;

                            case FieldShiftEditCodes.NumericShift:
                                update = "Numeric shift";
                                break;

                            case FieldShiftEditCodes.NumericOnly:
                                update = "Numeric data";
                                break;

                            case FieldShiftEditCodes.KatakanaShift:
                                update = "Katakana shift";
                                break;

                            case FieldShiftEditCodes.DigitsOnly:
                                update = "Digits only";
                                break;

                            case FieldShiftEditCodes.MagneticStripe:
                                update = "Mag stripe";
                                break;

                            case FieldShiftEditCodes.SignedNumeric:
                                update = "Signed numeric";
                                break;

                            default:
                                update = "Reserved";
                                break;
                        }


                        if (isFirst)
                        {
                            Properties.FieldShiftEdit = update;
                        }
                        else
                        {
                            if (Properties.FieldShiftEdit != update)
                            {
                                Properties.FieldShiftEdit = "";
                            }
                        }

                        update = (ffw.IsMandatoryEnter) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.MandatoryEnter = update;
                        }
                        else
                        {
                            if (Properties.MandatoryEnter != update)
                            {
                                Properties.MandatoryEnter = "";
                            }
                        }

                        update = (ffw.IsMonocase) ? "Yes" : "No";
                        if (isFirst)
                        {
                            Properties.Monocase = update;
                        }
                        else
                        {
                            if (Properties.Monocase != update)
                            {
                                Properties.Monocase = "";
                            }
                        }

                        // Only four right-adjust codes have labels; any other value also shows
                        // "Reserved".
                        switch (ffw.RightAdjustFill)
                        {
                            case RightAdjustFillCodes.None:
                                update = "None";
                                break;

                            case RightAdjustFillCodes.ZeroFill:
                                update = "Right adjust, zero fill";
                                break;

                            case RightAdjustFillCodes.BlankFill:
                                update = "Right adjust, blank fill";
                                break;

                            case RightAdjustFillCodes.MandatoryFill:
                                update = "Mandatory fill";
                                break;

                            default:
                                update = "Reserved";
                                break;
                        }

                        if (isFirst)
                        {
                            Properties.RightAdjustFill = update;
                        }
                        else
                        {
                            if (Properties.RightAdjustFill != update)
                            {
                                Properties.RightAdjustFill = "";
                            }
                        }

                        // Position and length are set only by the run that starts at a selection's
                        // left edge, so Length is the length of that first run, not of the whole
                        // selection.
                        if (col == selection.Left)
                        {
                            // Row and column are shown one-based: zero-based row 4 appears as "5".
                            update = (pos + 1).ToString();
                            if (isFirst)
                            {
                                Properties.Row = update;
                            }
                            else
                            {
                                if (Properties.Row != update)
                                {
                                    Properties.Row = "";
                                }
                            }

                            update = (col + 1).ToString();
                            if (isFirst)
                            {
                                Properties.Column = update;
                            }
                            else
                            {
                                if (Properties.Column != update)
                                {
                                    Properties.Column = "";
                                }
                            }

                            update = repeatCount.ToString();
                            if (isFirst)
                            {
                                Properties.Length = update;
                            }
                            else
                            {
                                if (Properties.Length != update)
                                {
                                    Properties.Length = "";
                                }
                            }
                        }

                        // Jumps col to the run's last cell; the loop's increment then moves it to
                        // the first cell after the run.
                        col = col + repeatCount - 1;

                        isFirst = false;
                    }
                }
            }

            // The mixed or unknown value, `(FieldClass)(-1)`, passes through this cast, so the
            // CategoryType enum gets the same numeric value.
            Properties.Category = (IdentifyProperties.CategoryType)m_SelectedRecognisedClass;

            // Turns off category sorting before the grid is given the instance.
            PropertiesGridViewModel.SortCategories = false;
            PropertiesGridViewModel.SetInstance(Properties);

            // The flag is cleared only at the end, so all writes in this method, including
            // Category, count as internal.
            m_UpdatingProperties = false;
        }

        /// <summary>
        /// Turns grid edits into map edits. Changing ScreenID applies it to the selection, and
        /// changing Category calls SetCategory, which may toggle the class off if it equals the
        /// current one.
        /// </summary>
        private void OnPropertiesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Ignores the notifications raised by UpdateProperties's own writes; without this
            // check, rebuilding the summary would rewrite the map.
            if (m_UpdatingProperties)
            {
                return;
            }

            // Both checks run independently, so a single notification can only match one of the
            // two names.
            if (args.PropertyName.Equals("ScreenID"))
            {
                SetScreenID(Properties.ScreenID);
            }

            if (args.PropertyName.Equals("Category"))
            {
                SetCategory((FieldClass)Properties.Category);
            }
        }

        #endregion

        #region IdentifySelection

        /// <summary>
        /// Raises change notification only when a different selection object is assigned.
        /// </summary>
        public IdentifySelection CurrentSelection
        {
            get
            {
                return m_CurrentSelection;
            }

            set
            {
                if (value != m_CurrentSelection)
                {
                    m_CurrentSelection = value;
                    OnPropertyChanged("CurrentSelection");
                }
            }
        }

        /// <summary>
        /// Created on first access and kept for the view model's lifetime, so views can keep
        /// observing the same collection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IdentifySelection> Selections
        {
            get
            {
                if (m_Selections == null)
                {
                    m_Selections = new System.Collections.ObjectModel.ObservableCollection<IdentifySelection>();
                }

                return m_Selections;
            }
        }

        /// <summary>
        /// Adds a rectangle and normalises the whole set. The merge may absorb the new selection
        /// into others, so CurrentSelection can refer to an object no longer in Selections.
        /// </summary>
        public void AddSelection(IdentifySelection selection)
        {
            CurrentSelection = selection;
            Selections.Add(selection);

            // Normalising must come first, because UpdateProperties and the commands assume the
            // split and merged rectangles it produces.
            NormalizeSelections();

            UpdateProperties();
            SetupMenuItems();
        }

        /// <summary>
        /// Pass false to skip the properties and menu refresh, for example when another refresh
        /// follows straight away.
        /// </summary>
        public void ClearSelections(bool updateProperties = true)
        {
            CurrentSelection = null;

            Selections.Clear();

            if (updateProperties)
            {
                UpdateProperties();
                SetupMenuItems();
            }
        }

        /// <summary>
        /// Rewrites Selections in place in four passes. It splits rectangles into rows and widens
        /// spans that cut a double-width character in half. Then it joins overlapping or touching
        /// spans on the same row, and finally stacks spans with equal Left and Right into taller
        /// rectangles.
        /// </summary>
        public void NormalizeSelections()
        {
            Screen screen = Screen;

            // Move lines to line by line
            for (int n = Selections.Count - 1; n >= 0; n--)
            {
                // Walks from the end, so rows appended by this pass are not visited again; they
                // are one row high anyway.
                IdentifySelection selection = Selections[n];

                // Peels off the bottom row on each pass. A rectangle with Top 2 and Height 3 adds
                // rows 4 and 3 and keeps row 2.
                while (selection.Height > 1)
                {
                    Rect newSelection = new Rect(selection.Left, selection.Bottom - 1, selection.Width, 1);
                    Selections.Add(new IdentifySelection(newSelection));

                    selection.Rect = new Rect(selection.Left, selection.Top, selection.Width, selection.Height - 1);
                }
            }

            // Extend double width to the left or right
            for (int n = 0; n < Selections.Count; n++)
            {
                IdentifySelection selection = Selections[n];

                // If the cell before Left holds a double-byte character, the selection starts on
                // its second half, so it is widened one cell to the left.
                if (selection.Left > 0)
                {
                    int offset = selection.Top * screen.PsCols + selection.Left;

                    if (offset > 0 && offset <= screen.HostScreen.PS.Length && DBCS.IsDBCSCharacter(screen.HostPage, screen.HostScreen.PS.Cell(offset - 1).Character))
                    {
                        selection.Rect = new Rect(selection.Left - 1, selection.Top, selection.Width + 1, selection.Height);
                    }
                }

                // If the selection's last cell holds a double-byte character, only its first half
                // is covered, so it is widened one cell to the right.
                int rightOffset = selection.Top * screen.PsCols + selection.Right;
                if (rightOffset > 0 && rightOffset <= screen.HostScreen.PS.Length && DBCS.IsDBCSCharacter(screen.HostPage, screen.HostScreen.PS.Cell(rightOffset - 1).Character))
                {
                    selection.Rect = new Rect(selection.Left, selection.Top, selection.Width + 1, selection.Height);
                }
            }

            // Combine selections vertically
            for (int n = 0; n < Selections.Count; n++)
            {
                // This pass joins spans on the same row that overlap or touch: [5,10) and [10,15)
                // become [5,15). Despite the section label, it merges along the row.
                bool changed = false;
                IdentifySelection source = Selections[n];

                for (int i = 0; i < Selections.Count; i++)
                {
                    if (n == i)
                    {
                        continue;
                    }

                    IdentifySelection target = Selections[i];

                    if (source.Top == target.Top && source.Bottom == target.Bottom && source.Left <= target.Left && source.Right >= target.Left)
                    {
                        changed = true;
                        source.Rect = new Rect(source.Left, source.Top, Math.Max(source.Right, target.Right) - source.Left, source.Height);
                        Selections.Remove(target);
                        break;
                    }
                }

                if (changed)
                {
                    // After a merge the list has changed, so the scan restarts from index 0 (n
                    // becomes -1 and is then incremented) until no pair joins.
                    n = -1;
                }
            }

            // Combine selections horizontally
            for (int n = 0; n < Selections.Count; n++)
            {
                // This pass stacks spans with the same Left and Right whose rows overlap or touch,
                // so the result can again be taller than one row.
                bool changed = false;
                IdentifySelection source = Selections[n];

                for (int i = 0; i < Selections.Count; i++)
                {
                    if (n == i)
                    {
                        continue;
                    }

                    IdentifySelection target = Selections[i];

                    if (source.Left == target.Left && source.Right == target.Right && source.Top <= target.Top && source.Bottom >= target.Top)
                    {
                        changed = true;
                        source.Rect = new Rect(source.Left, source.Top, source.Width, Math.Max(source.Bottom, target.Bottom) - source.Top);
                        Selections.Remove(target);
                        break;
                    }
                }

                if (changed)
                {
                    // Restarts the same way as the row pass, so chains of three or more rows
                    // collapse into one rectangle.
                    n = -1;
                }
            }
        }

        /// <summary>
        /// StartRow and EndRow are zero-based and inclusive; a single-row change has them equal.
        /// </summary>
        public class VisualsChangedEventArgs : EventArgs
        {
            public int StartRow
            {
                get;
                private set;
            }

            public int EndRow
            {
                get;
                private set;
            }

            public VisualsChangedEventArgs(int startRow, int endRow)
            {
                StartRow = startRow;
                EndRow = endRow;
            }
        }
        #endregion

        #region Screen grouping

        /// <summary>
        /// The setter raises GroupingChanged on any change, so the view can highlight the group.
        /// SetGrouping can therefore raise that event twice in one call.
        /// </summary>
        public int SelectedGroup
        {
            get
            {
                return m_SelectedGroup;
            }

            set
            {
                if (value != m_SelectedGroup)
                {
                    m_SelectedGroup = value;
                    OnPropertyChanged("SelectedGroup");

                    InvalidateGrouping();
                }
            }
        }

        #endregion

    }
}
