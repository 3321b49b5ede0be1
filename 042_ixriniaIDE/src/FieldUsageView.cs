using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Lists the fields and function keys used on the selected screen of the application graph
    /// (the FieldUsage items), with how often each was used.
    /// </summary>
    public class FieldUsageView : ItemsControl
    {
        static FieldUsageView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FieldUsageView), new FrameworkPropertyMetadata(typeof(FieldUsageView)));
        }
    }
}
