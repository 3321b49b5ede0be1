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
                // Unlike the setter there is no try here, so a Value that isn't a boxed int
                // throws.
                Codepage codepage = CodePageList.CodePages.FirstOrDefault(x => x.Id == (int)this.Value);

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
