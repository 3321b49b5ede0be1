/*
 * Shows the about box of an ActiveX control from the property grid. When exactly one object is
 * selected, it takes that field's COM object and calls its AboutBox method by name through
 * reflection.
 */
using ixrinia.Fields;

namespace ixrinia.Designer
{
    public class ActiveXAboutBoxPropertyEditor : CustomPropertyEditor
    {
        public ActiveXAboutBoxPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        protected override void PerformCustomAction()
        {
            if (this.PropertyItem.Objects.Count == 1)
            {
                IActiveXField activeXField = this.PropertyItem.Objects[0] as IActiveXField;
                object comObject = activeXField.ComObject;
                // InvokeMember finds AboutBox by name only at run time, on whatever type the COM
                // object reports, with no arguments.
                comObject.GetType().InvokeMember(
                        "AboutBox",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null,
                        comObject,
                        null
                );
            }
        }
    }
}
