/*
 * TabItem that hands each mouse press reaching it to its owning TabControlEx, in both the preview
 * and bubbling phases, and runs TabItem's own press handling only if the owner left the event
 * unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    public class TabItemEx : TabItem
    {
        private readonly TabControlEx m_TabControlEx;
        public TabItemEx(TabControlEx tabControl)
        {
            m_TabControlEx = tabControl;
        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            m_TabControlEx.OnTabItemPreviewMouseDown(this, e);
            if (!e.Handled)
                base.OnPreviewMouseDown(e);
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            m_TabControlEx.OnTabItemMouseDown(this, e);

            if (!e.Handled)
                base.OnMouseDown(e);
        }
    }
}
