/*
 * Defines the screen's content placeholder control, which carries the CannotDelete attribute. Its
 * type is fixed and its background color is never stored. The BackColor getter derives the color
 * from the Transparent flag and the owning screen's default color, so the Transparent setter
 * raises a BackColor change to keep views current. A newly placed placeholder is 636 by 357.
 */
namespace ixrinia.ApplicationContext
{
    [ixrinia.Objects.ObjectClass(ixrinia.Objects.ObjectClass.Building)]
    [ixrinia.Objects.ControlType(ixrinia.Objects.ControlType.ContentPlaceholder, true)]
    [ixrinia.Objects.CannotDelete]
    public class ContentPlaceholderField : ixrinia.ApplicationContext.Field, ixrinia.Fields.IContentPlaceholderField
    {
        public ContentPlaceholderField(ixrinia.ApplicationContext.Screen screen) : this(screen, new ixrinia.Recognition.HostField(screen.HostScreen)
        {
            Type = ixrinia.Objects.FieldType.ContentPlaceholder
        })
        {
        }
        public ContentPlaceholderField(ixrinia.ApplicationContext.Screen screen, ixrinia.Recognition.HostField hostField) : base(screen, hostField)
        {
        }
        [ixrinia.Objects.PropertyCategory("Misc")]
        [System.ComponentModel.Description("Gets the control's type.")]
        [System.ComponentModel.DefaultValue(ixrinia.Objects.ControlType.ContentPlaceholder)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.TypeInt)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Objects.ControlType>))]
        public override ixrinia.Objects.ControlType Type
        {
            get
            {
                return ixrinia.Objects.ControlType.ContentPlaceholder;
            }
        }
        [System.ComponentModel.Description("Gets the background color of the control.")]
        [System.ComponentModel.DefaultValue("0x00ffffff")]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.LookColorConverter))]
        public override ixrinia.Utilities.LookColor BackColor
        {
            get
            {
                if (!this.Transparent)
                {
                    // A non-transparent placeholder takes the screen's default back color. The
                    // object cast makes the null check a reference comparison, bypassing any ==
                    // overload on LookColor. When the screen has no default, the field's own
                    // BackColorDefault is used.
                    var backColor = this.Screen.BackColorDefault;
                    if ((object)backColor == null)
                    {
                        return this.BackColorDefault;
                    }
                    return backColor;
                }
                return ixrinia.Utilities.LookColor.Transparent;
            }
            set
            {
                // The background color can only be derived, and assigning it throws, so callers
                // must change Transparent or the screen default instead.
                throw new System.NotImplementedException("'ContentPlaceholderField' does not support 'BackColor' setter.");
            }
        }
        [ixrinia.Objects.PropertyCategory("Behaviour")]
        [System.ComponentModel.Description("Gets or sets whether the content placeholder is transparent.")]
        [System.ComponentModel.DefaultValue(false)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.Transparent)]
        public bool Transparent
        {
            get
            {
                return base.GetBoolean(ixrinia.Fields.FieldPropertyCodes.Transparent, false);
            }
            set
            {
                base.SetBoolean(ixrinia.Fields.FieldPropertyCodes.Transparent, value);
                // BackColor depends on Transparent, so its change notice is raised here, after the
                // new value is stored.
                this.OnPropertyChanged("BackColor");
            }
        }
        [System.ComponentModel.Browsable(false)]
        public override ixrinia.ApplicationContext.Field Clone()
        {
            // The one-argument constructor gives the clone its own new host field of type
            // ContentPlaceholder; Copy then brings over this field's settings.
            ixrinia.ApplicationContext.ContentPlaceholderField field = new ixrinia.ApplicationContext.ContentPlaceholderField(this.Screen);
            field.Copy(this);
            return field;
        }
        internal override System.Drawing.Size GetDefaultSize()
        {
            return new System.Drawing.Size(636, 357);
        }
        string ixrinia.Objects.IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return base.ObjectName;
            }
        }
    }
}
