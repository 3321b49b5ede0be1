/*
 * Window automation peer that reports the owning window's runtime type name as its UI Automation
 * class name and is created through a static factory.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace ixrinia.Utilities.UI.Automation
{
    public class WindowAutomationPeer : System.Windows.Automation.Peers.WindowAutomationPeer
    {
        public WindowAutomationPeer(Window owner) : base(owner) { }

        protected override string GetClassNameCore()
        {
            return Owner?.GetType().Name;
        }

        public static AutomationPeer CreateAutomationPeer(Window owner)
        {
            return new WindowAutomationPeer(owner);
        }
    }
}
