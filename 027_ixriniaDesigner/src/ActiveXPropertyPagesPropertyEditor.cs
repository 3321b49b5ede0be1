/*
 * Opens the property pages of an ActiveX control. For a single selected field it casts the field's
 * COM object to IOleObject and sends it the properties verb through DoVerb. A COM object that
 * doesn't implement IOleObject is left alone.
 */
using ixrinia.Utilities.COM;
using ixrinia.Fields;

namespace ixrinia.Designer
{
    public class ActiveXPropertyPagesPropertyEditor : CustomPropertyEditor
    {
        // Values taken from MSDN documentation for IOleObject::DoVerb
        private const int OLEIVERB_PRIMARY = 0;
        private const int OLEIVERB_SHOW = -1;
        private const int OLEIVERB_HIDE = -3;
        private const int OLEIVERB_UIACTIVATE = -4;
        private const int OLEIVERB_INPLACEACTIVATE = -5;
        private const int OLEIVERB_PROPERTIES = -7;

        public ActiveXPropertyPagesPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        protected override void PerformCustomAction()
        {
            if (this.PropertyItem.Objects.Count == 1)
            {
                IActiveXField activeXField = this.PropertyItem.Objects[0] as IActiveXField;
                IOleObject oleObject = activeXField.ComObject as IOleObject;

                if (oleObject != null)
                    oleObject.DoVerb(OLEIVERB_PROPERTIES, System.IntPtr.Zero, null, 0, System.IntPtr.Zero, System.IntPtr.Zero);
            }
        }
    }
}
