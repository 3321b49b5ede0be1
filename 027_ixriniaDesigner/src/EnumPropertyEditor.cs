/*
 * Combo box editor that lists the values of the property's enum type. The values are read by
 * reflection from the type's public static fields. Values marked not browsable, or with a disabled
 * feature attribute, are left out. The rest are returned in field order or, when the property item
 * is sorted, by member name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ixrinia.Objects;
namespace ixrinia.Designer
{
    public class EnumPropertyEditor : ComboBoxPropertyEditor
    {
        public EnumPropertyEditor(PropertyItem item) : base(item)
        {
        }

        public override IEnumerable ItemsSource
        {
            get
            {
                Array values = GetVisibleEnumValues(this.PropertyItem.PropertyType);

                return values;
            }
        }
        
        private Array GetVisibleEnumValues(Type type)
        {
            // Get the public static fields.
            FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            List<Object> enumValues = new List<Object>(fieldInfos.Length);

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                // Look for attributes on the field.
                Object[] attribObjs = fieldInfo.GetCustomAttributes(false);
                // Fields with no attributes are always kept; attributes other than Browsable and
                // Feature do not affect the result.
                if (attribObjs.Length != 0)
                {
                    // Check each attribute to see if it is a Browsable.
                    bool enabled = true;

                    foreach (Object attribObj in attribObjs)
                    {
                        // Both checks run on every attribute, and either one alone excludes the
                        // value.
                        if (attribObj is BrowsableAttribute browsable && !browsable.Browsable)
                            enabled = false;

                        if (attribObj is FeatureAttribute feature && !feature.IsEnabled)
                            enabled = false;
                    }

                    // Exclude disabled items
                    if (!enabled)
                        continue;
                }

                // Save this enum.
                enumValues.Add(fieldInfo.GetValue(null));
            }

            // Sort the collection by name:
            if (!PropertyItem.IsSorted)
                return enumValues.ToArray();

            // Sorting uses the member name, not the numeric value; members B = 1 and A = 2 are
            // listed as A, B.
            System.Linq.IOrderedEnumerable<object> sortedEnums = 
                from enumObj in enumValues
                orderby Enum.GetName(type, enumObj) ascending
                select enumObj;

            return sortedEnums.ToArray();
        }
    }
}
