/*
 * Supplies a combo-box field whose drop-down list is the screen's shared command list in
 * Screen.Settings.Commands. Update lets the base field process the key first, then adds any
 * non-empty text the host field produced to that list and announces a DesignerList change, so
 * later reads through ListCount and GetPropertyValue see the new entry. Clone builds a new field
 * on the same screen and copies this one's state into it.
 */
namespace ixrinia.ApplicationContext
{
    public class CommandEntryField : ixrinia.ApplicationContext.ComboBoxField, ixrinia.Fields.ICommandEntryField
    {
        public override int ListCount
        {
            get
            {
                return this.Screen.Settings.Commands.Count;
            }
        }
        protected override string DesignerListDefault
        {
            get
            {
                // Design-time list text is the command history joined with semicolons: a history
                // of "LOGON" and "LIST" gives "LOGON;LIST", and an empty history gives an empty
                // string.
                return string.Join(";", base.Screen.Settings.Commands.History);
            }
        }
        public override ixrinia.ApplicationContext.Field Clone()
        {
            ixrinia.ApplicationContext.CommandEntryField field = new ixrinia.ApplicationContext.CommandEntryField(this.Screen);
            field.Copy(this);
            return field;
        }
        public CommandEntryField(ixrinia.ApplicationContext.Screen screen) : this(screen, new ixrinia.Recognition.HostField(screen.HostScreen)
        {
            Type = ixrinia.Objects.FieldType.CommandEntry
        })
        {
        }
        public CommandEntryField(ixrinia.ApplicationContext.Screen screen, ixrinia.Recognition.HostField hostField) : base(screen, hostField)
        {
        }
        public override void Update(ixrinia.Communications.IDisplayHostSession session, ixrinia.Utilities.VirtualKey virtualKey, bool isAutoEnter)
        {
            base.Update(session, virtualKey, isAutoEnter);
            // Only a real key press (a non-zero virtual key) or an automatic enter counts as
            // submitting a command. base.Update runs first, so OutputText already reflects this
            // update.
            if (virtualKey != 0 || isAutoEnter)
            {
                string outputText = base.HostField.OutputText;
                if (!string.IsNullOrEmpty(outputText))
                {
                    this.Screen.Settings.Commands.AddRecent(outputText);
                    this.OnPropertyChanged("DesignerList");
                }
            }
        }
        public override object GetPropertyValue(string propertyName, int[] index)
        {
            ixrinia.Objects.PropertyMetaInfo propertyMetaInfo;
            // When the meta-info lookup fails, null is returned and the base lookup is not
            // consulted.
            if (!base.TryGetPropertyMetaInfo<string>(propertyName, out propertyMetaInfo))
            {
                return null;
            }
            switch ((ixrinia.Fields.FieldPropertyCodes)propertyMetaInfo.PropertyCode)
            {
                case ixrinia.Fields.FieldPropertyCodes.List:
                case ixrinia.Fields.FieldPropertyCodes.ItemData:
                    // List and ItemData both return the command at index[0], so index must hold at
                    // least one element in the range 0 to ListCount-1.
                    return base.ConvertValue(propertyMetaInfo, this.Screen.Settings.Commands[index[0]]);
                default:
                    return base.GetPropertyValue(propertyName, index);
            }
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
