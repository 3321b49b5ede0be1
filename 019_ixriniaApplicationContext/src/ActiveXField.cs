/*
 * Wraps an ActiveX control as a screen field whose property set grows at runtime. Once a COM
 * object is assigned, a FieldComObject builds meta info that merges the fixed properties declared
 * here with the COM object's own members, and ObjectMetaInfo returns that merged set instead of
 * the static one. Generated COM properties are read from the COM object and written to both the
 * property bag and the COM object. Generated event properties live only in the bag, keyed by
 * property code. Assigning a COM object replays every stored bag value that maps to a COM member,
 * so values set before the object existed still reach it.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Recognition;
using ixrinia.Utilities.COM;
using ixrinia.Objects;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ixrinia.Objects.ObjectClass.Core), ControlType(ixrinia.Objects.ControlType.ActiveX, true)]
    public sealed class ActiveXField : Field, IActiveXField
    {
        /// <summary>
        /// Creates a fresh host field of type ActiveX on the screen's host screen; Clone uses this
        /// path.
        /// </summary>
        public ActiveXField(Screen screen) :
            this(screen, new HostField(screen.HostScreen) { Type = FieldType.ActiveX })
        {
        }

        /// <summary>
        /// Backing field for Error; it starts empty rather than null.
        /// </summary>
        private string m_Error = string.Empty;
        public ActiveXField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        #region PropertyHandlers

        [PropertyCategory("Misc"),
        Description("Displays the ActiveX control's About Box."),
        PropertyCode(ActiveXPropertyCodes.ZZAboutBox),
        PropertyEditor("ActiveXAboutBoxPropertyEditor"),
        ParenthesizePropertyName, DesignOnly(true), DontSave]
        public string AboutBox
        {
            // The getter always returns empty, and DontSave keeps it out of persisted state; only
            // the attached editor gives the property meaning in the designer.
            get { return string.Empty;  }
        }

        [PropertyCategory("Misc"),
        Description("Gets or sets the ActiveX class ID."), DefaultValue(""),
        PropertyCode(ActiveXPropertyCodes.ClassId), ReadOnly(true)]
        public string CLSID
        {
            // FieldComObject reads CLSID when the COM object is wrapped, to set the display name.
            // So CLSID must be set before ComObject for the name to appear.
            get { return (string)this[nameof(CLSID)]; }
            set { this[nameof(CLSID)] = value; }
        }

        [Browsable(false)]
        public object ComObject
        {
            get { return m_ComObject?.ComObject; }
            set
            {
                // Assigning null only drops the wrapper and raises no PropertyChanged, unlike the
                // non-null path.
                if (value == null)
                {
                    // Just unregister the current com object.
                    m_ComObject = null;
                }
                else
                {
                    // If wrapping or the value replay throws, the field is left with no COM object
                    // and the exception propagates. PropertyChanged is still raised through
                    // finally in both outcomes.
                    try
                    {
                        // Register the new com object.
                        m_ComObject = new FieldComObject(CLSID, value);

                        // Initialize the just created com object by applying all runtime values to it.
                        InitializeComObject();
                    }
                    catch (Exception)
                    {
                        m_ComObject = null;
                        throw;
                    }
                    finally
                    {
                        OnPropertyChanged(nameof(ComObject));
                    }
                }
            }
        }

        [Browsable(false)]
        public override string CssClass
        {
            get
            {
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        [Browsable(false)]
        public ObjectMetaInfo CustomMetaInfo
        {
            get
            {
                // Null while no COM object is attached, which makes ObjectMetaInfo fall back to
                // the static meta info.
                return m_ComObject?.ObjectMetaInfo;
            }
        }

        public string Error
        {
            get
            {
                return m_Error;
            }

            set
            {
                SetProperty(ref m_Error, value);
            }
        }

        [PropertyCategory(PropertyCategory.Behaviour),
        Description("Gets or sets the ActiveX license???"), DefaultValue(""),
        PropertyCode(ActiveXPropertyCodes.LicenseKey)]
        public string License
        {
            get { return (string)this[nameof(License)]; }
            set { this[nameof(License)] = value; }
        }

        [PropertyCategory("Misc"),
        Description("Displays the ActiveX control's custom property pages."),
        PropertyCode(ActiveXPropertyCodes.ZZPropertyPages),
        PropertyEditor("ActiveXPropertyPagesPropertyEditor"),
        ParenthesizePropertyName, DesignOnly(true), DontSave]
        public string PropertyPages
        {
            get { return string.Empty;  }
        }

        [PropertyCategory(PropertyCategory.Behaviour),
        Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."),
        DefaultValue(true), PropertyCode(FieldPropertyCodes.TabStop), Advanced]
        public override bool TabStop
        {
            // Falls back to TabStopDefault when no value has been stored.
            get { return (bool)this[nameof(TabStop), TabStopDefault]; }
            set { this[nameof(TabStop)] = value; }
        }


        [PropertyCategory("Misc"),
        Description("Gets the control's type."),
        DefaultValue(FieldType.ActiveX), PropertyCode(FieldPropertyCodes.Type),
        TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ControlType>)), Advanced]
        public override ControlType Type
        {
            // Fixed, and there is no setter, so the control type of this field cannot be changed.
            get { return ControlType.ActiveX; }
        }
        #endregion

        public override Field Clone()
        {
            // The clone gets its own new host field, and Copy then transfers this field's state
            // onto it.
            ActiveXField field = new ActiveXField(Screen);
            field.Copy(this);
            return field;
        }

        public override ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // Precedence: the COM-derived meta info when a COM object is attached, otherwise
                // the base meta info, computed once and cached in m_ObjectMetaInfo.
                return CustomMetaInfo ?? (m_ObjectMetaInfo ?? (m_ObjectMetaInfo = base.ObjectMetaInfo));
            }
        }

        internal override Size GetDefaultSize()
        {
            return new Size(80, 80);
        }

        private void InitializeComObject()
        {
            // Runs right after m_ComObject is assigned, so CustomMetaInfo is non-null here. Bag
            // entries with no matching meta info are skipped, and so are those without a
            // COMAttribute, such as fixed properties, so only real COM members receive values.
            foreach (var kv in PropertyBag.Properties)
            {
                PropertyMetaInfo propertyMetaInfo = CustomMetaInfo.Properties[kv.Key];
                if (propertyMetaInfo == null)
                    continue;

                // Make sure that the dynamic meta info property can be mapped to a com property
                if (!(propertyMetaInfo.Attributes[typeof(COMAttribute)] is COMAttribute))
                    continue;

                // This also writes the value back into the bag before pushing it to the COM
                // object.
                SetComPropertyValue(propertyMetaInfo, kv.Value.Value);
            }
        }

        internal static object GetPropertyBagValue(PropertyMetaInfo propertyMetaInfo, object instance)
        {
            // Static adapter with the delegate shape FieldComObject uses for event properties; it
            // yields null when the instance is not an ActiveXField.
            return (instance as ActiveXField)?.GetPropertyBagValue(propertyMetaInfo);
        }

        private object GetPropertyBagValue(PropertyMetaInfo propertyMetaInfo)
        {
            // The bag is keyed by the property code narrowed to ushort; a missing entry reads as
            // null.
            var property = PropertyBag.Find((ushort)propertyMetaInfo.PropertyCode);
            return property != null ? property.Value : null;
        }

        internal static void SetPropertyBagValue(PropertyMetaInfo propertyMetaInfo, object instance, object value)
        {
            (instance as ActiveXField)?.SetPropertyBagValue(propertyMetaInfo, value);
        }

        private void SetPropertyBagValue(PropertyMetaInfo propertyMetaInfo, object value)
        {
            // The type code is passed along so the bag entry records how the value is typed.
            PropertyBag.Set((ushort)propertyMetaInfo.PropertyCode, propertyMetaInfo.PropertyTypeCode, value);
        }

        internal static object GetComPropertyValue(PropertyMetaInfo propertyMetaInfo, object instance)
        {
            var activeXField = instance as ActiveXField;
            string propertyMetaInfoName = propertyMetaInfo.Name;
            // A COM member that clashes with a fixed property is exposed as, for example,
            // "AX_TabStop". Dropping the three prefix characters gives back "TabStop", the name
            // the COM object knows.
            if (propertyMetaInfoName.StartsWith("AX_", StringComparison.Ordinal))
            {
                // Name mangling - see FieldComObject.CreatePropertiesPropertyMetaInfo
                propertyMetaInfoName = propertyMetaInfoName.Substring(3);
            }

            return activeXField?.m_ComObject.GetComPropertyValueBase(propertyMetaInfo, propertyMetaInfoName);
        }

        internal static void SetComPropertyValue(PropertyMetaInfo propertyMetaInfo, object instance, object value)
        {
            var activeXField = instance as ActiveXField;
            if (activeXField != null)
            {
                // The bag and the COM object are updated first. The bag entry is then looked up,
                // flagged as changed, and PropertyChanged is raised under the meta-info name,
                // which may be the prefixed one.
                activeXField.SetComPropertyValue(propertyMetaInfo, value);
                activeXField.PropertyBag.Find((ushort)propertyMetaInfo.PropertyCode).HasChanged = true;
                activeXField.OnPropertyChanged(propertyMetaInfo.Name);
            }
        }

        void SetComPropertyValue(PropertyMetaInfo propertyMetaInfo, object value)
        {
            // The bag is written before the COM object, so the stored value is kept even if the
            // COM call throws.
            SetPropertyBagValue(propertyMetaInfo, value);

            // Note: From now on the property name must really match exactly the ones on the com object!
            m_ComObject.SetComPropertyValueBase(propertyMetaInfo, value);
        }

        #region IObjectMetaInfoAccessor

        string IObjectMetaInfoAccessor.ObjectName
        {
            get { return ObjectName; }
        }

        #endregion

        /// <summary>
        /// Wrapper around the live COM object; null when none is attached.
        /// </summary>
        FieldComObject m_ComObject;
    }
}
