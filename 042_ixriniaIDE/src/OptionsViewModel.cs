/*
 * Wraps a stored IOptions so that option changes also drive the IDE's menus and toolbars. The
 * constructor copies the stored values into toolbar visibility, the matching menu check marks and
 * the WPF runtime buttons, so the UI starts in step with the options. Each toolbar setter then
 * updates the toolbar and its menu item, writes the option and saves at once. The plain
 * pass-through properties only write the option and persist when Save is next called, and Save
 * raises OptionsSaved once the stored options are saved.
 */
using System;
using ixrinia.Configuration;

namespace ixrinia.IDE
{
    public class OptionsViewModel : IOptions
    {
        /// <summary>
        /// The stored options that every getter reads from; all property values live there, not in
        /// this class.
        /// </summary>
        private IOptions Options { get; set; }
        private IDeveloperMenusViewModel Menus { get; set; }
        private IDeveloperToolbarsViewModel Toolbars { get; set; }

        /// <summary>
        /// All three fields are assigned first, because the Show getters used below read Options
        /// and the following assignments write into Menus and Toolbars.
        /// </summary>
        public OptionsViewModel(IOptions options, IDeveloperMenusViewModel menus, IDeveloperToolbarsViewModel toolbars)
        {
            Options = options;
            Menus = menus;
            Toolbars = toolbars;

            // The initial sync writes straight to the UI objects rather than through the setters,
            // so nothing is saved during construction.
            Menus.EnableWpfClientMenuItem.IsChecked = ShowWpfRuntime;

            Toolbars.DebuggerToolBar.IsVisible = ShowDebuggingToolBar;
            Toolbars.BrowserPreviewToolBar.IsVisible = ShowBrowserPreviewToolBar;
            Toolbars.MacroEditorToolBar.IsVisible = ShowMacroEditorToolBar;
            Toolbars.AlignToolBar.IsVisible = ShowAlignToolBar;
            Toolbars.SpacingToolBar.IsVisible = ShowSpacingToolBar;
            Toolbars.OrderToolBar.IsVisible = ShowOrderToolBar;

            Toolbars.ShowDebuggingToolBarMenuItem.IsChecked = ShowDebuggingToolBar;
            Toolbars.ShowBrowserPreviewToolBarMenuItem.IsChecked = ShowBrowserPreviewToolBar;
            Toolbars.ShowMacroEditorToolBarMenuItem.IsChecked = ShowMacroEditorToolBar;
            Toolbars.ShowAlignToolBarMenuItem.IsChecked = ShowAlignToolBar;
            Toolbars.ShowSpacingToolBarMenuItem.IsChecked = ShowSpacingToolBar;
            Toolbars.ShowOrderToolBarMenuItem.IsChecked = ShowOrderToolBar;

            Toolbars.ToggleWpfRuntimeSeparator.IsVisible = ShowWpfRuntime;
            Toolbars.ToggleWpfRuntimeButton.IsVisible = ShowWpfRuntime;
            Toolbars.RunWpfSolutionButton.IsVisible = ShowWpfRuntime;
            Toolbars.DebugWpfSolutionButton.IsVisible = ShowWpfRuntime;
        }

        /// <summary>
        /// This property and the five toolbar properties below share one order: ignore an unchanged
        /// value, update the toolbar and its menu check mark, store the option, then call Save,
        /// which also raises OptionsSaved.
        /// </summary>
        public bool ShowDebuggingToolBar
        {
            get { return Options.ShowDebuggingToolBar; }
            set
            {
                // An unchanged value returns here, so neither Save nor the OptionsSaved event
                // happens.
                if (value == ShowDebuggingToolBar)
                    return;

                Toolbars.DebuggerToolBar.IsVisible = value;
                Toolbars.ShowDebuggingToolBarMenuItem.IsChecked = value;

                Options.ShowDebuggingToolBar = value;
                Save();
            }
        }

        public bool ShowBrowserPreviewToolBar
        {
            get { return Options.ShowBrowserPreviewToolBar; }
            set
            {
                if (value == ShowBrowserPreviewToolBar)
                    return;

                Toolbars.BrowserPreviewToolBar.IsVisible = value;
                Toolbars.ShowBrowserPreviewToolBarMenuItem.IsChecked = value;

                Options.ShowBrowserPreviewToolBar = value;
                Save();
            }
        }

        public bool ShowMacroEditorToolBar
        {
            get { return Options.ShowMacroEditorToolBar; }
            set
            {
                if (value == ShowMacroEditorToolBar)
                    return;

                Toolbars.MacroEditorToolBar.IsVisible = value;
                Toolbars.ShowMacroEditorToolBarMenuItem.IsChecked = value;

                Options.ShowMacroEditorToolBar = value;
                Save();
            }
        }

        public bool ShowAlignToolBar
        {
            get { return Options.ShowAlignToolBar; }
            set
            {
                if (value == ShowAlignToolBar)
                    return;

                Toolbars.AlignToolBar.IsVisible = value;
                Toolbars.ShowAlignToolBarMenuItem.IsChecked = value;

                Options.ShowAlignToolBar = value;
                Save();
            }
        }

        public bool ShowSpacingToolBar
        {
            get { return Options.ShowSpacingToolBar; }
            set
            {
                if (value == ShowSpacingToolBar)
                    return;

                Toolbars.SpacingToolBar.IsVisible = value;
                Toolbars.ShowSpacingToolBarMenuItem.IsChecked = value;

                Options.ShowSpacingToolBar = value;
                Save();
            }
        }

        public bool ShowOrderToolBar
        {
            get { return Options.ShowOrderToolBar; }
            set
            {
                if (value == ShowOrderToolBar)
                    return;

                Toolbars.OrderToolBar.IsVisible = value;
                Toolbars.ShowOrderToolBarMenuItem.IsChecked = value;

                Options.ShowOrderToolBar = value;
                Save();
            }
        }

        /// <summary>
        /// The pass-through properties from here on only write into the stored options. They
        /// neither touch the UI nor save, so a change persists only when Save is called afterwards.
        /// </summary>
        public bool LoadLastIniFile
        {
            get { return Options.LoadLastIniFile; }
            set { Options.LoadLastIniFile = value; }
        }
        public bool ShowStartupPage
        {
            get { return Options.ShowStartupPage; }
            set { Options.ShowStartupPage = value; }
        }
        public string SmartFrameURL
        {
            get { return Options.SmartFrameURL; }
            set { Options.SmartFrameURL = value; }
        }
        public string SkinName
        {
            get { return Options.SkinName; }
            set { Options.SkinName = value; }
        }
        public string Language
        {
            get { return Options.Language; }
            set { Options.Language = value; }
        }
        public bool AnimateSelectorBar
        {
            get { return Options.AnimateSelectorBar; }
            set { Options.AnimateSelectorBar = value; }
        }

        /// <summary>
        /// Unlike the toolbar setters, this one has no equality check. Every assignment updates the
        /// menu check mark and the four WPF toolbar items and then saves, even when the value is
        /// unchanged.
        /// </summary>
        public bool ShowWpfRuntime
        {
            get { return Options.ShowWpfRuntime; }
            set
            {
                Options.ShowWpfRuntime = value;
                Menus.EnableWpfClientMenuItem.IsChecked = value;
                Toolbars.ToggleWpfRuntimeSeparator.IsVisible = value;
                Toolbars.ToggleWpfRuntimeButton.IsVisible = value;
                Toolbars.RunWpfSolutionButton.IsVisible = value;
                Toolbars.DebugWpfSolutionButton.IsVisible = value;
                Save();
            }
        }

        public int ObderioPortStart
        {
            get { return Options.ObderioPortStart; }
            set { Options.ObderioPortStart = value; }
        }
        public int ObderioPortEnd
        {
            get { return Options.ObderioPortEnd; }
            set { Options.ObderioPortEnd = value; }
        }
        public bool ObderioPortRandom
        {
            get { return Options.ObderioPortRandom; }
            set { Options.ObderioPortRandom = value; }
        }
        public bool ObderioAllowRemote
        {
            get { return Options.ObderioAllowRemote; }
            set { Options.ObderioAllowRemote = value; }
        }
        public string UserName
        {
            get { return Options.UserName; }
            set { Options.UserName = value; }
        }
        public string Company
        {
            get { return Options.Company; }
            set { Options.Company = value; }
        }

        /// <summary>
        /// Raised by Save after the stored options have been saved, with this object as the sender.
        /// </summary>
        public event EventHandler OptionsSaved;

        public void Save()
        {
            Options.Save();

            // The event is skipped when no handler is attached.
            if (OptionsSaved != null)
                OptionsSaved(this, new EventArgs());
        }
    }
}
