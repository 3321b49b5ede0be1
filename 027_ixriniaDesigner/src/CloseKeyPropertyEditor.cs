/*
 * Presents an AidKey property as a combo box whose list begins with two text labels, followed by
 * the enum's own values. The "none" label stands for AidKey.None and the "exit" label stands for
 * AidKey.Enter. Text shows these two keys as their labels, and writing either label stores the
 * matching key; any other value goes through the base editor unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Resources;
namespace ixrinia.Designer
{
	public class CloseKeyPropertyEditor : EnumPropertyEditor
	{
		public CloseKeyPropertyEditor(PropertyItem item) : base(item)
        {}
 
		public override IEnumerable ItemsSource
        {
            get
            {
                List<object> list = new List<object> { UIStrings.PopupCloseNone, UIStrings.PopupCloseExit};
                list.AddRange(base.ItemsSource.Cast<object>());
            
                return list;
            }
        }
 
		public override string Text
        {
            get
            {
                if (this.Value is AidKey key)
                {
                    if(key == AidKey.None)
                        return UIStrings.PopupCloseNone;
            
                    if(key == AidKey.Enter)
                        return UIStrings.PopupCloseExit;
                }
            
                return base.Text;
            }
            set
            {
                // The labels are checked before the base setter, so choosing a label stores the
                // key itself and not the label string.
                if(value == UIStrings.PopupCloseExit)
                    this.Value = AidKey.Enter;
            
                else if(value == UIStrings.PopupCloseNone)
                    this.Value = AidKey.None;
            
                else
                    base.Text = value;
            }
        }
	
	}
}
