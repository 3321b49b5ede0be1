/*
 * Presents one property of one or more selected objects as a single property-grid row, merging
 * their values and tracking how each object's value differs from its default. Each object is
 * wrapped in an InstanceDescriptor that listens for that object's change notifications; when one
 * arrives, the cached merged value is cleared, bindings are notified and the restriction is
 * recomputed. Reading Value queries every object and either caches one common value or flags
 * multiple values. Setting Value converts the value and writes it to each object in turn,
 * validating and raising the change callback after each write. The in-place editor is picked by
 * name, created lazily and rebuilt when the link changes; Dispose detaches the listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Rows sort by display name through CompareTo; Dispose must be called to unsubscribe from the
    /// objects' PropertyChanged events.
    /// </summary>
    public class PropertyItem : PropertyBase, IComparable, IDisposable
    {
        /// <summary>
        /// One descriptor per merged object, kept in the order they were added; IsLinkable and
        /// GetEffectiveRestriction look only at the first entry.
        /// </summary>
        private readonly List<InstanceDescriptor> m_Instances;
        /// <summary>
        /// Metadata of the first object added; the display name, editor choice and restriction
        /// checks all come from it, even when later objects bring their own metadata.
        /// </summary>
        private readonly PropertyMetaInfo m_PropertyMetaInfo;
        /// <summary>
        /// When non-null, PropertyEditorTypeName returns LinkedPropertyEditor and ChangedImage
        /// shows the link image.
        /// </summary>
        private object m_LinkedProperty;
        /// <summary>
        /// Cached merged value; null means the next read of Value re-queries every object. The
        /// cache is also null when the objects differ or their common value is null, so those rows
        /// re-query on every read.
        /// </summary>
        private object m_CommonValue;
        private bool m_IsMultipleValues;
        private PropertyEditor m_PropertyEditor;
        private Control m_PropertyEditorControl;
        /// <summary>
        /// Shared by all rows and each filled on first use by ChangedImage.
        /// </summary>
        private static ImageSource s_ChangedImage;
        private static ImageSource s_ChangedWarningImage;
        private static ImageSource s_ChangedErrorImage;
        private static ImageSource s_UnchangedImage;
        private static ImageSource s_LinkedImage;
        /// <summary>
        /// Optional; when null, writes and resets still happen but nobody is told about them.
        /// </summary>
        private ValueChangedDelegate ValueChangedCallback { get; }
        /// <summary>
        /// Optional; when null, Validate always succeeds and clears Error.
        /// </summary>
        private ValidateDelegate ValidateCallback { get; }
        public PropertyCategory Category { get; }

        public string Name => m_PropertyMetaInfo.Name;
        public int Code => m_PropertyMetaInfo.PropertyCode;
        public string DisplayName => m_PropertyMetaInfo.DisplayName;
        public string Description => m_PropertyMetaInfo.Description;

        string m_Error = string.Empty;

        public string Error
        {
            get => m_Error;
            // IsInvalid and ChangedImage are both computed from Error, so they are passed along
            // for change notification.
            set => SetProperty(ref m_Error, value, nameof(IsInvalid), nameof(this.ChangedImage));

        }

        /// <summary>
        /// The list of objects represented by this instance (merged).
        /// </summary>
        public List<object> Objects
        {
            get
            {
                // A new list is built on each read, so changing it does not alter the merged
                // objects.
                var result = new List<object>(m_Instances.Count);
                foreach (InstanceDescriptor instanceDescriptor in m_Instances)
                {
                    result.Add(instanceDescriptor.Instance);
                }

                return result;
            }
        }

        /// <summary>
        /// The property editor for property inplace editing
        /// </summary>
        public PropertyEditor PropertyEditor
        {
            get
            {
                // Reused until the LinkedProperty setter clears it.
                if (m_PropertyEditor != null)
                {
                    return m_PropertyEditor;
                }

                var editorTypeName = this.PropertyEditorTypeName;
                // The editor is looked up by simple name in this assembly under the
                // ixrinia.Designer namespace. It must have a constructor that takes a
                // PropertyItem; an unknown name ends in the exception below.
                var editorType     = Assembly.GetExecutingAssembly().GetType("ixrinia.Designer." + editorTypeName);
                if (editorType != null)
                {
                    // The editor's constructor receives this row; if no constructor takes a
                    // PropertyItem, Activator.CreateInstance throws.
                    var parameters = new object[] { this };
                    m_PropertyEditor = (PropertyEditor)Activator.CreateInstance(editorType, parameters);
                }

                if (m_PropertyEditor == null)
                {
                    throw new Exception("Unable to create property editor (" + editorTypeName + ")");
                }

                return m_PropertyEditor;
            }
        }

        /// <summary>
        /// The editor to use for this property for property inplace editing in the IDE
        /// </summary>
        public Control PropertyEditorControl
        {
            get
            {
                // Built once from the editor and cached; it is cleared together with the editor
                // when the link changes, so bindings pick up a new control.
                if (m_PropertyEditorControl == null && this.PropertyEditor != null)
                {
                    m_PropertyEditorControl = this.PropertyEditor.GetEditor();
                }

                return m_PropertyEditorControl;
            }
        }

        /// <summary>
        /// Precedence: an explicit name in the metadata, then bool, writable integer, enum,
        /// LookColor, ComStdFont, the Events category, password text and finally string. A link
        /// overrides all of these. For example, a writable int gets IntegerPropertyEditor, but a
        /// read-only int falls through to StringPropertyEditor unless its category is Events or it
        /// is marked as a password.
        /// </summary>
        public string PropertyEditorTypeName
        {
            get
            {
                string name;

                if (!string.IsNullOrEmpty(m_PropertyMetaInfo.PropertyEditorTypeName))
                {
                    name = m_PropertyMetaInfo.PropertyEditorTypeName;
                }
                else if (PropertyType == typeof(bool))
                {
                    name = "BooleanPropertyEditor";
                }
                else if (IsWritable && (PropertyType == typeof(int) || PropertyType == typeof(short) || PropertyType == typeof(long)))
                {
                    name = "IntegerPropertyEditor";
                }
                else if (PropertyType.IsEnum)
                {
                    name = "EnumPropertyEditor";
                }
                else if (PropertyType == typeof(LookColor))
                {
                    name = "ColorPropertyEditor";
                }
                else if (PropertyType == typeof(ComStdFont))
                {
                    name = "ComStdFontPropertyEditor";
                }
                else if (Category != null && Category.Name == "Events")
                {
                    name = "EventPropertyEditor";
                }
                else
                {
                    // The attribute table is indexed by type, and the as-cast yields null when the
                    // attribute is absent.
                    var passwordPropertyTextAttribute = m_PropertyMetaInfo.Attributes[typeof(PasswordPropertyTextAttribute)] as PasswordPropertyTextAttribute;
                    if (passwordPropertyTextAttribute != null && passwordPropertyTextAttribute.Password)
                    {
                        name = "PasswordPropertyEditor";
                    }
                    else
                    {
                        name = "StringPropertyEditor";
                    }
                }

                // Checked last so a linked property always gets the link editor, whatever its
                // type.
                if (m_LinkedProperty != null)
                {
                    name = "LinkedPropertyEditor";
                }

                return name;
            }
        }

        public bool IsAdvanced => m_PropertyMetaInfo.IsAdvanced;

        public bool IsDesignTimeOnly => m_PropertyMetaInfo.DesignTimeOnly;

        /// <summary>
        /// Whether the property can be linked to a field
        /// </summary>
        public bool IsLinkable
        {
            get
            {
                // The checks run in order and the first failing one decides. Read-only properties,
                // mixed values, the Name property, an empty selection and objects that are not
                // IField instances with a screen are never linkable.
                if (m_PropertyMetaInfo.IsReadOnly)
                {
                    return false;
                }

                if (m_IsMultipleValues)
                {
                    return false;
                }

                if (m_PropertyMetaInfo.Name == nameof(IField.Name))
                {
                    return false;
                }

                if (m_Instances.Count == 0)
                {
                    return false;
                }

                var field = m_Instances[0].Instance as IField;
                if (field?.Screen == null)
                {
                    return false;
                }

                if (!field.Screen.IsGeneratedForm)
                {
                    // hand coded forms can use linked properties for everything
                    return true;
                }

                // for generated forms, design time only properties are linkable if there is a corresponding public property

                if (m_PropertyMetaInfo.DesignTimeOnly)
                {
                    // A design-time-only property whose name equals its display name has no public
                    // counterpart and cannot be linked.
                    if (m_PropertyMetaInfo.Name == m_PropertyMetaInfo.DisplayName)
                    {
                        return false;
                    }

                    // Another property must share this display name, have a different name, and be
                    // both writable and not design-time-only. If ObjectMetaInfo is null, the ?.
                    // chain gives null and the property is not linkable.
                    if (field.ObjectMetaInfo?.Properties.FirstOrDefault(
                        p => !p.DesignTimeOnly && !p.IsReadOnly && p.Name != this.Name &&
                        p.DisplayName == this.DisplayName) == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets expression for linked property.
        /// Setting the expression is a composite operation that 
        /// performs the linking and unlinking.
        /// </summary>
        public object LinkedProperty
        {
            get => m_LinkedProperty;
            set
            {
                // Work is done only when SetProperty reports a change. Dropping the cached editor
                // and control makes the next read re-run PropertyEditorTypeName, so linking or
                // unlinking swaps to or from LinkedPropertyEditor.
                if (SetProperty(ref m_LinkedProperty, value))
                {
                    m_PropertyEditor = null;
                    m_PropertyEditorControl = null;
                    OnPropertyChanged(nameof(PropertyEditorControl));
                    OnPropertyChanged(nameof(this.ChangedImage));
                }
            }
        }

        /// <summary>
        /// Gets a value that indicates that value cannot be changed for property.
        /// </summary>
        public bool IsReadOnly => m_PropertyMetaInfo.IsReadOnly;

        /// <summary>
        /// Gets a value that indicates that value can be changed for property.
        /// </summary>
        public bool IsWritable => !m_PropertyMetaInfo.IsReadOnly;

        /// <summary>
        /// Gets a value that indicates if property items should be sorted in property grid.
        /// </summary>
        public bool IsSorted => m_PropertyMetaInfo.IsSorted;

        /// <summary>
        /// Gets a value that indicates if property items is can be set.
        /// </summary>
        public bool IsInvalid => string.IsNullOrEmpty(Error) == false ||
                                 Restriction == Restrictions.Obsolete ||
                                 Restriction == Restrictions.ObsoleteValue;

        /// <summary>
        /// Gets a value indicating whether the property value is a common value one or more object instances.
        /// </summary>
        public bool IsMultipleValues
        {
            get => m_IsMultipleValues;
            // Set by the Value getter after merging and cleared by the Value setter once every
            // object has been written.
            set => SetProperty(ref m_IsMultipleValues, value);
        }

        /// <summary>
        /// Gets the <see cref="Type"/> of the property.
        /// </summary>
        public Type PropertyType => m_PropertyMetaInfo.PropertyType;

        public object Value
        {
            get
            {
                // A cached non-null value is returned without touching the objects or re-running
                // validation.
                if (m_CommonValue != null)
                {
                    return m_CommonValue;
                }

                // Select is lazy: the lambda runs once per object inside Distinct().Count() and
                // again for the first object in FirstOrDefault, so GetValue and Validate can run
                // more than once per read.
                IEnumerable<object> results = m_Instances.Select(
                    id => {
                        object result;

                        try
                        {
                            result = id.MetaInfo.GetValue(id.Instance);
                            Validate(id.Instance, id.MetaInfo.Name);
                        }
                        catch (Exception error)
                        {
                            // Reflection wraps getter exceptions; unwrapping shows the getter's
                            // own message in Error.
                            if (error is TargetInvocationException)
                            {
                                error = error.InnerException;
                            }

                            Error  = error?.Message;
                            // The placeholder string takes part in the comparison below, so one
                            // failing object among working ones yields multiple values.
                            result = "<Error>";
                        }

                        return result;
                    });

                // Compares with default equality. Two objects returning 5 and 5 give one distinct
                // value, so 5 is cached and returned; 5 and 7 give two, so IsMultipleValues
                // becomes true and null is returned. With no objects, the else branch returns
                // null.
                if (m_Instances.Count > 0 && results.Distinct().Count() != 1)
                {
                    IsMultipleValues = true;
                    m_CommonValue    = null;
                }
                else
                {
                    IsMultipleValues = false;
                    m_CommonValue    = results.FirstOrDefault();
                }

                return m_CommonValue;
            }
            set
            {
                // Re-assigning an equal non-null value is a no-op, but null always goes through,
                // even when null is already cached.
                if (value != null && value.Equals(m_CommonValue))
                {
                    return;
                }

                m_CommonValue = value;
                foreach (var instance in m_Instances)
                {
                    // Read before the write so the change callback can report what was replaced; a
                    // failing getter yields the "<Error>" placeholder.
                    object oldValue = instance.GetValueNoThrow();

                    try
                    {
                        // Taken before the write. If the property was at its default beforehand,
                        // the callback gets null as the old value.
                        bool canResetValue = CanResetValue;

                        // TrySetValue may replace value with the converted or read-back value, and
                        // that replacement is what the next object receives. For example, a string
                        // "12" written to an int property becomes 12 for the first object, and
                        // later objects get the int directly.
                        if (instance.TrySetValue(ref value))
                        {
                            // A validation failure stops the loop: earlier objects keep the new
                            // value, later ones are not written, and Error holds the message.
                            if (!Validate(instance.Instance, instance.MetaInfo.Name))
                            {
                                return;
                            }

                            m_CommonValue = value;
                        }
                        else
                        {
                            // Reached when the type converter returns null for the value.
                            Error = "Invalid property value.";
                            return;
                        }


                        try
                        {
                            // Validation has already passed here, so the editor refresh and
                            // callback run only for values that were stored.
                            OnValueChangedCallback(instance.Instance, instance.MetaInfo.Name, canResetValue ? oldValue : null, value);
                        }
                        catch (Exception ex)
                        {
                            Error = ex.Message;
                            return;
                        }

                    }
                    catch (Exception exMain)
                    {
                        Error = exMain.Message;
                        return;
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early returns, so the
                        // restriction badge follows each attempted write.
                        Restriction = GetEffectiveRestriction();
                    }
                }

                // Only reached when every object was written, validated and reported without
                // error.
                IsMultipleValues = false;
            }
        }

        public ImageSource ChangedImage
        {
            get
            {
                // Error and warning icons appear only when some object holds a non-default value.
                // Otherwise the order is link icon, then changed icon, then unchanged icon. An
                // invalid but unmodified property therefore shows no error icon.
                if (this.CanResetValue)
                {
                    if (IsInvalid)
                    {
                        // Each icon is loaded once into its static field on first use and then
                        // shared by all rows.
                        return s_ChangedErrorImage ??
                               (s_ChangedErrorImage =
                                ResourceHelper.LoadImage("lookChangedErrorImage", "lookUnknownImage"));
                    }
                    else if (Restriction == Restrictions.Deprecated || Restriction == Restrictions.DeprecatedValue ||
                             Restriction == Restrictions.NotYetImplemented ||
                             Restriction == Restrictions.NotYetImplementedValue ||
                             Restriction == Restrictions.ClassicSkinOnly ||
                             Restriction == Restrictions.ClassicSkinOnlyValue ||
                             Restriction == Restrictions.MaterialSkinOnly ||
                             Restriction == Restrictions.MaterialSkinOnlyValue)
                    {
                        return s_ChangedWarningImage ??
                               (s_ChangedWarningImage =
                                ResourceHelper.LoadImage("lookChangedWarningImage", "lookUnknownImage"));
                    }
                }

                if (LinkedProperty != null)
                {
                    return s_LinkedImage ??
                           (s_LinkedImage = ResourceHelper.LoadImage("lookLinkImage", "lookUnknownImage"));
                }
                else if (CanResetValue)
                {
                    return s_ChangedImage ??
                           (s_ChangedImage = ResourceHelper.LoadImage("lookChangedImage", "lookUnknownImage"));
                }

                return s_UnchangedImage ??
                       (s_UnchangedImage = ResourceHelper.LoadImage("lookUnchangedImage", "lookUnknownImage"));
            }
        }

        public string ToolTip
        {
            get
            {
                // For example, a restricted property gives "DisplayName (restriction text)", and
                // an unrestricted one gives just the display name.
                var sb = new System.Text.StringBuilder(DisplayName);

                if (Restriction != Restrictions.None)
                {
                    sb.Append(" (");
                    sb.Append(RestrictionDescription);
                    sb.Append(")");
                }

                return sb.ToString();
            }
        }

        Restrictions m_Restrictions;

        public Restrictions Restriction
        {
            get => m_Restrictions;
            // The setter also notifies everything computed from Restriction, so the tooltip,
            // description, invalid state and icon update together.
            private set => SetProperty(ref m_Restrictions, value, nameof(Restriction),
                                       nameof(RestrictionDescription), nameof(ToolTip), nameof(IsInvalid),
                                       nameof(this.ChangedImage));
        }

        /// <summary>
        /// The first matching rule wins. The order is: attributes on the first object's type (for
        /// IField objects), the property's own deprecated/obsolete/not-implemented flags, its
        /// supported skins, the attributes on the current enum value, and finally the supported
        /// product.
        /// </summary>
        private Restrictions GetEffectiveRestriction()
        {
            // properties of type IField have mixed states, we need to consider them as well
            if (m_Instances.Count > 0 && m_Instances[0].Instance is IField field)
            {
                var objectMetaInfo = field.ObjectMetaInfo;
                // Only attributes declared directly on the object type count, because inherit is
                // false.
                if (objectMetaInfo.ObjectType.GetCustomAttributes(typeof(NewlookDeprecatedAttribute), false).Length != 0)
                {
                    return Restrictions.Deprecated;
                }

                if (objectMetaInfo.ObjectType.GetCustomAttributes(typeof(NewlookObsoleteAttribute), false).Length != 0)
                {
                    return Restrictions.Obsolete;
                }
            }

            if (m_PropertyMetaInfo.IsDeprecated)
            {
                return Restrictions.Deprecated;
            }

            if (m_PropertyMetaInfo.IsObsolete)
            {
                return Restrictions.Obsolete;
            }

            if (m_PropertyMetaInfo.Attributes[typeof(NewlookNotYetImplementedAttribute)] is NewlookNotYetImplementedAttribute)
            {
                return Restrictions.NotYetImplemented;
            }

            var ssa = m_PropertyMetaInfo.Attributes[typeof(SupportedSkinAttribute)] as SupportedSkinAttribute;
            if (ssa != null)
            {
                // A property that does not support the active skin is labelled with the other
                // skin. For example, in the classic skin a property lacking classic support
                // becomes MaterialSkinOnly.
                if (SkinHelper.IsClassic && !ssa.IsClassicSupported)
                {
                    return Restrictions.MaterialSkinOnly;
                }

                if (SkinHelper.IsMaterial && !ssa.IsMaterialSupported)
                {
                    return Restrictions.ClassicSkinOnly;
                }
            }

            if (m_PropertyMetaInfo.PropertyType.IsEnum)
            {
                try
                {
                    string valueName = null;
                    // Reading Value here can query the objects, run validation and fill the cache.
                    // Mixed values give null, so no value-level restriction applies.
                    var value = this.Value;
                    if (value is string str && string.IsNullOrWhiteSpace(str))
                    {
                        value = null;
                    }

                    if (value != null)
                    {
                        // Enum.GetName returns null for a value with no named member, such as a
                        // combination of flags. A value that is not of the enum type, such as the
                        // "<Error>" placeholder, makes it throw; the catch below swallows that.
                        valueName = Enum.GetName(m_PropertyMetaInfo.PropertyType, value);
                    }

                    if (valueName != null)
                    {
                        var fi = m_PropertyMetaInfo.PropertyType.GetField(valueName);

                        if (((NewlookDeprecatedAttribute[])fi.GetCustomAttributes(typeof(NewlookDeprecatedAttribute), false)).Length != 0)
                        {
                            return Restrictions.DeprecatedValue;
                        }

                        if (((NewlookObsoleteAttribute[])fi.GetCustomAttributes(typeof(NewlookObsoleteAttribute), false)).Length != 0)
                        {
                            return Restrictions.ObsoleteValue;
                        }

                        if (((NewlookNotYetImplementedAttribute[])fi.GetCustomAttributes(typeof(NewlookNotYetImplementedAttribute), false)).Length != 0)
                        {
                            return Restrictions.NotYetImplementedValue;
                        }

                        // Only the first SupportedSkinAttribute on the enum member is consulted.
                        var ssaList = (SupportedSkinAttribute[])fi.GetCustomAttributes(typeof(SupportedSkinAttribute), false);
                        if (ssaList.Length != 0)
                        {
                            if (SkinHelper.IsClassic && !ssaList[0].IsClassicSupported)
                            {
                                return Restrictions.MaterialSkinOnlyValue;
                            }

                            if (SkinHelper.IsMaterial && !ssaList[0].IsMaterialSupported)
                            {
                                return Restrictions.ClassicSkinOnlyValue;
                            }
                        }
                    }
                }
                catch
                {
                    // invalid or unnamed or something like that
                }
            }

            var supportedProduct = SupportedProduct.None;
            // the property is looked at first, the declaring type only when the property defines nothing

            if (m_PropertyMetaInfo.Attributes[typeof(SupportedProductAttribute)] is SupportedProductAttribute supportedProductAttribute)
            {
                supportedProduct = supportedProductAttribute.Product;
            }
            else
            {
                var supportedType = m_PropertyMetaInfo.ComponentType.GetCustomAttributes(typeof(SupportedProductAttribute), false);
                if (supportedType.Length != 0)
                {
                    supportedProduct = ((SupportedProductAttribute)supportedType[0]).Product;
                }
            }

            // Only Client and Server map to a restriction; any other product, including None,
            // gives no restriction.
            switch (supportedProduct)
            {

                case SupportedProduct.Client:
                    return Restrictions.ClientOnly;

                case SupportedProduct.Server:
                    return Restrictions.ServerOnly;
                default:
                    return Restrictions.None;
            }
        }

        public string RestrictionDescription
        {
            get
            {
                // Deprecated and NotYetImplemented get a different text when some object holds a
                // non-default value; the others have a fixed text. Restrictions.None falls through
                // to an empty string.
                switch (Restriction)
                {
                    case Restrictions.Deprecated:
                        return CanResetValue ? Resources.UIStrings.DeprecatedAndModified : Resources.UIStrings.Deprecated;

                    case Restrictions.DeprecatedValue:
                        return Resources.UIStrings.DeprecatedValue;

                    case Restrictions.Obsolete:
                        return Resources.UIStrings.Obsolete;

                    case Restrictions.ObsoleteValue:
                        return Resources.UIStrings.ObsoleteValue;

                    case Restrictions.NotYetImplemented:
                        return CanResetValue ? Resources.UIStrings.NotYetImplementedAndModified : Resources.UIStrings.NotYetImplemented;

                    case Restrictions.NotYetImplementedValue:
                        return Resources.UIStrings.NotYetImplementedValue;

                    case Restrictions.ClientOnly:
                        return Resources.UIStrings.ClientOnly;

                    case Restrictions.ServerOnly:
                        return Resources.UIStrings.ServerOnly;

                    case Restrictions.ClassicSkinOnly:
                        return Resources.UIStrings.ClassicSkinOnly;

                    case Restrictions.ClassicSkinOnlyValue:
                        return Resources.UIStrings.ClassicSkinOnlyValue;

                    case Restrictions.MaterialSkinOnly:
                        return Resources.UIStrings.MaterialSkinOnly;

                    case Restrictions.MaterialSkinOnlyValue:
                        return Resources.UIStrings.MaterialSkinOnlyValue;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// AddInstance runs before the callbacks are assigned, so a Value read during that first
        /// restriction check validates with no callback.
        /// </summary>
        public PropertyItem(PropertyCategory category, object instance, PropertyMetaInfo metaInfo, ValueChangedDelegate valueChangedCallback = null, ValidateDelegate validateCallback = null)
        {
            this.Category = category;
            m_Instances = new List<InstanceDescriptor>();
            m_PropertyMetaInfo = metaInfo;
            AddInstance(instance, metaInfo);
            ValueChangedCallback = valueChangedCallback;
            ValidateCallback = validateCallback;
        }

        ~PropertyItem()
        {
            // With disposing false only the flag is set; descriptors are not touched from the
            // finalizer.
            Dispose(false);
        }

        /// <summary>
        /// The object's own metadata is kept in its descriptor for reads and writes, while the row
        /// keeps the metadata it was created with.
        /// </summary>
        public void AddInstance(object instance, PropertyMetaInfo metaInfo)
        {
            // Runs whenever the object reports a change to this property, or to all properties. It
            // clears the cache so the next Value read re-merges, then notifies bindings and
            // recomputes the restriction.
            var id = new InstanceDescriptor(instance, metaInfo, arg => {
                m_CommonValue = null;
                OnPropertyChanged(nameof(this.Value));
                OnPropertyChanged(nameof(this.ChangedImage));
                Restriction = GetEffectiveRestriction();
            });

            m_Instances.Add(id);
            // Clearing the cache makes the next read merge in the new object.
            m_CommonValue = null;
            Restriction = GetEffectiveRestriction();
        }

        /// <summary>
        /// True when any merged object holds a non-default value.
        /// </summary>
        public bool CanResetValue => m_Instances.Any(id => id.CanResetValue);

        public void ResetValue()
        {
            // Only objects holding a non-default value are reset; the Where filter is evaluated
            // lazily as the loop runs.
            var instancesToReset = m_Instances.Where(instance => instance.CanResetValue);
            foreach (var instance in instancesToReset)
            {
                object oldValue = null;

                try
                {
                    // If the getter throws, the reset goes ahead and null is reported as the
                    // previous value.
                    oldValue = instance.MetaInfo.GetValue(instance.Instance);
                }
                catch (Exception)
                {
                    // NOP
                }

                instance.ResetValue();
                m_CommonValue = null;
                // The callback receives null in the old-value position and the pre-reset value in
                // the new-value position, with its final flag set to true.
                OnResetValueChangedCallback(instance.Instance, instance.MetaInfo.Name, oldValue);
            }
        }

        /// <summary>
        /// Drops the cache and notifies bindings so the next read re-queries the objects, then
        /// clears any error shown on the row.
        /// </summary>
        public void RestoreValueFromObject()
        {
            m_CommonValue = null;
            OnPropertyChanged(nameof(Value));
            Error = string.Empty;
        }

        public int CompareTo(object obj)
        {
            var otherItem = obj as PropertyItem;
            if (otherItem == null)
            {
                // Anything that is not a PropertyItem, including null, sorts before this row.
                return 1;
            }

            // Ordinal comparison is case-sensitive, so "Zoom" sorts before "alpha".
            return string.Compare(this.DisplayName, otherItem.DisplayName, StringComparison.Ordinal);
        }

        protected virtual void OnValueChangedCallback(object instance, string propertyName, object oldValue, object newValue)
        {
            // Reading PropertyEditor creates the editor if needed and throws if its type cannot be
            // found; inside the Value setter that exception ends up in Error.
            this.PropertyEditor?.RefreshValue();
            ValueChangedCallback?.Invoke(instance, propertyName, oldValue, newValue, false);
        }

        protected virtual void OnResetValueChangedCallback(object instance, string propertyName, object oldValue)
        {
            this.PropertyEditor?.RefreshValue();
            ValueChangedCallback?.Invoke(instance, propertyName, default, oldValue, true);
        }

        /// <summary>
        /// The callback reports a problem by filling eventArgs.Error. A successful check clears
        /// Error, so a valid value removes an earlier message.
        /// </summary>
        bool Validate(object instance, string propertyName)
        {
            var eventArgs = new ValidateEventArgs(instance, propertyName);
            ValidateCallback?.Invoke(instance, eventArgs);

            if (!string.IsNullOrEmpty(eventArgs.Error))
            {
                Error = eventArgs.Error;
                return false;
            }

            Error = string.Empty;
            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Gets a value indicating whether the object is disposed.
        /// </summary>
        protected bool Disposed { get; private set; }

        /// <summary>
        /// Called by dispose and finalize methods to keep the logic in one place.
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // The non-short-circuit & gives the same result as && here. Descriptors are detached
            // only on an explicit Dispose, and the flag is set either way.
            if (!Disposed & disposing)
            {
                foreach (var instance in m_Instances)
                {
                    instance.Dispose();
                }
            }

            Disposed = true;
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region InstanceDescriptor Class

        /// <summary>
        /// Binds one object to its property metadata, tracks whether that object holds a
        /// non-default value, and reports the object's changes to the owning row through
        /// InstanceModifiedAction.
        /// </summary>
        class InstanceDescriptor
        {
            private bool m_Disposed;

            public object Instance { get; }

            public PropertyMetaInfo MetaInfo { get; }

            private Action<InstanceDescriptor> InstanceModifiedAction { get; }

            public bool CanResetValue { get; private set; }

            public InstanceDescriptor(object instance, PropertyMetaInfo metaInfo, Action<InstanceDescriptor> instanceModifiedAction)
            {
                this.Instance = instance;
                this.MetaInfo = metaInfo;
                this.InstanceModifiedAction = instanceModifiedAction;

                // Computed before subscribing, so CanResetValue is valid from construction.
                CheckCanResetValue();

                if (instance is INotifyPropertyChanged propertyChanged)
                {
                    propertyChanged.PropertyChanged += OnInstancePropertyChanged;
                }
            }

            /// <summary>
            /// The metadata's converter is preferred; otherwise the standard converter for the
            /// property type is used.
            /// </summary>
            private TypeConverter TypeConverter => this.MetaInfo.Converter ?? TypeDescriptor.GetConverter(this.MetaInfo.PropertyType);

            /// <summary>
            /// Used for the old-value snapshot in the Value setter; a failing getter yields the
            /// same "&lt;Error&gt;" placeholder the Value getter uses.
            /// </summary>
            public object GetValueNoThrow()
            {
                try
                {
                    return this.MetaInfo.GetValue(this.Instance);
                }
                catch (Exception)
                {
                    // NOP
                    return "<Error>";
                }
            }

            public bool TrySetValue(ref object value)
            {
                // On success value is replaced with what was stored. The return is false when
                // conversion yields null; exceptions from the getter, setter or converter
                // propagate to the caller.
                var propertyType = this.MetaInfo.PropertyType;

                // direct assignment of a value of the correct type to an object property
                if (propertyType == typeof(object) | (value == null && propertyType.IsClass) || (value != null && propertyType.IsInstanceOfType(value)))
                {
                    this.MetaInfo.SetValue(this.Instance, value);
                    // The stored value is read back, since the setter may have normalised it.
                    value = this.MetaInfo.GetValue(this.Instance);
                }
                else
                {
                    // Example: the string "42" for an int property is not an int instance, so the
                    // converter turns it into 42, which is then stored and returned through value.
                    var result = TypeConverter.ConvertFrom(value);
                    if (result != null)
                    {
                        this.MetaInfo.SetValue(this.Instance, result);
                        value = result;
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            public void ResetValue()
            {
                if (!this.CanResetValue)
                {
                    return;
                }

                // Objects with IObjectAccessor are reset by their numeric property code, cast to
                // ushort; all others go through the metadata's ResetValue.
                if (this.Instance is IObjectAccessor sco)
                {
                    sco.ResetPropertyValue((ushort)MetaInfo.PropertyCode);
                }
                else
                {
                    MetaInfo.ResetValue(Instance);
                }
            }

            void OnInstancePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
            {
                // A null or empty property name, the usual signal that every property changed, is
                // handled like a change to this property.
                if (!string.IsNullOrEmpty(eventArgs.PropertyName) && eventArgs.PropertyName != MetaInfo.Name)
                {
                    return;
                }

                CheckCanResetValue();
                InstanceModifiedAction.Invoke(this);
            }

            /// <summary>
            /// Read-only properties are never resettable. IObjectAccessor objects count as modified
            /// when they hold a value for the property code; other objects ask the metadata.
            /// </summary>
            void CheckCanResetValue()
            {
                if (this.MetaInfo.IsReadOnly)
                {
                    this.CanResetValue = false;
                }
                else
                {
                    // special handling for objects with IObjectAccessor interface
                    if (this.Instance is IObjectAccessor sco)
                    {
                        this.CanResetValue = sco.HasPropertyValue((ushort)this.MetaInfo.PropertyCode);
                    }
                    else
                    {
                        this.CanResetValue = this.MetaInfo.CanResetValue(this.Instance);
                    }
                }
            }

            void Dispose(bool disposing)
            {
                if (!m_Disposed & disposing)
                {
                    if (this.Instance is INotifyPropertyChanged propertyChanged)
                    {
                        // Detaches the handler added in the constructor so the object no longer
                        // calls back into this row.
                        propertyChanged.PropertyChanged -= OnInstancePropertyChanged;
                    }
                }

                m_Disposed = true;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
