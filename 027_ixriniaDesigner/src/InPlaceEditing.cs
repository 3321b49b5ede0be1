/*
 * Pairs a property name with the framework element that shows its text; both are set only through
 * the constructor.
 */
using System.Windows;

namespace ixrinia.Designer
{
    public class InPlaceEditing
    {
        public string PropertyName { get; private set; }

        public FrameworkElement TextElement { get; private set; }

        public InPlaceEditing(string propertyName, FrameworkElement textElement)
        {
            PropertyName = propertyName;
            TextElement = textElement;
        }
    }
}
