/*
 * Header variant of a grid cell field. Text passes straight through to the base, and Clone builds
 * a new instance on a fresh host field of the same host type, then copies state from this one.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;

using System.ComponentModel;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.DataGridCell)]
    [Browsable(false)]
    public class DataGridHeaderField : DataGridCellField
    {
        public DataGridHeaderField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {

        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the text content of the control.")]
        [DefaultValue(nameof(DataGridHeaderField.Text))]
        [PropertyCode(FieldPropertyCodes.FldPrpText)]
        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
            }
        }

        [Browsable(false)]
        public override Field Clone()
        {
            // The clone gets its own HostField on the same host screen instead of sharing this
            // one's; only Type is set on it before Copy(this) runs.
            DataGridHeaderField clone = new DataGridHeaderField(this.Screen, new HostField(Screen.HostScreen) { Type = HostField.Type});
            clone.Copy(this);
            return clone;
        }
    }
}
