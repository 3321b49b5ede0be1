/*
 * Supplies the drop-down choices for a buddy control property. It lists the names of the fields on
 * the screen of the first selected field, skipping unnamed fields and, when only one field is
 * selected, that field itself.
 */
using System.Collections;
using System.Collections.Generic;
using ixrinia.Fields;

namespace ixrinia.Designer
{
    public class BuddyControlPropertyEditor : ComboBoxPropertyEditor
    {
        public BuddyControlPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        public override IEnumerable ItemsSource
        {
            get
            {
                List<string> controlNames = new List<string>();

                List<object> selectedObjects = this.PropertyItem.Objects;
                if (selectedObjects.Count > 0)
                {
                    // Assume all selected controls come from the same panel of controls
                    IField firstSelectedControl = selectedObjects[0] as IField;

                    // If the first selected object isn't an IField, the list comes back empty.
                    if (firstSelectedControl != null)
                    {
                        foreach (IField control in firstSelectedControl.Screen.Fields)
                        {
                            if (string.IsNullOrEmpty(control.Name))
                                continue;

                            // With two or more fields selected, none is excluded: on a screen with
                            // A, B and C, selecting A alone lists B and C, while selecting A and B
                            // lists all three.
                            if (selectedObjects.Count == 1 && control == firstSelectedControl)
                                continue;

                            controlNames.Add(control.Name);
                        }
                    }
                }

                return controlNames;
            }
        }
    }
}
