/*
 * Presents one record format field for the field list. Name and length come straight from the
 * definition, while the label, CCSID, suggested control type and images come from its keywords,
 * data type and key index.
 */
using System.Windows.Media;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    public class RecordFormatFieldViewModel : ViewModelBase
    {
        public RecordFormatField Definition { get; private set; }

        public RecordFormatFieldViewModel(RecordFormatField definition)
        {
            Definition = definition;
        }

        public string Name
        {
            get { return Definition.Name; }
        }

        public string Label
        {
            get
            {
                // Takes the value of the first TEXT keyword; a field with none gets an empty
                // label.
                string caption = string.Empty;
                foreach (Keyword keyword in Definition.Keywords)
                {
                    if (keyword.Name == "TEXT")
                    {
                        caption = keyword.Value;
                        break;
                    }
                }

                return caption;
            }
        }

        public string CCSID
        {
            get
            {
                // The CCSID keyword's value is returned as text, empty when the keyword is absent.
                string caption = string.Empty;
                foreach (Keyword keyword in Definition.Keywords)
                {
                    if (keyword.Name == "CCSID")
                    {
                        caption = keyword.Value;
                        break;
                    }
                }

                return caption;
            }
        }

        public ControlType ControlType
        {
            get
            {
                // A VALUES keyword wins over the data type, so a field of type L with VALUES still
                // gets radio buttons; everything else gets a text box.
                foreach (Keyword keyword in Definition.Keywords)
                {
                    if (keyword.Name == "VALUES")
                        return ControlType.lookRadioButtonControl;
                }

                if (Definition.DataType == "L")
                    return ControlType.lookCheckBoxControl;

                return ControlType.lookTextBoxControl;
            }
        }

        public int Length
        {
            get { return Definition.Length; }
        }

        public ImageSource Image
        {
            get
            {
                // The resource name is built from the enum member's name: lookTextBoxControl gives
                // looklookTextBoxControlImage. lookUnknownImage is the second name passed along
                // with it.
                return
                    Utilities.UI.ResourceHelper.LoadImage(
                        "look" + ControlType.ToString() + "Image",
                        "lookUnknownImage"
                    );
            }
        }

        public ImageSource KeyImage
        {
            get
            {
                // A KeyIndex of 0 gives no image; any other value loads lookKeyImage.
                return Definition.KeyIndex == 0
                    ? null
                    : Utilities.UI.ResourceHelper.LoadImage(
                        "lookKeyImage",
                        "lookUnknownImage"
                    );
            }
        }
    }
}
