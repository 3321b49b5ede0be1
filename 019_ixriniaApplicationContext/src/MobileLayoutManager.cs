/*
 * Stacks a screen's fields into one column 240 pixels wide, in Z order. ApplyLayout resets the
 * running position, then runs the inherited font and size passes. It then passes each field to
 * layoutMobileField, which places the field and advances m_yCurrent past it. The final m_yCurrent
 * sets the layout height.
 */
using System;
using System.Collections.Generic;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Fields.Interfaces;

namespace ixrinia.ApplicationContext
{
    public class MobileLayoutManager : ClassicLayoutManager
    {
        internal int m_MobileWidth;
        internal int m_yCurrent;
        internal int m_iLastRow;

        public MobileLayoutManager(Screen screen) : base(screen)
        {
        }

        public override void ApplyLayout()
        {
            // These values are reset on every call, so a repeated layout starts again at the top.
            m_yCurrent = 0;
            m_iLastRow = 0;
            m_MobileWidth = 240;

            CreateUnscaledFonts();

            LayoutCtrlSize();

            Screen.EnumFields((field) =>
            {
                return layoutMobileField(field);
            }, Screen.EnumOrder.ZOrder);

            // The layout width is 240 + 12 + 6 = 258. The default height follows the stacked
            // content height rather than DefaultScreenSize.
            ScreenLayout.LayoutWidth = m_MobileWidth + (12) + (6);  // +6 is IE6 fudge factor
            ScreenLayout.LayoutHeight = m_yCurrent + 8;
            var layoutDefaultSize = ScreenLayout.DefaultScreenSize();
            ScreenLayout.LayoutDefaultWidth = layoutDefaultSize.Width;
            ScreenLayout.LayoutDefaultHeight = ScreenLayout.LayoutHeight;
        }

        internal bool layoutMobileField(Field field)
        {
            ClassicFieldLayout classicFieldLayout = field.FieldLayout as ClassicFieldLayout;

            if (field.HostField.IsZapped)
                return true;

            var type = field.HostField.Type;
            if (type == FieldType.Graphic
                || type == FieldType.Graph
                || type == FieldType.Group
                || type == FieldType.Frame
                || type == FieldType.Queue
                )
                return true;

            // The gap above a field is 5 for a field set. It becomes 10 when a field not marked
            // IsAdded sits more than one row below the previous such field. For example, if the
            // last row was 3, a field on row 6 gets 10, while a field on row 4 gets 0, or 5 if it
            // is a field set.
            int checkSrcTop = 0;
            if (field.HostField.Is(FieldClass.FieldSet))
            {
                checkSrcTop = 5;
            }

            // Only fields not marked IsAdded update m_iLastRow, so added fields neither trigger
            // nor reset a row gap.
            if (!field.HostField.IsAdded)
            {
                if (field.HostField.Row - this.m_iLastRow > 1)
                {
                    checkSrcTop = 2 * 5;
                }
                this.m_iLastRow = field.HostField.Row;
            }

            m_yCurrent += checkSrcTop;

            field.Left = 0;
            field.Top = m_yCurrent;

            // -999 is a sentinel. If GetWidth returns it, the field keeps its current width and
            // MinWidth is left unchanged.
            int width = classicFieldLayout.GetWidth(-999);
            if (width != -999)
            {
                field.Width = width;
                classicFieldLayout.MinWidth = width;
            }

            int height = classicFieldLayout.GetHeight(-999);
            if (height != -999)
            {
                field.Height = height;
                classicFieldLayout.MinHeight = height;
            }

            // The clamp runs after MinWidth is set, so MinWidth can remain above the 240-pixel
            // column width.
            if (field.Width > m_MobileWidth)
                field.Width = m_MobileWidth;

            m_yCurrent += field.Height;
            return true;
        }

    }
}
