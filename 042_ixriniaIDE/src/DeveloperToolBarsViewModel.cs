/*
 * Builds the IDE's developer toolbars as view models and keeps them, along with a context menu for
 * showing them. Each toolbar property builds a ToolBarViewModel of command buttons and separators
 * the first time it is read, caches it, and returns that same instance afterwards. The constructor
 * reads four of these properties to fill Items. The align, spacing and order toolbars are built
 * only when read and enter Items only if passed to Append. The run, debug and WPF buttons live in
 * fields so other code can reach and re-show them. Find, Append, Remove, AppendItems and
 * RemoveItems then edit Items and a toolbar's Children after construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	public class DeveloperToolBarsViewModel : IDeveloperToolbarsViewModel
	{
		#region ToolBars
		/// <summary>
		/// Each of these toolbar fields stays null until its property is first read, which builds
		/// and stores the toolbar.
		/// </summary>
		ToolBarViewModel m_MainToolBar;
		ToolBarViewModel m_DebuggerToolBar;
		ToolBarViewModel m_BrowserPreviewToolBar;
		ToolBarViewModel m_MacroEditorToolBar;
		ToolBarViewModel m_AlignToolBar;
		ToolBarViewModel m_SpacingToolBar;
		ToolBarViewModel m_OrderToolBar;

		public ToolBarViewModel MainToolBar
		{
			get
			{
				// Once built, this toolbar is returned as is, so later changes to its Children or
				// visibility persist across reads.
				if (m_MainToolBar != null)
					return m_MainToolBar;

				// Unlike the other toolbars here, this one is built without an IsVisible setting.
				// Each SeparatorViewModel splits the buttons into groups: file, clipboard,
				// undo/redo, find-all, find/replace, and help.
				m_MainToolBar = new ToolBarViewModel() { Name = "MainToolBar", Children = new ObservableCollection<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = ApplicationCommands.Open, Text = Resources.UIStrings.MenuOpenSolution, IconSource = "{lookOpenImage}"  },
						new ToolBarItemViewModel() { Command = ApplicationCommands.Save, Text = Resources.UIStrings.MenuSave, IconSource = "{lookSaveImage}"  },
						new ToolBarItemViewModel() { Command = DeveloperCommands.SaveAll, Text = Resources.UIStrings.MenuSaveAll, IconSource = "{lookSaveAllImage}"  },

						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = ApplicationCommands.Cut, Text = Resources.UIStrings.MenuCut, IconSource = "{lookCutImage}" },
						new ToolBarItemViewModel() { Command = ApplicationCommands.Copy, Text = Resources.UIStrings.MenuCopy, IconSource = "{lookCopyImage}" },
						new ToolBarItemViewModel() { Command = ApplicationCommands.Paste, Text = Resources.UIStrings.MenuPaste, IconSource = "{lookPasteImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = ApplicationCommands.Undo, Text = Resources.UIStrings.MenuUndo, IconSource = "{lookUndoImage}"  },
						new ToolBarItemViewModel() { Command = ApplicationCommands.Redo, Text = Resources.UIStrings.MenuRedo, IconSource = "{lookRedoImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DeveloperCommands.FindAll, Text = Resources.UIStrings.MenuFindAll, IconSource = "{lookFindAllImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = MacroEditorCommands.Find, Text = Resources.UIStrings.MenuFind, IconSource = "{lookFindImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.Replace, Text = Resources.UIStrings.MenuReplace, IconSource = "{lookReplaceImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.FindPrevious, Text = Resources.UIStrings.MenuFindPrevious, IconSource = "{lookFindPreviousImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.FindNext, Text = Resources.UIStrings.MenuFindNext, IconSource = "{lookFindNextImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = ApplicationCommands.Help, Text = Resources.UIStrings.MenuHelp, IconSource = "{lookHelpImage}"  },
					} };
				// The toolbar returned here is the cached instance that the constructor places
				// first in Items.
				return m_MainToolBar;
			}
		}

		/// <summary>
		/// These public button fields are set by field initializers, which run before the
		/// constructor body. So they already exist when the constructor reads DebuggerToolBar,
		/// which puts these same instances into its Children.
		/// </summary>
		public ToolBarItemViewModel m_RunSolutionButton = new ToolBarItemViewModel() { Command = DebuggerCommands.RunSolution, Text = Resources.UIStrings.MenuRunSolution, IconSource = "{lookRunImage}" };
		/// <summary>
		/// This property returns the field instance, so a change to its IsVisible shows on the
		/// debugger toolbar that holds it.
		/// </summary>
		public ToolBarItemViewModel RunSolutionButton { get { return m_RunSolutionButton; } }

		/// <summary>
		/// This is the same instance that appears second in DebuggerToolBar's Children, after the
		/// run button.
		/// </summary>
		public ToolBarItemViewModel m_DebugSolutionButton = new ToolBarItemViewModel() { Command = DebuggerCommands.DebugSolution, Text = Resources.UIStrings.MenuDebugSolution, IconSource = "{lookStartImage}" };
		public ToolBarItemViewModel DebugSolutionButton { get { return m_DebugSolutionButton; } }
		
		/// <summary>
		/// The WPF run and debug buttons start hidden and are not placed in any toolbar's Children
		/// in this file. They reach a toolbar only if some caller adds them, for example through
		/// AppendItems.
		/// </summary>
		public ToolBarItemViewModel m_RunWpfSolutionButton = new ToolBarItemViewModel() { Command = DebuggerCommands.RunWpfSolution, Text = Resources.UIStrings.MenuRunSolutionWPF, IconSource = "{lookRunWPFImage}", IsVisible = false };
		public ToolBarItemViewModel RunWpfSolutionButton { get { return m_RunWpfSolutionButton; } }
		
		/// <summary>
		/// This button starts hidden, like the WPF run button above, and is reachable only through
		/// its property.
		/// </summary>
		public ToolBarItemViewModel m_DebugWpfSolutionButton = new ToolBarItemViewModel() { Command = DebuggerCommands.DebugWpfSolution, Text = Resources.UIStrings.MenuDebugSolutionWPF, IconSource = "{lookStartWPFImage}", IsVisible = false };
		public ToolBarItemViewModel DebugWpfSolutionButton { get { return m_DebugWpfSolutionButton; } }
		
		/// <summary>
		/// The field keeps the ToggleToolBarItemViewModel type, but the property below hands
		/// callers only the ToolBarItemViewModel base type.
		/// </summary>
		public ToggleToolBarItemViewModel m_ToggleWpfRuntimeButton = new ToggleToolBarItemViewModel() { Command = DebuggerCommands.ToggleWpfRuntime, Text = Resources.UIStrings.MenuToggleWpfRuntime, IconSource = "{lookWin32Image}", IsVisible = false };
		/// <summary>
		/// Callers that need toggle-specific members must use the field, because this property
		/// exposes only the base type.
		/// </summary>
		public ToolBarItemViewModel ToggleWpfRuntimeButton { get { return m_ToggleWpfRuntimeButton; } }
		
		/// <summary>
		/// Holding this separator as a named instance lets callers pass the exact object to
		/// RemoveItems or AppendItems. The anonymous separators built inline cannot be referred to
		/// that way.
		/// </summary>
		public SeparatorViewModel m_ToggleWpfRuntimeSeparator = new SeparatorViewModel();
		public SeparatorViewModel ToggleWpfRuntimeSeparator { get { return m_ToggleWpfRuntimeSeparator; } }

		/// <summary>
		/// The first four Children are the shared field instances above, so toggling their
		/// visibility through the properties alters this toolbar directly.
		/// </summary>
		public ToolBarViewModel DebuggerToolBar
		{
			get
			{
				// The null check makes construction happen once. The constructor's read fills the
				// cache, so every later read returns that instance.
				if (m_DebuggerToolBar != null)
					return m_DebuggerToolBar;

				// The debugger toolbar starts hidden. Its Children order is run, debug, the WPF
				// separator, then the WPF toggle, followed by groups for break/stop, stepping,
				// breakpoints, and show-next-action.
				m_DebuggerToolBar = new ToolBarViewModel() { Name = "DebuggerToolBar", IsVisible = false, Children = new ObservableCollection<MenuItemViewModel>() {
						RunSolutionButton, 
						DebugSolutionButton,
						ToggleWpfRuntimeSeparator,
						ToggleWpfRuntimeButton,
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DebuggerCommands.BreakDebugging, Text = Resources.UIStrings.MenuBreak, IconSource = "{lookBreakImage}" },
						new ToolBarItemViewModel() { Command = DebuggerCommands.StopDebugging, Text = Resources.UIStrings.MenuStop, IconSource = "{lookStopImage}" },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DebuggerCommands.StepInto, Text = Resources.UIStrings.MenuStepInto, IconSource = "{lookStepIntoImage}" },
						new ToolBarItemViewModel() { Command = DebuggerCommands.StepOver, Text = Resources.UIStrings.MenuStepOver, IconSource = "{lookStepOverImage}" },
						new ToolBarItemViewModel() { Command = DebuggerCommands.StepOut, Text = Resources.UIStrings.MenuStepOut, IconSource = "{lookStepOutImage}" },
						new ToolBarItemViewModel() { Command = DebuggerCommands.StepToCursor, Text = Resources.UIStrings.MenuRunToCursor, IconSource = "/ixrinia.IDE.Resources;Component/Graphics/MacroEditor/StepToCursor.png" },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DebuggerCommands.ToggleBreakPoint, Text = Resources.UIStrings.MenuToggleBreakpoint, IconSource = "{lookToggleBreakPointImage}" },
						new ToolBarItemViewModel() { Command = DebuggerCommands.ClearAllBreakPoints, Text = Resources.UIStrings.MenuClearAllBreakpoints, IconSource = "{lookClearBreakPointsImage}" },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DebuggerCommands.ShowNextAction, Text = Resources.UIStrings.MenuShowNextAction, IconSource = "{lookShowNextActionImage}" },
					} };
				// This toolbar is built by the constructor, which places it second in Items.
				return m_DebuggerToolBar;
			}
		}

		/// <summary>
		/// The browser preview toolbar also starts hidden. It holds two preview buttons separated
		/// by one separator.
		/// </summary>
		public ToolBarViewModel BrowserPreviewToolBar
		{
			get
			{
				if (m_BrowserPreviewToolBar != null)
					return m_BrowserPreviewToolBar;

				// Its Children is an ObservableCollection, like those of the main and debugger
				// toolbars.
				m_BrowserPreviewToolBar = new ToolBarViewModel() { Name = "BrowserPreviewToolBar", IsVisible = false, Children = new ObservableCollection<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = DeveloperCommands.SmartFramePreview, Text = Resources.UIStrings.MenuPreviewSmartframe, IconSource = "{lookSmartFrameImage}" },
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = DeveloperCommands.MobilePreview, Text = Resources.UIStrings.MenuPreviewMobile, IconSource = "{lookQRCodeImage}"  },
					} };
				return m_BrowserPreviewToolBar;
			}
		}

		/// <summary>
		/// The macro editor toolbar starts hidden and is the last of the four toolbars the
		/// constructor places in Items.
		/// </summary>
		public ToolBarViewModel MacroEditorToolBar
		{
			get
			{
				if (m_MacroEditorToolBar != null)
					return m_MacroEditorToolBar;

				// Children here is a List rather than an ObservableCollection. A List raises no
				// collection-change notifications when AppendItems or RemoveItems later edit it.
				m_MacroEditorToolBar = new ToolBarViewModel() { Name = "MacroEditorToolBar", IsVisible = false, Children = new List<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = MacroEditorCommands.InsertRowBefore, Text = Resources.UIStrings.MenuInsertRowBefore, IconSource = "{lookInsertRowBeforeImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.InsertRowAfter, Text = Resources.UIStrings.MenuInsertRowAfter, IconSource = "{lookInsertRowAfterImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.DeleteRow, Text = Resources.UIStrings.MenuDeleteRow, IconSource = "{lookDeleteRowImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = MacroEditorCommands.CommentRow, Text = Resources.UIStrings.MenuCommentRow, IconSource = "{lookCommentImage}"  },
						new ToolBarItemViewModel() { Command = MacroEditorCommands.UncommentRow, Text = Resources.UIStrings.MenuUncommentRow, IconSource = "{lookUncommentImage}"  },
					} };
				return m_MacroEditorToolBar;
			}
		}

		/// <summary>
		/// The constructor does not read this property, so this toolbar is not built and not in
		/// Items until a caller reads it and passes it to Append.
		/// </summary>
		public ToolBarViewModel AlignToolBar
		{
			get
			{
				// Reading AlignToolBar twice yields the same instance, so appending it to Items
				// twice would list it twice.
				if (m_AlignToolBar != null)
					return m_AlignToolBar;

				// The groups are horizontal alignment, vertical alignment, and same-size commands.
				// Their commands come from Designer.DesignerCommands rather than the developer or
				// debugger command sets.
				m_AlignToolBar = new ToolBarViewModel() { Name = "AlignToolBar", Children = new List<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignLeft, Text = Resources.UIStrings.MenuAlignLeft, IconSource = "{lookAlignLeftImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignCenter, Text = Resources.UIStrings.MenuAlignCenter, IconSource = "{lookAlignCenterImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignRight, Text = Resources.UIStrings.MenuAlignRight, IconSource = "{lookAlignRightImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignTop, Text = Resources.UIStrings.MenuAlignTop, IconSource = "{lookAlignTopImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignMiddle, Text = Resources.UIStrings.MenuAlignMiddle, IconSource = "{lookAlignMiddleImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.AlignBottom, Text = Resources.UIStrings.MenuAlignBottom, IconSource = "{lookAlignBottomImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.SizeSameWidth, Text = Resources.UIStrings.MenuSizeSameWidth, IconSource = "{lookSizeSameWidthImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.SizeSameHeight, Text = Resources.UIStrings.MenuSizeSameHeight, IconSource = "{lookSizeSameHeightImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.SizeSameBoth, Text = Resources.UIStrings.MenuSizeSameBoth, IconSource = "{lookSizeSameBothImage}"  },
					} };
				return m_AlignToolBar;
			}
		}

		/// <summary>
		/// This toolbar, like the align and order toolbars, sits outside Items until appended.
		/// </summary>
		public ToolBarViewModel SpacingToolBar
		{
			get
			{
				if (m_SpacingToolBar != null)
					return m_SpacingToolBar;

				// Horizontal spacing commands come first, then a separator, then the four matching
				// vertical spacing commands.
				m_SpacingToolBar = new ToolBarViewModel() { Name = "SpacingToolBar", Children = new List<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.HorizontalSpacingMakeEqual, Text = Resources.UIStrings.MenuHorzSpacingMakeEqual, IconSource = "{lookHorzSpaceEqualImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.HorizontalSpacingIncrease, Text = Resources.UIStrings.MenuHorzSpacingIncrease, IconSource = "{lookHorzSpaceIncreaseImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.HorizontalSpacingDecrease, Text = Resources.UIStrings.MenuHorzSpacingDecrease, IconSource = "{lookHorzSpaceDecreaseImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.HorizontalSpacingRemove, Text = Resources.UIStrings.MenuHorzSpacingRemove, IconSource = "{lookHorzSpaceRemoveImage}"  },
						
						new SeparatorViewModel(),
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.VerticalSpacingMakeEqual, Text = Resources.UIStrings.MenuVertSpacingMakeEqual, IconSource = "{lookVertSpaceEqualImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.VerticalSpacingIncrease, Text = Resources.UIStrings.MenuVertSpacingIncrease, IconSource = "{lookVertSpaceIncreaseImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.VerticalSpacingDecrease, Text = Resources.UIStrings.MenuVertSpacingDecrease, IconSource = "{lookVertSpaceDecreaseImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.VerticalSpacingRemove, Text = Resources.UIStrings.MenuVertSpacingRemove, IconSource = "{lookVertSpaceRemoveImage}"  },
					} };
				return m_SpacingToolBar;
			}
		}

		/// <summary>
		/// This toolbar has four ordering buttons with no separators and also sits outside Items
		/// until appended.
		/// </summary>
		public ToolBarViewModel OrderToolBar
		{
			get
			{
				if (m_OrderToolBar != null)
					return m_OrderToolBar;

				// Children here is a List, so later edits to it raise no change notifications.
				m_OrderToolBar = new ToolBarViewModel() { Name = "OrderToolBar", Children = new List<MenuItemViewModel>() {
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.OrderToFront, Text = Resources.UIStrings.MenuOrderToFront, IconSource = "{lookOrderToFrontImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.OrderForwards, Text = Resources.UIStrings.MenuOrderForward, IconSource = "{lookOrderForwardsImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.OrderBackwards, Text = Resources.UIStrings.MenuOrderBackward, IconSource = "{lookOrderBackwardsImage}"  },
						new ToolBarItemViewModel() { Command = Designer.DesignerCommands.OrderToBack, Text = Resources.UIStrings.MenuOrderToBack, IconSource = "{lookOrderToBackImage}"  },
					} };
				return m_OrderToolBar;
			}
		}
		#endregion
		#region MenuItems
		/// <summary>
		/// These menu-item fields are also null until first read, and each property then fills its
		/// field.
		/// </summary>
		MenuItemViewModel m_ShowDebuggingToolBarMenuItem;
		MenuItemViewModel m_ShowBrowserPreviewToolBarMenuItem;
		MenuItemViewModel m_ShowMacroEditorToolBarMenuItem;
		MenuItemViewModel m_ShowAlignToolBarMenuItem;
		MenuItemViewModel m_ShowSpacingToolBarMenuItem;
		MenuItemViewModel m_ShowOrderToolBarMenuItem;
		List<MenuItemViewModel> m_ContextMenuItems;
		/// <summary>
		/// The assignment inside the ?? operator yields the new item, so the first read both stores
		/// and returns it.
		/// </summary>
		public MenuItemViewModel ShowDebuggingToolBarMenuItem { get { return m_ShowDebuggingToolBarMenuItem ?? (m_ShowDebuggingToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowDebuggingToolBar, Command = DeveloperCommands.ShowDebuggingToolBar }); } }
		public MenuItemViewModel ShowBrowserPreviewToolBarMenuItem { get { return m_ShowBrowserPreviewToolBarMenuItem ?? (m_ShowBrowserPreviewToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowBrowserToolBar, Command = DeveloperCommands.ShowBrowserPreviewToolBar }); } }
		public MenuItemViewModel ShowMacroEditorToolBarMenuItem { get { return m_ShowMacroEditorToolBarMenuItem ?? (m_ShowMacroEditorToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowMacroEditorToolBar, Command = DeveloperCommands.ShowMacroEditorToolBar }); } }
		public MenuItemViewModel ShowAlignToolBarMenuItem { get { return m_ShowAlignToolBarMenuItem ?? (m_ShowAlignToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowAlignmentToolBar, Command = DeveloperCommands.ShowAlignToolBar }); } }
		public MenuItemViewModel ShowSpacingToolBarMenuItem { get { return m_ShowSpacingToolBarMenuItem ?? (m_ShowSpacingToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowSpacingToolBar, Command = DeveloperCommands.ShowSpacingToolBar }); } }
		public MenuItemViewModel ShowOrderToolBarMenuItem { get { return m_ShowOrderToolBarMenuItem ?? (m_ShowOrderToolBarMenuItem = new MenuItemViewModel() { Text = Resources.UIStrings.MenuShowOrderToolBar, Command = DeveloperCommands.ShowOrderToolBar }); } }

		/// <summary>
		/// The list is built from the six menu-item properties, so it holds the same instances
		/// those properties return.
		/// </summary>
		public List<MenuItemViewModel> ContextMenuItems { get {
			// Once built, the same List instance is returned, so callers that edit it change the
			// cached menu for everyone.
			if (m_ContextMenuItems != null)
				return m_ContextMenuItems;

			m_ContextMenuItems = new List<MenuItemViewModel> {
				ShowDebuggingToolBarMenuItem,
				ShowBrowserPreviewToolBarMenuItem,
				ShowMacroEditorToolBarMenuItem,
				ShowAlignToolBarMenuItem,
				ShowSpacingToolBarMenuItem,
				ShowOrderToolBarMenuItem,
			};
			return m_ContextMenuItems;
		} }
		#endregion
		
		/// <summary>
		/// Reading each property here triggers its lazy build. The order listed fixes the order of
		/// Items: main, debugger, browser preview, macro editor.
		/// </summary>
		public DeveloperToolBarsViewModel()
		{
			Items = new ObservableCollection<ToolBarViewModel> {
				MainToolBar,
				DebuggerToolBar,
				BrowserPreviewToolBar,
				MacroEditorToolBar,
			};
		}

		/// <summary>
		/// Find compares Name with string equality, which is case-sensitive. It returns the first
		/// match, or null if none matches. Find("AlignToolBar") returns null until that toolbar has
		/// been appended.
		/// </summary>
		public ToolBarViewModel Find(string name)
		{
			return Items.FirstOrDefault(item => item.Name == name);
		}

		/// <summary>
		/// Append does not check for duplicates, so appending a toolbar already in Items lists it
		/// twice.
		/// </summary>
		public void Append(ToolBarViewModel item)
		{
			Items.Add(item);
		}

		/// <summary>
		/// Remove takes out only the first occurrence. If the toolbar is absent, Items is left
		/// unchanged.
		/// </summary>
		public void Remove(ToolBarViewModel item)
		{
			Items.Remove(item);
		}

		/// <summary>
		/// AppendItems adds items in the given order, skipping any the toolbar already contains.
		/// </summary>
		public void AppendItems(ToolBarViewModel toolbar, List<MenuItemViewModel> items)
		{
			foreach (var item in items)
			{
				// Contains is checked before each add, so a duplicate within the argument is added
				// once. For items [A, A, B] on a toolbar already holding B, only one A is
				// appended.
				if (!toolbar.Children.Contains(item))
					toolbar.Children.Add(item);
			}
		}

		/// <summary>
		/// RemoveItems removes one occurrence of each listed item that the toolbar contains. Items
		/// the toolbar lacks are skipped.
		/// </summary>
		public void RemoveItems(ToolBarViewModel toolbar, List<MenuItemViewModel> items)
		{
			foreach (var item in items)
			{
				if (toolbar.Children.Contains(item))
					toolbar.Children.Remove(item);
			}
		}

		/// <summary>
		/// Items has only a getter and is set only in the constructor. The collection itself stays
		/// mutable through Append and Remove.
		/// </summary>
		public ObservableCollection<ToolBarViewModel> Items { get; }
	}
}
