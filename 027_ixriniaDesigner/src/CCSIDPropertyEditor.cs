using System.Collections;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    public class CCSIDPropertyEditor : ComboBoxPropertyEditor
    {
        public CCSIDPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        public override IEnumerable ItemsSource
        {
            get { return CodePageList.CodePages; }
        }

        public override string Text
        {
            get
            {
                // Values that differ across the selection give null, shown empty as in the base editor.
                if (this.Value == null)
                    return string.Empty;

                // Unlike the setter there is no try here, so a Value that isn't a boxed int
                // matches no code page.
                Codepage codepage = CodePageList.CodePages.FirstOrDefault(x => this.Value is int && x.Id == (int)this.Value);

                return codepage != null ? codepage.DisplayName : this.Value?.ToString() + " - Unsupported CCSID";
            }

            set
            {
                try
                {
                    Codepage codePage
                        = CodePageList.CodePages.FirstOrDefault(x => x.DisplayName.Equals(value));
                    // A display name not in the list clears the value rather than keeping the old
                    // one.
                    this.Value = codePage?.Id;
                }
                catch
                {
                    this.Value = null;
                }
            }
        }
    }
}
