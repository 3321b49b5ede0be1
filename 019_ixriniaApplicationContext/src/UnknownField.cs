/*
 * A Field of unknown type. Given only a screen, it creates a HostField on the screen's host screen
 * with Type set to FieldType.Unknown; Clone makes such a field on the same screen and copies this
 * field's state into it.
 */
using System.ComponentModel;
using ixrinia.Objects;
using ixrinia.Fields;
using ixrinia.Recognition;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Unknown), Browsable(false)]
    public class UnknownField : Field
    {
        #region Constructor
        
        public UnknownField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) { Type = FieldType.Unknown })
        {
        }

        public UnknownField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        #endregion

        #region Methods
        [Browsable(false)]
        public override Field Clone()
        {
            var newField = new UnknownField(Screen);
            newField.Copy(this);
            return newField;
        }
        #endregion
    }
}
