using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
#if NETCOREAPP
using System.Runtime.Versioning;
#endif

namespace ixrinia.Controls
{
    #if NETCOREAPP
    [SupportedOSPlatform("windows")]
    #endif
    public class SelectorBarItemAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        public SelectorBarItemAutomationPeer(SelectorBarItem owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "SelectorBarItem";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Button;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> childHeaderAutomaitonPeers = base.GetChildrenCore();
            if (childHeaderAutomaitonPeers != null)
            {
                for (int i = childHeaderAutomaitonPeers.Count - 1; i >= 0; i--)
                {
                    if (childHeaderAutomaitonPeers[i] is TextBlockAutomationPeer || childHeaderAutomaitonPeers[i] is ImageAutomationPeer)
                    {
                        childHeaderAutomaitonPeers.RemoveAt(i);
                    }
                }
            }
            return childHeaderAutomaitonPeers;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Invoke) return this;
            return base.GetPattern(patternInterface);
        }

        void IInvokeProvider.Invoke()
        {
            if (IsEnabled())
            {
                SelectorBarItem owner = ((SelectorBarItem)Owner);
                MouseButtonEventArgs downArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                downArgs.RoutedEvent = SelectorBarItem.PreviewMouseLeftButtonDownEvent;
                owner.RaiseEvent(downArgs);
                MouseButtonEventArgs upArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                upArgs.RoutedEvent = SelectorBarItem.PreviewMouseLeftButtonUpEvent;
                owner.RaiseEvent(upArgs);
            }
        }
    }
}
