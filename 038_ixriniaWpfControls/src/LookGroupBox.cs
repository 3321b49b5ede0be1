/*
 * A GroupBox that uses its own default style; OnApplyTemplate caches the PART_TextBlock element so
 * callers can reach it through TextBlockElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
    public class LookGroupBox : GroupBox
    {
        private LookTextBlock m_TextBlock = null;

        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        public LookTextBlock TextBlockElement { get { return m_TextBlock; } }

        public LookGroupBox()
        {
            this.DefaultStyleKey = typeof(LookGroupBox);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_TextBlock = (LookTextBlock)GetTemplateChild("PART_TextBlock");
        }
    }
}
