/*
 * Builds the tree of menu item view models for the developer window's main menu and offers
 * operations that change that tree at run time. Each top-level menu is created on the first read
 * of its property from nested object initializers and is then cached in a field, so every later
 * read returns the same object. The frame passed to the constructor supplies the toolbar toggle
 * items, the help and about captions and the IsInsightsOnly switch. That switch decides both the
 * Help menu's contents and which top-level menus MainMenu holds. MainMenu is the root list that
 * the top-level insert and remove methods and FindMenuItem work on, while the append, insert and
 * remove helpers take any parent item and change its Children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ixrinia.Utilities.UI;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    /// <summary>
    /// Until a menu property is first read, the only objects that exist are the frame reference and
    /// the five Run/Debug objects created by field initializers. FileMenu, EditMenu,
    /// BrowserPreviewMenu, DebugMenu and ToolsMenu never touch Frame, but ViewMenu, HelpMenu and
    /// MainMenu read it when they are first built.
    /// </summary>
    public class DeveloperMenusViewModel : IDeveloperMenusViewModel
    {
        /// <summary>
        /// Set only by the constructor and never replaced. The constructor does no null check, so a
        /// null frame shows up as a NullReferenceException the first time ViewMenu, HelpMenu or
        /// MainMenu is built, not when this object is created.
        /// </summary>
        private IDeveloperFrameViewModel Frame { get; set; }

        /// <summary>
        /// Only stores the frame. Its members are read later, when the menus that need them are
        /// built, so the frame's state at that moment decides their contents.
        /// </summary>
        public DeveloperMenusViewModel(IDeveloperFrameViewModel frame)
        {
            Frame = frame;
        }

        /// <summary>
        /// Cache for FileMenu. It stays null until the first get and holds the same tree
        /// afterwards.
        /// </summary>
        private IMenuItemViewModel m_FileMenu;
        public IMenuItemViewModel FileMenu
        {
            // Every caption is copied from UIStrings into Text when the tree is built, so a later
            // change in UIStrings does not reach an already built menu.
            get
            {
                // The null check makes the build happen once. After that, the cached tree is
                // returned and any children added or removed through the helper methods below stay
                // in it.
                if (m_FileMenu == null)
                {
                    // The top-level Name "fileMenu" is what FindMenuItem compares its first
                    // argument with. The Name values of the nested items are the keys passed on to
                    // Find for the later steps of a path.
                    m_FileMenu = new MenuItemViewModel
                    {
                        Name = "fileMenu",
                        Text = UIStrings.MenuFile,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            new MenuItemViewModel
                            {
                                // This submenu sets no Command and carries its entries as
                                // Children. SeparatorViewModel entries split those entries into
                                // groups: solution, forms, macro and script, and app graph.
                                Name = "miNew",
                                Text = UIStrings.MenuNew,
                                IconSource = "{lookNewImage}",
                                Children = new ObservableCollection<IMenuItemViewModel>
                                {
                                    new MenuItemViewModel
                                    {
                                        // IconSource is given a braced string here. A few items
                                        // further down use a component resource path instead, so
                                        // whatever reads IconSource receives both forms from this
                                        // class.
                                        Name = "miNewSolution",
                                        Text = UIStrings.MenuNewSolution,
                                        Command = DeveloperCommands.NewSolution,
                                        IconSource = "{lookNewSolutionImage}"
                                    },
                                    new SeparatorViewModel
                                    {
                                        Name = "miNewSep1"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewHostForm",
                                        Text = UIStrings.MenuNewHostForm,
                                        Command = DeveloperCommands.NewHostForm,
                                        IconSource = "{lookGeneratedFormImage}"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewAddedForm",
                                        Text = UIStrings.MenuNewAddedForm,
                                        Command = DeveloperCommands.NewAddedForm,
                                        IconSource = "{lookAddedFormImage}"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewMasterForm",
                                        Text = UIStrings.MenuNewMasterForm,
                                        Command = DeveloperCommands.NewMasterForm,
                                        IconSource = "{lookMasterFormImage}"
                                    },
                                    new SeparatorViewModel
                                    {
                                        Name = "miNewSep2"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewMacro",
                                        Text = UIStrings.MenuNewMacro,
                                        Command = DeveloperCommands.NewMacro,
                                        IconSource = "{lookMacroImage}"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewScript",
                                        Text = UIStrings.MenuNewScript,
                                        Command = DeveloperCommands.NewScript,
                                        IconSource = "{lookScriptImage}"
                                    },
                                    new SeparatorViewModel
                                    {
                                        Name = "miNewSep3"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miNewAppGraph",
                                        Text = UIStrings.MenuNewAppGraph,
                                        Command = DeveloperCommands.NewAppGraph,
                                        IconSource = "{lookAppGraphImage}"
                                    }
                                }
                            },
                            new MenuItemViewModel
                            {
                                Name = "miOpenSolution",
                                Text = UIStrings.MenuOpenSolution,
                                Command = ApplicationCommands.Open,
                                IconSource = "{lookOpenSolutionImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miOpenAppGraph",
                                Text = UIStrings.MenuOpenAppGraph,
                                Command = DeveloperCommands.OpenAppGraph,
                                IconSource = "{lookOpenImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miFileSep2"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miClose",
                                Text = UIStrings.MenuClose,
                                Command = ApplicationCommands.Close
                            },
                            new MenuItemViewModel
                            {
                                Name = "miCloseSolution",
                                Text = UIStrings.MenuCloseSolution,
                                Command = DeveloperCommands.CloseSolution,
                                IconSource = "{lookCloseSolutionImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miFileSep3"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miSave",
                                Text = UIStrings.MenuSave,
                                Command = ApplicationCommands.Save,
                                IconSource = "{lookSaveImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miSaveAs",
                                Text = UIStrings.MenuSaveAs,
                                Command = ApplicationCommands.SaveAs,
                                IconSource = "{lookSaveAsImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miSaveAll",
                                Text = UIStrings.MenuSaveAll,
                                Command = DeveloperCommands.SaveAll,
                                IconSource = "{lookSaveAllImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miFileSep4"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miDeleteRepositoryItem",
                                Text = UIStrings.MenuDeleteItem,
                                Command = DeveloperCommands.DeleteRepositoryItem,
                                IconSource = "{lookDeleteImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miFileSep6"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miRecentSolutions",
                                Text = UIStrings.MenuRecentSolutions,
                                Command = DeveloperCommands.ShowRecentSolutions,
                                Children = new ObservableCollection<IMenuItemViewModel>
                                {
                                    new MenuItemViewModel
                                    {
                                        // Ten entries, miRecentSolution0 to miRecentSolution9, all
                                        // start hidden with no Text and share the OpenMRUSolution
                                        // command. Nothing in this class fills in their Text or
                                        // shows them, and their parent, miRecentSolutions, carries
                                        // its own ShowRecentSolutions command besides these
                                        // Children. The indexed Name values are what a name lookup
                                        // uses to reach one slot, for example the path "fileMenu",
                                        // "miRecentSolutions", "miRecentSolution3" passed to
                                        // FindMenuItem.
                                        Name = "miRecentSolution0",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution1",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution2",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution3",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution4",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution5",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution6",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution7",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution8",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miRecentSolution9",
                                        Command = DeveloperCommands.OpenMRUSolution,
                                        IconSource = "{lookIniFileImage}",
                                        IsVisible = false
                                    },
                                }
                            },
                            new SeparatorViewModel
                            {
                                Name = "miFileSep7"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miExit",
                                Text = UIStrings.MenuExit,
                                Command = DeveloperCommands.Exit,
                                IconSource = "{lookExitImage}"
                            }
                        }

                    };
                }
                // This returns the cached instance. When MainMenu is built it reads this property
                // too, so FileMenu and the first entry of MainMenu are the same object.
                return m_FileMenu;
            }
        }

        /// <summary>
        /// Cache for EditMenu, built on first read like the others.
        /// </summary>
        private IMenuItemViewModel m_EditMenu;
        public IMenuItemViewModel EditMenu
        {
            get
            {
                // Seven of the eight commands here are WPF's built-in ApplicationCommands: Undo,
                // Redo, Cut, Copy, Paste, Delete and SelectAll. Only FindAll comes from
                // DeveloperCommands.
                if (m_EditMenu == null)
                {
                    m_EditMenu = new MenuItemViewModel
                    {
                        Name = "editMenu",
                        Text = UIStrings.MenuEdit,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            new MenuItemViewModel
                            {
                                // miDelete uses the same icon string as the File menu's
                                // miDeleteRepositoryItem, but it is bound to a different command.
                                Name = "miUndo",
                                Text = UIStrings.MenuUndo,
                                Command = ApplicationCommands.Undo,
                                IconSource = "{lookUndoImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miRedo",
                                Text = UIStrings.MenuRedo,
                                Command = ApplicationCommands.Redo,
                                IconSource = "{lookRedoImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miEditSep1"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miCut",
                                Text = UIStrings.MenuCut,
                                Command = ApplicationCommands.Cut,
                                IconSource = "{lookCutImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miCopy",
                                Text = UIStrings.MenuCopy,
                                Command = ApplicationCommands.Copy,
                                IconSource = "{lookCopyImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miPaste",
                                Text = UIStrings.MenuPaste,
                                Command = ApplicationCommands.Paste,
                                IconSource = "{lookPasteImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miDelete",
                                Text = UIStrings.MenuDelete,
                                Command = ApplicationCommands.Delete,
                                IconSource = "{lookDeleteImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miSelectAll",
                                Text = UIStrings.MenuSelectAll,
                                Command = ApplicationCommands.SelectAll
                            },
                            new SeparatorViewModel
                            {
                                Name = "miEditSep2"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miFindAll",
                                Text = UIStrings.MenuFindAll,
                                Command = DeveloperCommands.FindAll,
                                IconSource = "{lookFindAllImage}"
                            }
                        }
                    };
                }
                // If Frame.IsInsightsOnly was true when MainMenu was built, this menu is not part
                // of MainMenu. Reading this property still builds and caches it, but it stays
                // detached from the main menu.
                return m_EditMenu;
            }
        }

        /// <summary>
        /// This backing field is public. A value stored here before the first read of
        /// BrowserPreviewMenu or ViewMenu is what both of them use, and assigning it after ViewMenu
        /// is built does not change what ViewMenu already holds.
        /// </summary>
        public IMenuItemViewModel m_BrowserPreviewMenu;
        public IMenuItemViewModel BrowserPreviewMenu
        {
            get
            {
                // The same lazy pattern as the other menus. ViewMenu reads this property, so the
                // submenu is usually built as a side effect of building ViewMenu.
                if (m_BrowserPreviewMenu == null)
                {
                    // This object is placed into ViewMenu's Children by reference, so changes made
                    // through BrowserPreviewMenu show up inside the View menu.
                    m_BrowserPreviewMenu = new MenuItemViewModel
                    {
                        Name = "browserPreviewMenu",
                        Text = UIStrings.MenuBrowserPreview,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            new MenuItemViewModel
                            {
                                // The smart frame and mobile entries are split by a separator. The
                                // mobile entry takes an icon string that differs from its
                                // command's name.
                                Name = "miSmartFrame",
                                Text = UIStrings.MenuSmartframe,
                                Command = DeveloperCommands.SmartFramePreview,
                                IconSource = "{lookSmartFrameImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miBrowserPreviewSep1"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miMobilePreview",
                                Text = UIStrings.MenuMobile,
                                Command = DeveloperCommands.MobilePreview,
                                IconSource = "{lookQRCodeImage}"
                            }

                        }
                    };
                }
                // Returns the cached submenu, or the object assigned to the public field
                // beforehand.
                return m_BrowserPreviewMenu;
            }
        }

        /// <summary>
        /// This is also a public backing field. It stays null until the first read unless it is
        /// assigned directly.
        /// </summary>
        public IMenuItemViewModel m_EnableWpfClientMenuItem;
        public IMenuItemViewModel EnableWpfClientMenuItem
        {
            get
            {
                // The null-coalescing assignment builds the item only while the field is null,
                // then stores it and returns the same object. Unlike the other items it sets no
                // Name and no IconSource, so a name lookup has no name string to match it by, and
                // callers should go through this property.
                return m_EnableWpfClientMenuItem ?? (m_EnableWpfClientMenuItem = new MenuItemViewModel
                {
                    Text = UIStrings.MenuEnableWpfClient,
                    Command = DeveloperCommands.EnableWpfClient
                });
            }
        }

        /// <summary>
        /// Cache for ViewMenu. The first read also builds BrowserPreviewMenu and
        /// EnableWpfClientMenuItem if they are not cached yet.
        /// </summary>
        private IMenuItemViewModel m_ViewMenu;
        public IMenuItemViewModel ViewMenu
        {
            get
            {
                // The first build reads six toggle items from Frame.ToolBars, so Frame.ToolBars
                // must be non-null at that moment. If it is null, the initializer throws before
                // the assignment, m_ViewMenu stays null and the next read tries again, while
                // BrowserPreviewMenu keeps whatever was already cached.
                if (m_ViewMenu == null)
                {
                    // The toolBarMenu submenu does not create its six children. It takes them from
                    // Frame.ToolBars, so they are the same objects the frame exposes, and a change
                    // to one of them is seen in both places.
                    m_ViewMenu = new MenuItemViewModel
                    {
                        Name = "viewMenu",
                        Text = UIStrings.MenuView,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            BrowserPreviewMenu,
                            new SeparatorViewModel
                            {
                                Name = "miViewSep1"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miShowStartPage",
                                Text = UIStrings.MenuStartPage,
                                Command = DeveloperCommands.ShowStartPage,
                                IconSource = "{lookShowStartPageImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miViewSep2"
                            },
                            new MenuItemViewModel
                            {
                                Name = "toolBarMenu",
                                Text = UIStrings.MenuToolBars,
                                Children = new ObservableCollection<IMenuItemViewModel>
                                {
                                    Frame.ToolBars.ShowMacroEditorToolBarMenuItem,
                                    Frame.ToolBars.ShowDebuggingToolBarMenuItem,
                                    Frame.ToolBars.ShowBrowserPreviewToolBarMenuItem,
                                    Frame.ToolBars.ShowAlignToolBarMenuItem,
                                    Frame.ToolBars.ShowSpacingToolBarMenuItem,
                                    Frame.ToolBars.ShowOrderToolBarMenuItem
                                }
                            },
                            new SeparatorViewModel
                            {
                                Name = "miViewSep3"
                            },
                            EnableWpfClientMenuItem
                        }
                    };
                }
                // Returns the cached View menu, whose first entry is the shared BrowserPreviewMenu
                // object and whose last entry is the shared EnableWpfClientMenuItem.
                return m_ViewMenu;
            }
        }

        /// <summary>
        /// The Run and Debug items and the separator are created by field initializers when this
        /// view model is constructed, not lazily. Their properties therefore return real objects
        /// before DebugMenu exists, and DebugMenu later adds these very objects to its Children.
        /// </summary>
        private IMenuItemViewModel m_RunSolutionMenuItem = new MenuItemViewModel
        {
            Name = "miRunSolution",
            Text = UIStrings.MenuRunSolution,
            Command = DebuggerCommands.RunSolution,
            IconSource = "{lookRunImage}"
        };
        /// <summary>
        /// Gives callers the same instance that DebugMenu holds, so changes made to it here appear
        /// in that menu.
        /// </summary>
        public IMenuItemViewModel RunSolutionMenuItem
        {
            get
            {
                return m_RunSolutionMenuItem;
            }
        }

        private IMenuItemViewModel m_DebugSolutionMenuItem = new MenuItemViewModel
        {
            Name = "miDebugSolution",
            Text = UIStrings.MenuDebugSolution,
            Command = DebuggerCommands.DebugSolution,
            IconSource = "{lookStartImage}"
        };
        public IMenuItemViewModel DebugSolutionMenuItem
        {
            get
            {
                return m_DebugSolutionMenuItem;
            }
        }

        /// <summary>
        /// A separator with no Name that starts hidden, just like the two runnable items after it.
        /// It sits between the solution entries and the runnable entries in DebugMenu. Because the
        /// object is shared, setting its IsVisible through this property affects the menu directly.
        /// </summary>
        private IMenuItemViewModel m_RunRunnableSeperator = new SeparatorViewModel
        {
            IsVisible = false
        };
        public IMenuItemViewModel RunRunnableSeperator
        {
            get
            {
                return m_RunRunnableSeperator;
            }
        }

        /// <summary>
        /// This item starts hidden. Its visibility is left at false in this class and can be
        /// changed through RunRunnableMenuItem.
        /// </summary>
        private IMenuItemViewModel m_RunRunnableMenuItem = new MenuItemViewModel
        {
            Name = "miRunRunnable",
            Text = UIStrings.MenuRunRunnable,
            IsVisible = false,
            Command = DebuggerCommands.RunRunnable,
            IconSource = "{lookRunMacroImage}"
        };
        public IMenuItemViewModel RunRunnableMenuItem
        {
            get
            {
                return m_RunRunnableMenuItem;
            }
        }

        /// <summary>
        /// This item also starts hidden, like RunRunnableMenuItem, and the same sharing applies.
        /// </summary>
        private IMenuItemViewModel m_DebugRunnableMenuItem = new MenuItemViewModel
        {
            Name = "miDebugRunnable",
            Text = UIStrings.MenuDebugRunnable,
            IsVisible = false,
            Command = DebuggerCommands.DebugRunnable,
            IconSource = "{lookStartMacroImage}"
        };
        public IMenuItemViewModel DebugRunnableMenuItem
        {
            get
            {
                return m_DebugRunnableMenuItem;
            }
        }

        /// <summary>
        /// Cache for DebugMenu. Building it reads the five shared objects above rather than
        /// creating new ones.
        /// </summary>
        private IMenuItemViewModel m_DebugMenu;
        public IMenuItemViewModel DebugMenu
        {
            get
            {
                // The children come in a fixed order: the five shared run/debug objects, then
                // break and stop, the stepping group, the breakpoint group and show-next-action,
                // with the groups split by separators. The run-to-cursor entry is bound to
                // StepToCursor and takes its icon from a component resource path instead of a
                // braced string.
                if (m_DebugMenu == null)
                {
                    m_DebugMenu = new MenuItemViewModel
                    {
                        Name = "debugMenu",
                        Text = UIStrings.MenuDebug,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            RunSolutionMenuItem,
                            DebugSolutionMenuItem,
                            RunRunnableSeperator,
                            RunRunnableMenuItem,
                            DebugRunnableMenuItem,
                            new SeparatorViewModel
                            {
                                Name = "miDebugSep1"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miBreak",
                                Text = UIStrings.MenuBreak,
                                Command = DebuggerCommands.BreakDebugging,
                                IconSource = "{lookBreakImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miStop",
                                Text = UIStrings.MenuStop,
                                Command = DebuggerCommands.StopDebugging,
                                IconSource = "{lookStopImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miDebugSep2"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miStepInto",
                                Text = UIStrings.MenuStepInto,
                                Command = DebuggerCommands.StepInto,
                                IconSource = "{lookStepIntoImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miStepOver",
                                Text = UIStrings.MenuStepOver,
                                Command = DebuggerCommands.StepOver,
                                IconSource = "{lookStepOverImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miStepOut",
                                Text = UIStrings.MenuStepOut,
                                Command = DebuggerCommands.StepOut,
                                IconSource = "{lookStepOutImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miRunToCursor",
                                Text = UIStrings.MenuRunToCursor,
                                Command = DebuggerCommands.StepToCursor,
                                IconSource = "/ixrinia.IDE.Resources;Component/Graphics/MacroEditor/StepToCursor.png"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miDebugSep3"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miToggleBreakPoint",
                                Text = UIStrings.MenuToggleBreakpoint,
                                Command = DebuggerCommands.ToggleBreakPoint,
                                IconSource = "{lookToggleBreakPointImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miClearAllBreakPoints",
                                Text = UIStrings.MenuClearAllBreakpoints,
                                Command = DebuggerCommands.ClearAllBreakPoints,
                                IconSource = "{lookClearBreakPointsImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miDebugSep4"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miShowNextAction",
                                Text = UIStrings.MenuShowNextAction,
                                Command = DebuggerCommands.ShowNextAction,
                                IconSource = "{lookShowNextActionImage}"
                            }
                        }
                    };
                }
                // Returns the cached Debug menu, which holds the same Run/Debug objects exposed by
                // the properties above.
                return m_DebugMenu;
            }
        }

        /// <summary>
        /// Cache for ToolsMenu, built on first read and left out of MainMenu in insights-only mode.
        /// </summary>
        private IMenuItemViewModel m_ToolsMenu;
        public IMenuItemViewModel ToolsMenu
        {
            get
            {
                // miRepository and miVerifyForms are the only entries here without an IconSource.
                // miExpBuilder uses a component resource path for its icon, like the run-to-cursor
                // entry in DebugMenu.
                if (m_ToolsMenu == null)
                {
                    m_ToolsMenu = new MenuItemViewModel
                    {
                        Name = "toolsMenu",
                        Text = UIStrings.MenuTools,
                        Children = new ObservableCollection<IMenuItemViewModel>
                        {
                            new MenuItemViewModel
                            {
                                // The description tools come first. miWebDescription is bound to
                                // the WSDL command from DeveloperCommands.
                                Name = "miDatabaseDescription",
                                Text = UIStrings.MenuDatabaseDescription,
                                Command = DeveloperCommands.DatabaseDescription,
                                IconSource = "{lookDatabaseDescriptionImage}"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miWebDescription",
                                Text = UIStrings.MenuWebServicesDescription,
                                Command = DeveloperCommands.WSDL,
                                IconSource = "{lookWebServiceDescriptionImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miToolsSep3"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miRepository",
                                Text = UIStrings.MenuRepository,
                                Children = new ObservableCollection<IMenuItemViewModel>
                                {
                                    new MenuItemViewModel
                                    {
                                        // The Repository submenu sets no Command of its own and
                                        // groups merge, export and import as its Children.
                                        Name = "miMergeRepository",
                                        Text = UIStrings.MenuMergeRepository,
                                        Command = DeveloperCommands.MergeRepository,
                                        IconSource = "{lookMergeImage}"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miExportRepository",
                                        Text = UIStrings.MenuExportRepository,
                                        Command = DeveloperCommands.ExportRepository,
                                        IconSource = "{lookExportImage}"
                                    },
                                    new MenuItemViewModel
                                    {
                                        Name = "miImportRepository",
                                        Text = UIStrings.MenuImportRepository,
                                        Command = DeveloperCommands.ImportRepository,
                                        IconSource = "{lookImportImage}"
                                    }
                                }
                            },
                            new SeparatorViewModel
                            {
                                Name = "miToolsSep4"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miDeploymentWizard",
                                Text = UIStrings.MenuDeploymentWizard,
                                Command = DeveloperCommands.DeploymentWizard,
                                IconSource = "{lookDeploymentImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miToolsSep5"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miVerifyForms",
                                Text = UIStrings.MenuVerifyForms,
                                Command = DeveloperCommands.VerifyForms
                            },
                            new MenuItemViewModel
                            {
                                Name = "miVerifyCompatibility",
                                Text = UIStrings.MenuVerifyCompatibility,
                                Command = DeveloperCommands.VerifyCompatibility,
                                IconSource = "{lookCompatibilityImage}"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miToolsSep6"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miExpBuilder",
                                Text = UIStrings.MenuExpressionBuilder,
                                Command = DeveloperCommands.ExpressionBuilder,
                                IconSource = "/ixrinia.IDE.Resources;Component/Graphics/ToolBar/ExpressionBuilder.png"
                            },
                            new SeparatorViewModel
                            {
                                Name = "miToolsSep7"
                            },
                            new MenuItemViewModel
                            {
                                Name = "miOptions",
                                Text = UIStrings.MenuOptions,
                                Command = DeveloperCommands.Options,
                                IconSource = "{lookOptionsImage}"
                            }
                        }
                     }; 
                }
                // Returns the cached Tools menu.
                return m_ToolsMenu;
            }
        }

        /// <summary>
        /// Cache for HelpMenu. Which of the two variants it holds is fixed by the first read.
        /// </summary>
        private IMenuItemViewModel m_HelpMenu;
        public IMenuItemViewModel HelpMenu
        {
            get
            {
                // Frame.IsInsightsOnly is read only during this first build. If it changes later,
                // the cached menu is not rebuilt.
                if (m_HelpMenu == null)
                {
                    // Reading Frame here means a null frame throws on the first read of HelpMenu,
                    // and MainMenu reads HelpMenu in both of its modes.
                    if(Frame.IsInsightsOnly)
                    {
                         // The insights-only variant holds a single About entry. Its caption is
                         // copied from Frame.AboutTitle at build time, so a later change to
                         // AboutTitle is not reflected.
                         m_HelpMenu = new MenuItemViewModel
                         {
                            Name = "helpMenu",
                            Text = UIStrings.MenuHelp,
                            Children = new ObservableCollection<IMenuItemViewModel>
                            {
                                new MenuItemViewModel
                                {
                                    // The full variant uses the same Name, miAbout, so code that
                                    // addresses the About entry by name does not depend on the
                                    // mode.
                                    Name = "miAbout",
                                    Text = Frame.AboutTitle,
                                    Command = DeveloperCommands.AboutDeveloper
                                }
                            }
                        };
                    }
                    else
                    {
                         // The full variant holds help, what's new, getting started, a Hints
                         // submenu, update, support and license entries, and About.
                         // miCheckForUpdates and miLicense both pass CommandParameter false to
                         // their commands, while no other item in this class sets a
                         // CommandParameter.
                         m_HelpMenu = new MenuItemViewModel
                         {
                            Name = "helpMenu",
                            Text = UIStrings.MenuHelp,
                            Children = new ObservableCollection<IMenuItemViewModel>
                            {
                                new MenuItemViewModel
                                {
                                    // Like the About caption, this caption comes from the frame
                                    // (HelpTitle) and not from UIStrings. It is copied when the
                                    // menu is built.
                                    Name = "miHelp",
                                    Text = Frame.HelpTitle,
                                    Command = ApplicationCommands.Help,
                                    IconSource = "{lookHelpImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miWhatsNew",
                                    Text = UIStrings.MenuWhatsNew,
                                    Command = DeveloperCommands.WhatsNew
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miGettingStarted",
                                    Text = UIStrings.MenuGettingStarted,
                                    Command = DeveloperCommands.GettingStartedGuide
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miHints",
                                    Text = UIStrings.MenuHints,
                                    IconSource = "{lookHintImage}",
                                    Children = new ObservableCollection<IMenuItemViewModel>
                                    {
                                        new MenuItemViewModel
                                        {
                                            // miEnableHints is the only item in this class marked
                                            // IsCheckable. Its checked state is not set here.
                                            Name = "miEnableHints",
                                            Text = UIStrings.MenuHintsEnabled,
                                            IsCheckable = true,
                                            Command = DeveloperCommands.EnableHints,
                                        },
                                        new MenuItemViewModel
                                        {
                                            Name = "miReset",
                                            Text = UIStrings.MenuHintsReset,
                                            Command = DeveloperCommands.ResetHints,
                                        }
                                    }
                                },
                                new SeparatorViewModel
                                {
                                    Name = "miHelpSep1"
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miCheckForUpdates",
                                    Text = UIStrings.MenuCheckForUpdates,
                                    Command = DeveloperCommands.CheckForUpdates,
                                    CommandParameter = false,
                                    IconSource = "{lookUpdatesImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miSupport",
                                    Text = UIStrings.MenuSupport,
                                    Command = DeveloperCommands.Support,
                                    IconSource = "{lookSupportImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miLicense",
                                    Text = UIStrings.MenuLicense,
                                    Command = DeveloperCommands.License,
                                    CommandParameter = false,
                                    IconSource = "{lookLicenseImage}"
                                },
                                new SeparatorViewModel
                                {
                                    Name = "miHelpSep3"
                                },
                                new MenuItemViewModel
                                {
                                    Name = "miAbout",
                                    Text = Frame.AboutTitle,
                                    Command = DeveloperCommands.AboutDeveloper
                                }
                            }
                        };
                    }
                }
                // Returns the variant built on first read. In insights-only mode this is the
                // one-entry menu.
                return m_HelpMenu;
            }
        }

        /// <summary>
        /// This explicit interface member returns the same list as the public MainMenu, typed as
        /// IEnumerable for interface callers. The class itself exposes it as IList so that the
        /// methods below can insert and remove entries.
        /// </summary>
        IEnumerable<IMenuItemViewModel> IDeveloperMenusViewModel.MainMenu
        {
            get { return MainMenu; }
        }

        /// <summary>
        /// ObservableCollection raises CollectionChanged on Insert, Add and Remove, so the changes
        /// made by the methods below are reported to anything bound to this list.
        /// </summary>
        private ObservableCollection<IMenuItemViewModel> m_MainMenu;
        public IList<IMenuItemViewModel> MainMenu
        {
            get
            {
                // The list is built once. Building it runs the getters of each menu it includes,
                // so one read of MainMenu can trigger the first build of every top-level menu.
                if (m_MainMenu == null)
                {
                    // IsInsightsOnly is read here and again in HelpMenu's first build. Both reads
                    // happen during this build if HelpMenu was not read earlier.
                    if(Frame.IsInsightsOnly)
                    {
                        // In insights-only mode only FileMenu and HelpMenu are built here. The
                        // other four menus and Frame.ToolBars are not touched, so ViewMenu's
                        // toolbar precondition does not apply.
                        m_MainMenu = new ObservableCollection<IMenuItemViewModel> { FileMenu, HelpMenu };
                    }
                    else
                    {
                        // The full layout has File, Edit, View, Debug, Tools and Help at indexes 0
                        // to 5. These indexes are the positions InsertTopLevelMenu counts from.
                        m_MainMenu = new ObservableCollection<IMenuItemViewModel> { FileMenu, EditMenu, ViewMenu, DebugMenu, ToolsMenu, HelpMenu };
                    }
                }
                // Returns the one shared list, so every caller and both MainMenu properties see
                // the same changes.
                return m_MainMenu;
            }
        }

        /// <summary>
        /// Places item directly after insertAfter in MainMenu. Reading MainMenu here builds it if
        /// it does not exist yet.
        /// </summary>
        public void InsertTopLevelMenu(IMenuItemViewModel insertAfter, IMenuItemViewModel item)
        {
            // IndexOf returns the first equal entry, or -1 when insertAfter is not in the list.
            var i = MainMenu.IndexOf(insertAfter);
            // A missing anchor throws a plain System.Exception with the message "Menu not found"
            // and leaves the list unchanged.
            if (i < 0){
                throw new System.Exception("Menu not found");
            }

            // Worked example: in full mode with insertAfter = ViewMenu, i is 2, so item lands at
            // index 3 and DebugMenu moves to 4. Unlike InsertMenuItem, no presence check is made,
            // so an item that is already in the list gets a second entry.
            MainMenu.Insert(i + 1, item);
        }

        /// <summary>
        /// Removes a top-level menu if it is there. An absent item is a silent no-op, not an error.
        /// </summary>
        public void RemoveTopLevelMenu(IMenuItemViewModel item)
        {
            if (MainMenu.Contains(item))
            {
                // Remove drops only the first equal entry. If the same item was inserted twice,
                // one copy stays.
                MainMenu.Remove(item);
            }
        }

        /// <summary>
        /// Adds item at the end of parent.Children. parent and its Children must be non-null, or
        /// the presence check throws before anything changes.
        /// </summary>
        public void AppendMenuItem(IMenuItemViewModel parent, IMenuItemViewModel item)
        {
            // If an equal item is already present, nothing happens, so calling this twice with the
            // same item leaves a single entry.
            if (!parent.Children.Contains(item))
            {
                parent.Children.Add(item);
            }
        }

        /// <summary>
        /// Appends the items in their enumeration order, each through AppendMenuItem, so each item
        /// gets that method's presence check.
        /// </summary>
        public void AppendMenuItems(IMenuItemViewModel parent, IEnumerable<IMenuItemViewModel> items)
        {
            foreach (var item in items)
            {
                // Repeats within items are skipped as well: when the second copy is checked, the
                // first copy is already in Children.
                AppendMenuItem(parent, item);
            }
        }

        /// <summary>
        /// Inserts item directly after insertAfter among parent's Children, unless it is already
        /// there.
        /// </summary>
        public void InsertMenuItem(IMenuItemViewModel parent, IMenuItemViewModel insertAfter, IMenuItemViewModel item)
        {
            // The anchor is looked up before the duplicate check. A missing anchor therefore
            // throws even when item is already present.
            var i = parent.Children.IndexOf(insertAfter);
            if (i < 0){
                throw new System.Exception("Menu not found");
            }

            // Worked example: with Children [A, B], insertAfter A and item X, i is 0, and X goes
            // to index 1, giving [A, X, B]. If X is already present, nothing changes.
            if (!parent.Children.Contains(item))
            {
                parent.Children.Insert(i + 1, item);
            }
        }

        /// <summary>
        /// Inserts the items as a block directly after insertAfter and keeps their order. The
        /// anchor's index is captured once and stays valid, because every insertion happens after
        /// it.
        /// </summary>
        public void InsertMenuItems(IMenuItemViewModel parent, IMenuItemViewModel insertAfter, IEnumerable<IMenuItemViewModel> items)
        {
            // As in InsertMenuItem, a missing anchor throws before any item is inserted.
            var i = parent.Children.IndexOf(insertAfter);
            if (i < 0){
                throw new System.Exception("Menu not found");
            }

            // Worked example: with Children [A, B, C], insertAfter A (i = 0) and items [X, B, Y],
            // X goes to 1, giving [A, X, B, C]. B is already present and is skipped, and Y goes to
            // 2, giving [A, X, Y, B, C].
            foreach (var item in items)
            {
                if (!parent.Children.Contains(item))
                {
                    // The pre-increment advances i only when an item is actually inserted. A
                    // skipped duplicate leaves no gap, and each new item lands right after the
                    // previous one.
                    parent.Children.Insert(++i, item);
                }
            }
        }

        /// <summary>
        /// Removes item from parent's Children if present. An absent item is a no-op, and
        /// parent.Children must be non-null.
        /// </summary>
        public void RemoveMenuItem(IMenuItemViewModel parent, IMenuItemViewModel item)
        {
            if (parent.Children.Contains(item))
            {
                parent.Children.Remove(item);
            }
        }

        /// <summary>
        /// Removes each item through RemoveMenuItem, so items not in parent are ignored one by one.
        /// </summary>
        public void RemoveMenuItems(IMenuItemViewModel parent, IEnumerable<IMenuItemViewModel> items)
        {
            foreach (var item in items)
            {
                RemoveMenuItem(parent, item);
            }
        }

        /// <summary>
        /// Walks a path of Name values from the top of the menu. The first name is matched against
        /// the entries of MainMenu, and each later name is passed to the current item's Find.
        /// Worked example: in full mode, FindMenuItem("viewMenu", "toolBarMenu") selects ViewMenu
        /// and returns ViewMenu.Find("toolBarMenu"). In insights-only mode "viewMenu" is not in
        /// MainMenu, so the same call returns null.
        /// </summary>
        public IMenuItemViewModel FindMenuItem(params string[] menuNames)
        {
            // Null means that no top-level menu has been chosen yet. With an empty menuNames the
            // loop does not run and null is returned.
            IMenuItemViewModel currentMenu = null;
            foreach (var menu in menuNames)
            {
                // This branch runs only for the first name, because after that step currentMenu is
                // either set or the loop has already stopped.
                if (currentMenu == null)
                {
                    // Scans MainMenu in order and takes the first entry whose Name matches, so if
                    // two top-level entries share a name, the earlier one wins.
                    foreach (var top in MainMenu)
                    {
                        // The comparison is C# string equality, which is ordinal and
                        // case-sensitive, so "FileMenu" does not match "fileMenu".
                        if (top.Name == menu)
                        {
                            currentMenu = top;
                            break;
                        }
                    }
                }
                else
                {
                    // Later steps rely entirely on the item's own Find. How deep that search goes
                    // and how it matches are decided by that method, not here.
                    currentMenu = currentMenu.Find(menu);
                }
                // A failed step stops the walk at once, so later names are never looked up under a
                // missing parent.
                if (currentMenu == null)
                {
                    break;
                }
            }
            // The result is the item at the end of the path, or null when any step failed or no
            // names were given.
            return currentMenu;
        }
    }
}
