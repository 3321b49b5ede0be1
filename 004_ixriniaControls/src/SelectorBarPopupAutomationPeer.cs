using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
#if NETCOREAPP
using System.Runtime.Versioning;
#endif

namespace ixrinia.Controls
{
    #if NETCOREAPP
    [SupportedOSPlatform("windows")]
    #endif
    public class SelectorBarPopupAutomationPeer : FrameworkElementAutomationPeer
    {
        public SelectorBarPopupAutomationPeer(SelectorBarPopup owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "SelectorBarPopup";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }
    }
}
