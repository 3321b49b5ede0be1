/*
 * String editor for a length that stores a typed whole number as an int and not as text.
 */
using System;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
	public class DdsLengthPropertyEditor : StringPropertyEditor
	{
		public DdsLengthPropertyEditor(PropertyItem item) : base(item)
        {
        }

		public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                try
                {
                    // A string that parses as an int is stored only when positive; "0" or "-3" set
                    // Error and leave the value unchanged. Non-numeric strings and non-string
                    // values go to the base unchanged, and an exception while storing becomes the
                    // Error text.
                    if (value is string intStr && int.TryParse(intStr, out int ln))
                    {
                        if (ln > 0)
                            base.Value = ln;
                        else
                            Error = "Invalid field length";
                    }
                    else
                        base.Value = value;
                }
                catch (Exception e)
                {
                    this.Error = e.Message;
                }
            }
        }
	}
}
