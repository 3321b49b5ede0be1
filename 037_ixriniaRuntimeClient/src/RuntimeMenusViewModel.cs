/*
 * Builds the view-model tree for a menu bar: top-level menu items, each holding named children
 * that pair a label, an icon key and a command. Items whose text or visibility changes after
 * creation are made in property initializers and kept as private properties, so the constructor
 * and UpdateMenubarItemVisibility can reach them. The constructor fills in product-name labels and
 * reveals the update check when a deployment configuration file exists. Most top-level menus are
 * built lazily on first read and cached, and MainMenu gathers them in order. Setting
 * ShowDeveloperTools or ShowTransactionRecorder reapplies visibility for the Tools entries and
 * menu.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Each menu object is created once per instance and handed out by reference, so a caller that
    /// edits an item returned here changes the same object held in the menu tree.
    /// </summary>
    public class RuntimeMenusViewModel : ObservableObject, IRuntimeMenusViewModel
    {
        /// <summary>
        /// Unlike the other top-level menus, View is built eagerly by its initializer when the
        /// instance is constructed rather than on first read; its three children are fixed and
        /// nothing in this class changes them later.
        /// </summary>
        public MenuItemViewModel ViewMenu { get; } = new MenuItemViewModel
        {
            Name = "viewMenu",
            Text = UIStrings.MenuView,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    // The label stays UIStrings.MenuEmulator whatever state
                    // RuntimeCommands.ToggleView switches to, since nothing here updates it.
                    Name = "miToggleView",
                    Text = UIStrings.MenuEmulator,
                    Command = RuntimeCommands.ToggleView,
                    IconSource = "{lookEmulatorImage}"
                },
                new SeparatorViewModel { Name = "miSessionSep2" },
                new MenuItemViewModel
                {
                    Name = "miDefaultSize",
                    Text = UIStrings.MenuDefaultViewSize,
                    Command = RuntimeCommands.DefaultViewSize
                }
            }
        };

        /// <summary>
        /// Designer, Identify, the separator after Identify and Inspector are shown or hidden
        /// together by ShowDeveloperTools through UpdateMenubarItemVisibility; keeping them as
        /// properties lets that method reach the same instances that ToolsMenu places in its
        /// children.
        /// </summary>
        private MenuItemViewModel DesignerMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miDesigner",
            Text = UIStrings.MenuDesign,
            Command = RuntimeCommands.LoadInDesigner,
            IconSource = "{lookDesignerImage}"
        };

        /// <summary>
        /// Hidden and shown with the developer-tools flag, like the Designer item above it.
        /// </summary>
        private MenuItemViewModel IdentifyMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miIdentify",
            Text = UIStrings.MenuIdentify,
            Command = RuntimeCommands.LoadInIdentify,
            IconSource = "{lookIdentifyImage}"
        };

        /// <summary>
        /// Follows the developer-tools flag rather than the recorder flag, so no divider sits above
        /// the recorder item when developer tools are hidden.
        /// </summary>
        private SeparatorViewModel IdentifySeparator { get; } = new SeparatorViewModel
        {
            Name = "miToolsSep1"
        };

        /// <summary>
        /// Controlled by ShowTransactionRecorder rather than ShowDeveloperTools, so it can appear
        /// on its own; the Tools menu then stays visible because UpdateMenubarItemVisibility ORs
        /// the two flags.
        /// </summary>
        private MenuItemViewModel TransactionRecorderMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miTransRecorder",
            Text = UIStrings.MenuTransactionRecorder,
            Command = RuntimeCommands.TransactionRecorder,
            IconSource = "{lookTransactionRecorderImage}"
        };

        /// <summary>
        /// Follows the same flag as the recorder item, so the two appear and disappear as a pair.
        /// </summary>
        private SeparatorViewModel TransactionRecorderSeparator { get; } = new SeparatorViewModel
        {
            Name = "miTransRecorderSep"
        };

        /// <summary>
        /// Last Tools entry; hidden with the other developer-tools items.
        /// </summary>
        private MenuItemViewModel InspectorMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miInspector",
            Text = UIStrings.MenuInspector,
            Command = RuntimeCommands.OpenInspector,
            IconSource = "{lookInspectorImage}"
        };

        /// <summary>
        /// No Text here: the constructor sets it from the license's product name, so the label is
        /// fixed once, at construction.
        /// </summary>
        private MenuItemViewModel ProductHelpMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miProductHelp",
            Command = RuntimeCommands.ShowProductHelp,
            IconSource = "{lookHelpOutlineImage}"
        };

        /// <summary>
        /// Like the product help item, its Text is filled in by the constructor from the product
        /// name.
        /// </summary>
        private MenuItemViewModel HelpAboutMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miAbout",
            Command = RuntimeCommands.HelpAbout
        };

        /// <summary>
        /// Hidden by default; only the constructor can reveal it, and only when the deployment
        /// configuration file exists at that moment.
        /// </summary>
        private MenuItemViewModel CheckForUpdatesMenuItem { get; } = new MenuItemViewModel
        {
            Name = "miCheckForUpdates",
            Text = UIStrings.MenuCheckForUpdates,
            Command = RuntimeCommands.CheckForUpdates,
            IconSource = "{lookUpdatesImage}",
            IsVisible = false
        };

        /// <summary>
        /// Field initializers have already run when this body executes, so the help, about and
        /// update items exist and can be adjusted here before any menu getter places them in a
        /// tree.
        /// </summary>
        public RuntimeMenusViewModel(ILicenseProvider licenseProvider)
        {
            // UIStrings.MenuProductHelp is used as a composite format string whose {0}
            // placeholder, if present, receives licenseProvider.License.ProductName.
            ProductHelpMenuItem.Text = string.Format(UIStrings.MenuProductHelp, licenseProvider.License.ProductName);
            HelpAboutMenuItem.Text = string.Format(UIStrings.MenuAboutProduct, licenseProvider.License.ProductName);

            // Checked once; if the file appears or disappears later, this class does not revisit
            // the item's visibility.
            if (DeploymentConfiguration.DeploymentConfigurationFileExists)
            {
                CheckForUpdatesMenuItem.IsVisible = true;
            }
        }

        /// <summary>
        /// Backing flag for ShowDeveloperTools; false until set.
        /// </summary>
        private bool m_ShowDeveloperTools;
        public bool ShowDeveloperTools
        {
            get => m_ShowDeveloperTools;
            // Each set reapplies visibility for both flags, even when the value is unchanged;
            // passing the current recorder flag keeps the recorder items as they are when only the
            // developer flag changes.
            set
            {
                m_ShowDeveloperTools = value;
                // UpdateMenubarItemVisibility reads ToolsMenu, so the first set builds and caches
                // the Tools menu if nothing has read it yet.
                UpdateMenubarItemVisibility(ShowDeveloperTools, ShowTransactionRecorder);
            }
        }

        /// <summary>
        /// Backing flag for ShowTransactionRecorder; false until set. Until either setter runs, the
        /// Tools entries keep the visibility they were created with.
        /// </summary>
        private bool m_ShowTransactionRecorder;
        public bool ShowTransactionRecorder
        {
            get => m_ShowTransactionRecorder;
            // Mirrors the ShowDeveloperTools setter: the field is stored first, so the update sees
            // the new value through the property getters.
            set
            {
                m_ShowTransactionRecorder = value;
                UpdateMenubarItemVisibility(ShowDeveloperTools, ShowTransactionRecorder);
            }
        }

        /// <summary>
        /// Lazily created on first read and then cached in m_RecentFilesMenu; FileMenu reads this
        /// property, so the File menu and callers of RecentFilesMenu share one instance.
        /// </summary>
        public MenuItemViewModel RecentFilesMenu
        {
            get
            {
                if (m_RecentFilesMenu != null) return m_RecentFilesMenu;
                // Has a command and text but no Children collection here.
                m_RecentFilesMenu = new MenuItemViewModel
                {
                    Name = "miRecentFiles",
                    Command = RuntimeCommands.ShowRecentFiles,
                    Text = UIStrings.MenuRecentFiles
                };
                return m_RecentFilesMenu;
            }
        }
        private MenuItemViewModel m_RecentFilesMenu;

        /// <summary>
        /// Built on first read and cached; later reads return the same object, including any
        /// changes made to its Children.
        /// </summary>
        public MenuItemViewModel FileMenu
        {
            get
            {
                if (m_FileMenu != null) return m_FileMenu;
                // Child order is the display order: Open, Close, Save, a separator, Print, a
                // separator, the recent-files entry, a separator, Exit.
                m_FileMenu = new MenuItemViewModel
                {
                    Name = "fileMenu",
                    Text = UIStrings.MenuFile,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        new MenuItemViewModel
                        {
                            // Open and Close go through RuntimeCommands, while Save, Print and
                            // Exit use WPF's built-in ApplicationCommands, which are routed
                            // commands handled by whichever element binds them.
                            Name = "miOpen", 
                            Text = UIStrings.MenuOpen,
                            Command = RuntimeCommands.OpenHostFile,
                            IconSource = "{lookOpenImage}"
                        },
                        new MenuItemViewModel
                        {
                            Name = "miClose",
                            Text = UIStrings.MenuClose,
                            Command = RuntimeCommands.CloseHostFile                           
                        },
                        new MenuItemViewModel
                        {
                            Name = "miSave",
                            Text = UIStrings.MenuSave,
                            Command = ApplicationCommands.Save,
                            IconSource = "{lookSaveImage}"
                        },
                        new SeparatorViewModel { Name = "miFileSep3" },
                        new MenuItemViewModel
                        {
                            Name = "miPrint",
                            Text = UIStrings.MenuPrint,
                            Command = ApplicationCommands.Print,
                            IconSource = "{lookPrinterImage}"
                        },
                        new SeparatorViewModel { Name = "miFileSep4" },
                        RecentFilesMenu,
                        new SeparatorViewModel { Name = "miFileSep5" },
                        new MenuItemViewModel
                        {
                            Name = "miExit",
                            Text = UIStrings.MenuExit,
                            Command = ApplicationCommands.Close,
                            IconSource = "{lookExitImage}"
                        }
                    }
                };
                return m_FileMenu;
            }
        }
        private MenuItemViewModel m_FileMenu;

        /// <summary>
        /// Built on first read and cached, with Connect and Disconnect as its only children.
        /// </summary>
        public MenuItemViewModel SessionMenu
        {
            get
            {
                if (m_SessionMenu != null) return m_SessionMenu;
                m_SessionMenu = new MenuItemViewModel
                {
                    Name = "sessionMenu",
                    Text = UIStrings.MenuSession,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        new MenuItemViewModel
                        {
                            Name = "miConnect",
                            Text = UIStrings.MenuConnect,
                            Command = RuntimeCommands.Connect,
                            IconSource = "{lookConnectImage}"
                        },
                        new MenuItemViewModel
                        {
                            Name = "miDisconnect",
                            Text = UIStrings.MenuDisconnect,
                            Command = RuntimeCommands.Disconnect,
                            IconSource = "{lookDisconnectImage}"
                        }
                    }
                };
                return m_SessionMenu;
            }
        }
        private MenuItemViewModel m_SessionMenu;

        /// <summary>
        /// Every Edit item uses a WPF ApplicationCommands routed command, so which element handles
        /// undo, cut, paste and the rest depends on the command bindings along the routing path
        /// when the command runs.
        /// </summary>
        public MenuItemViewModel EditMenu
        {
            get
            {
                if (m_EditMenu != null) return m_EditMenu;
                // Undo and Redo sit above a separator; the clipboard and selection commands follow
                // it.
                m_EditMenu = new MenuItemViewModel
                {
                    Name = "editMenu",
                    Text = UIStrings.MenuEdit,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        new MenuItemViewModel
                        {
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
                        new SeparatorViewModel { Name = "miEditSep1" },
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
                        }
                    }
                };
                return m_EditMenu;
            }
        }
        private MenuItemViewModel m_EditMenu;

        /// <summary>
        /// Built from the shared private item instances rather than new ones, which is what lets
        /// UpdateMenubarItemVisibility hide or show these entries after the menu exists.
        /// </summary>
        public MenuItemViewModel ToolsMenu
        {
            get
            {
                if (m_ToolsMenu != null) return m_ToolsMenu;
                // The order Designer, Identify, separator, recorder, separator, Inspector is the
                // display order; each separator is toggled with the neighbouring item that shares
                // its flag.
                m_ToolsMenu = new MenuItemViewModel
                {
                    Name = "toolsMenu",
                    Text = UIStrings.MenuTools,
                    Children = new ObservableCollection<IMenuItemViewModel>()
                    {
                        DesignerMenuItem,
                        IdentifyMenuItem,
                        IdentifySeparator,
                        TransactionRecorderMenuItem,
                        TransactionRecorderSeparator,
                        InspectorMenuItem
                    }
                };
                return m_ToolsMenu;
            }
        }
        private MenuItemViewModel m_ToolsMenu;

        /// <summary>
        /// Created hidden with an empty child collection; nothing in this class adds children or
        /// makes it visible.
        /// </summary>
        public MenuItemViewModel MacrosMenu
        {
            get
            {
                if (m_MacrosMenu != null) return m_MacrosMenu;
                m_MacrosMenu = new MenuItemViewModel
                {
                    Name = "macrosMenu",
                    Text = UIStrings.MenuMacros,
                    Children = new ObservableCollection<IMenuItemViewModel>(),
                    IsVisible = false
                };
                return m_MacrosMenu;
            }
        }
        private MenuItemViewModel m_MacrosMenu;

        /// <summary>
        /// Same shape as MacrosMenu: hidden with an empty child collection when first built.
        /// </summary>
        public MenuItemViewModel FunctionMenu
        {
            get
            {
                if (m_FunctionMenu != null) return m_FunctionMenu;
                m_FunctionMenu = new MenuItemViewModel
                {
                    Name = "functionMenu",
                    Text = UIStrings.MenuFunction,
                    Children = new ObservableCollection<IMenuItemViewModel>(),
                    IsVisible = false
                };
                return m_FunctionMenu;
            }
        }
        private MenuItemViewModel m_FunctionMenu;

        /// <summary>
        /// Each child invokes a RuntimeCommands keyboard command; the labels are literal strings
        /// rather than UIStrings entries.
        /// </summary>
        public MenuItemViewModel KeyboardMenu
        {
            get
            {
                if (m_KeyboardMenu != null) return m_KeyboardMenu;
                // A separator after Sys Req splits the first three keys from the rest; only Attn,
                // Reset, Sys Req and Clear carry icons.
                m_KeyboardMenu = new MenuItemViewModel
                {
                    Name = "keyboardMenu",
                    Text = UIStrings.MenuKeyboard,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        new MenuItemViewModel
                        {
                            Name = "miKeyAttn",
                            Text = "Attn",
                            Command = RuntimeCommands.KeyboardAttn,
                            IconSource = "{lookKeyAttnImage}"
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyReset",
                            Text = "Reset",
                            Command = RuntimeCommands.KeyboardReset,
                            IconSource = "{lookKeyResetImage}"
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeySysReq",
                            Text = "Sys Req",
                            Command = RuntimeCommands.KeyboardSysReq,
                            IconSource = "{lookKeySysReqImage}"
                        },
                        new SeparatorViewModel { Name = "miKeyboardSep1" },
                        new MenuItemViewModel
                        {
                            Name = "miKeyClear",
                            Text = "Clear",
                            Command = RuntimeCommands.KeyboardClear,
                            IconSource = "{lookKeyClearImage}"
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyDup",
                            Text = "Dup",
                            Command = RuntimeCommands.KeyboardDup
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyEraseEOF",
                            Text = "Erase EOF",
                            Command = RuntimeCommands.KeyboardEraseEOF
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyFldPlus",
                            Text = "Field +",
                            Command = RuntimeCommands.KeyboardFldPlus
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyFldMinus",
                            Text = "Field -",
                            Command = RuntimeCommands.KeyboardFldMinus
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyFldExit",
                            Text = "Field Exit",
                            Command = RuntimeCommands.KeyboardFldExit
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyHelp",
                            Text = "Help",
                            Command = RuntimeCommands.KeyboardHelp
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyHomeField",
                            Text = "Home Field",
                            Command = RuntimeCommands.KeyboardHomeField
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyNewLine",
                            Text = "New Line",
                            Command = RuntimeCommands.KeyboardNewLine
                        },
                        new MenuItemViewModel
                        {
                            Name = "miKeyPrint",
                            Text = "Print",
                            Command = RuntimeCommands.KeyboardPrint
                        }
                    }
                };
                return m_KeyboardMenu;
            }
        }
        private MenuItemViewModel m_KeyboardMenu;

        /// <summary>
        /// Holds the product help, update-check and about items created as properties, so the
        /// labels and visibility set in the constructor appear here.
        /// </summary>
        public MenuItemViewModel HelpMenu
        {
            get
            {
                if (m_HelpMenu != null) return m_HelpMenu;
                // Product help, What's New and Getting Started come first; the update check and
                // Support follow a separator, then About after another.
                m_HelpMenu = new MenuItemViewModel
                {
                    Name = "helpMenu",
                    Text = UIStrings.MenuHelp,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        ProductHelpMenuItem,
                        new MenuItemViewModel
                        {
                            Name = "miWhatsNew",
                            Text = UIStrings.MenuWhatsNew,
                            Command = RuntimeCommands.ShowWhatsNewHelp
                        },
                        new MenuItemViewModel
                        {
                            Name = "miGettingStarted",
                            Text = UIStrings.MenuGettingStarted,
                            Command = RuntimeCommands.ShowGettingStartedHelp
                        },
                        new SeparatorViewModel { Name = "miHelpSep1" },
                        CheckForUpdatesMenuItem,
                        new MenuItemViewModel
                        {
                            Name = "miSupport",
                            Text = UIStrings.MenuSupport,
                            Command = RuntimeCommands.ShowSupport,
                            IconSource = "{lookSupportImage}"
                        },
                        new SeparatorViewModel { Name = "miHelpSep3" },
                        HelpAboutMenuItem
                    }                     
                };
                return m_HelpMenu;
            }
        }
        private MenuItemViewModel m_HelpMenu;
        
        /// <summary>
        /// Reading this property builds every lazy top-level menu through its getter; the
        /// collection order File, Session, Edit, View, Tools, Macros, Function, Keyboard, Help is
        /// the order in which the menus are listed.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> MainMenu
        {
            get
            {
                if (m_MainMenu != null) return m_MainMenu;
                m_MainMenu = new ObservableCollection<MenuItemViewModel>
                {
                    FileMenu,
                    SessionMenu,
                    EditMenu,
                    ViewMenu,
                    ToolsMenu,
                    MacrosMenu,
                    FunctionMenu,
                    KeyboardMenu,
                    HelpMenu
                };
                // Cached, so the same collection object is returned on every later read.
                return m_MainMenu;
            }
        }
        private ObservableCollection<MenuItemViewModel> m_MainMenu;

        /// <summary>
        /// Maps the two flags onto the Tools entries: developer tools drive Designer, Identify, its
        /// separator and Inspector, and the recorder flag drives the recorder item and its
        /// separator. For example, developer false and recorder true leaves only the recorder item
        /// and its separator visible and keeps Tools shown; both false hides the Tools menu.
        /// </summary>
        private void UpdateMenubarItemVisibility(bool showDeveloperTools, bool showTransactionRecorder)
        {
            DesignerMenuItem.IsVisible = showDeveloperTools;
            IdentifyMenuItem.IsVisible = showDeveloperTools;
            IdentifySeparator.IsVisible = showDeveloperTools;
            TransactionRecorderMenuItem.IsVisible = showTransactionRecorder;
            TransactionRecorderSeparator.IsVisible = showTransactionRecorder;
            InspectorMenuItem.IsVisible = showDeveloperTools;
            // The non-short-circuit | on two bools gives the same result as ||; Tools is hidden
            // only when both flags are false.
            ToolsMenu.IsVisible = showDeveloperTools | showTransactionRecorder;
        }
    }
}
