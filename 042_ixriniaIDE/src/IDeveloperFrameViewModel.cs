/*
 * Ties the top-level IDE frame to its options, runtime debugger, breakpoints, details pane, menus
 * and toolbars. It also offers titles and ways to show the start page or a Runnable at a given
 * line.
 */
using System.Windows;
using ixrinia.Configuration;
using ixrinia.Runtime;
using ixrinia.Resources;

namespace ixrinia.IDE {
    public interface IDeveloperFrameViewModel {
        bool Activated { get; set; }

        string Title { get; }

        string AboutTitle { get; }

        string HelpTitle { get; }

        bool IsInsightsOnly { get; }

        IOptions Options { get; }

        IDeveloperRuntimeClient Debugger { get; }

        IBreakPointCollection BreakPoints { get; }

        IDetailsPaneViewModel DetailsPane { get; }

        IDeveloperMenusViewModel Menus { get; }

        IDeveloperToolbarsViewModel ToolBars { get; }

        void ShowGetStartedPage();

        void ShowRunnable(Runnable runnable, int lineNumber);
    }
}
