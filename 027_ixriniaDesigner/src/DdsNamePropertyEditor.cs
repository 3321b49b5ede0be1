/*
 * String editor for a name whose input is upper-cased and limited to 10 characters.
 */
using System.Windows.Controls;
using ixrinia.OpenAccess;
using ixrinia.Utilities.UI;
namespace ixrinia.Designer
{
	public class DdsNamePropertyEditor : StringPropertyEditor
	{
		public DdsNamePropertyEditor(PropertyItem item) : base(item)
        {
            CharacterCasing = CharacterCasing.Upper;
            MaxLength = 10;
        }
 
		public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Validation runs on the upper-cased text, but the value is stored as given; on
                // failure the validation message becomes Error and nothing is stored.
                if (!DdsUtilities.ValidateDdsName((value as string)?.ToUpper(), out string error))
                    Error = error;
                else
                    base.Value = value;
            }
        }
	}
}
