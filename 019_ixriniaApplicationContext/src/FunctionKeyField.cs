/*
 * Defines a function-key control on a Screen that, when clicked, opens its OnClick target and can
 * then submit a host key. OutputKey is stored as a short and falls back to the HostField's key; a
 * stored or default code of 0 reads as Enter. Changing OnClick, SendKey or Text writes the current
 * effective OutputKey back through SetShort. Position and size are hidden from the property
 * browser, and the ParentID and ZOrder setters discard assignments.
 */
using System;
using System.ComponentModel;
using ixrinia.Fields;
using ixrinia.Configuration;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Objects;
using ClearFields = ixrinia.Fields.FieldPropertyCodes;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.FunctionKey)]
    [ControlType(ControlType.FunctionKeyField, true)]
    [ControlDesigner("FunctionKeyControlDesigner")]
    [ControlSizing(ControlSizingMode.SizeToFont)]
    public class FunctionKeyField : Field, IFunctionKeyField
    {
        /// <summary>
        /// Creates a new HostField of type Key on the screen's HostScreen; Clone uses this
        /// overload.
        /// </summary>
        public FunctionKeyField(Screen screen) : this(screen, new HostField(screen.HostScreen){Type = FieldType.Key})
        {
        }

        public FunctionKeyField(Screen screen, HostField hostField) : base(screen, hostField)
        {
        }

        [PropertyCategory("Appearance")]
        [Description("Gets the foreground (text) color of the control.")]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(ClearFields.ForeColor)]
        public LookColor ForeColor
        {
            // Read-only: the colour is always ForeColorDefault, and no value is stored.
            get { return ForeColorDefault; }
        }

        [Browsable(false)]
        public override int Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        [Browsable(false)]
        public override int Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

        [Browsable(false)]
        public override bool Locked
        {
            get { return base.Locked; }
            set { base.Locked = value; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ClearFields.OnClick)]
        public string OnClick
        {
            get
            {
                return (string)this[nameof(OnClick)];
            }
            set
            {
                // The comparison skips the write and the OutputKey rewrite when the new value
                // equals the current one.
                if (value != OnClick)
                {
                    this[nameof(OnClick)] = value; 
                    // Writes the currently effective OutputKey, including any fallback to the host
                    // key, under the OutputKey property code each time OnClick changes.
                    SetShort(ClearFields.OutputKey, (Int16)OutputKey);
                }
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the key to be sent to the host when clicked.")]
        [DefaultValue(13)]
        [PropertyCode(ClearFields.OutputKey)]
        [TypeConverter(typeof(EnumConverter<AidKey>))]
        public AidKey OutputKey
        {
            get
            {
                // Reads the stored value and falls back to OutputKeyDefault; Convert.ToInt16
                // throws OverflowException if the stored object is outside the short range.
                var code = Convert.ToInt16(this[nameof(OutputKey), OutputKeyDefault]);
                // A code of 0 means Enter, so a host field whose Key is 0 and a field with no
                // stored key both give AidKey.Enter.
                return code == 0 ? AidKey.Enter : (AidKey) code;
            }
            set
            {
                // Stored as a short, matching the Int16 conversion the getter applies.
                this[nameof(OutputKey)] = Convert.ToInt16(value);
            }
        }

        private short OutputKeyDefault
        {
            get
            {
                // Casts the host field's Key to short so it can serve as the indexer's fallback
                // for OutputKey.
                return (Int16)this.HostField.Key;
            }
        }

		[Browsable(false)]
        public override int ParentID
        {
            get { return base.ParentID; }
            // Assignments are discarded, so ParentID always reflects the base value.
            set { }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name.")]
        [DefaultValue("")]
        [PropertyCode(ClearFields.Picture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        [SupportedProductAttribute(SupportedProduct.WebStation)]
        public override string Picture
        {
            get
            {
                return base.Picture;
            }
            set
            {
                base.Picture = value;
            }
        }

        string IFunctionKeyField.Picture
        {
            get
            {
                return Picture;
            }
            set
            {
                Picture = value;
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the specified OutputKey is sent back to the host.")]
        [DefaultValue(true)]
        [PropertyCode(ClearFields.SendKey)]
        public virtual bool SendKey
        {
            get { return (bool)this[nameof(SendKey)]; }
            set
            {
                if (value != SendKey)
                {
                    this[nameof(SendKey)] = value;
                    // As with OnClick, a real change re-stores the effective OutputKey.
                    SetShort(ClearFields.OutputKey, (Int16)OutputKey);
                }
            }
        }

        bool IFunctionKeyField.SendKey
        {
            get
            {
                return SendKey;
            }
            set 
            {
                SendKey = value;
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the text of the control.")]
        [DefaultValue("Text")]
        [PropertyCode(ClearFields.Text)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (value != Text)
                {
                    // SetText stores under the Text property code; the OutputKey rewrite and the
                    // Summary notification follow only when the text actually changed.
                    SetText(ClearFields.Text, value);
                    SetShort(ClearFields.OutputKey, (Int16)OutputKey);
                    // The Summary notification is raised only for a key with no Name.
                    if (String.IsNullOrEmpty(Name)) OnPropertyChanged("Summary");
                }
            }
        }

        string ITextFacet.Text
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value;
            }
        }

        int ITextFacet.MaxLength
        {
            get
            {
                // Always reports 0, and the setter below throws InvalidOperationException, so
                // callers through ITextFacet cannot set a length limit.
                return 0;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        [Browsable(false)]
        public override int Top
        {
            get { return base.Top; }
            set { base.Top = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.FunctionKeyField)]
        [PropertyCode(ClearFields.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            get
            {
                return ControlType.FunctionKeyField;
            }
        }

        [Browsable(false)]
        public override int Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        public override int ZOrder
        {
            get { return base.ZOrder; }
            // ZOrder assignments are ignored, so the base value is the only one ever reported.
            set { }
        }

        bool ITextFacet.Validate(ref string text, out Exception exception)
        {
            // Validation goes through ValidateText, which may rewrite the text through the ref
            // parameter and report an exception through the out parameter.
            return ValidateText(ref text, out exception);
        }

        public override Field Clone()
        {
            // The clone gets its own new Key HostField, and Copy then brings over this key's
            // state.
            var clone = new FunctionKeyField(Screen);
            clone.Copy(this);
            return clone;
        }

        public override DisplayCategory DisplayCategory
        {
            get { return DisplayCategory.EXTENDED; }
        }

        public void Click()
        {
            // Without a Screen, Click does nothing at all: no hyperlink is opened and no key is
            // sent.
            if (Screen == null) return;
            // The OnClick target is opened before any key submission, so it runs even when SendKey
            // is false.
            OpenHyperlink(OnClick);
            var b = (short)OutputKey;
            // Enum.ToObject keeps the numeric code even when HostKey has no member with that
            // value, so the short is passed on unchanged.
            var key = (HostKey)Enum.ToObject(typeof(HostKey), b);
            // The key is submitted to the Screen only when SendKey is true.
            if (SendKey) this.Screen.SubmitEvent(key);
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            get { return base.ObjectName; }
        }
    }
}
