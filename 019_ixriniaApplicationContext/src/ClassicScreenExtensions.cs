/*
 * Scales a screen and all of its fields by a percentage. The screen's width and height are scaled
 * with a fixed amount held out of the scaling: 12 on master forms, 17 otherwise. Each field's
 * position, size and font are then scaled in Z order.
 */
using ixrinia.Objects;
namespace ixrinia.ApplicationContext
{
    public static class ClassicScreenExtensions
    {
        public static void ScaleByPercent(this Screen screen, int percentOfSize)
        {
            if (screen.MasterForm)
            {
                // Only the part above the fixed amount is scaled; a master-form width of 812 sends
                // 800 to ScaleValue and adds 12 back unchanged.
                screen.InternalWidth = (int)ClassicScreenLayout.ScaleValue(percentOfSize, screen.InternalWidth - 12) + 12;
                screen.InternalHeight = (int)ClassicScreenLayout.ScaleValue(percentOfSize, screen.InternalHeight - 12) + 12;
            }
            else
            {
                screen.InternalWidth = (int)ClassicScreenLayout.ScaleValue(percentOfSize, screen.InternalWidth - 17) + 17;
                screen.InternalHeight = (int)ClassicScreenLayout.ScaleValue(percentOfSize, screen.InternalHeight - 17) + 17;
            }

            screen.EnumFields(field =>
            {
                field.Left = (int)ClassicScreenLayout.ScaleValue(percentOfSize, field.Left);
                field.Top = (int)ClassicScreenLayout.ScaleValue(percentOfSize, field.Top);
                field.Width = (int)ClassicScreenLayout.ScaleValue(percentOfSize, field.Width);
                field.Height = (int)ClassicScreenLayout.ScaleValue(percentOfSize, field.Height);
                ((ClassicFieldLayout)field.Layout).ScaleFontByPercent(percentOfSize);
                return true;
            }, Screen.EnumOrder.ZOrder);
        }
    }
}
