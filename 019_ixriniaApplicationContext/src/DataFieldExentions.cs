/*
 * Reads a Field's data-source and data-field binding properties through
 * ObjectMetaInfo.TryGetProperty. A value that is missing, not a string or empty counts as no
 * binding.
 */
using System;
using ixrinia.Objects;
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    // This class gathers extension methods for Newlook fields object model..
    internal static class DataFieldExentions
    {
        /// <summary>
        /// Determines whether a particular DataField is bound to a named DataSource.
        /// </summary>
        public static bool HasMatchingDataSource(this Field field, string dataSourceName)
        {
            object dataSourceValue;

            // A field with no DATASOURCE property at all counts as unbound; no error is raised.
            if(!ObjectMetaInfo.TryGetProperty(field, FieldPropertyCodes.DATASOURCE, out dataSourceValue))
            {
                return false;
            }

            if(!typeof(String).IsInstanceOfType(dataSourceValue) || String.IsNullOrEmpty((string)dataSourceValue))
            {
                return false;
            }

            // Case is ignored, so a field bound to "Orders" matches "ORDERS". A null
            // dataSourceName never matches, because the stored value is known to be non-empty
            // here.
            return String.Compare(dataSourceName, (string)dataSourceValue, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static string DataFieldName(this Field field)
        {
            object propertyValue;

            if (!ObjectMetaInfo.TryGetProperty(field, FieldPropertyCodes.DATAFIELD, out propertyValue))
            {
                return null;
            }

            // Returns null, never an empty string, when DATAFIELD is missing, not a string or
            // empty, so callers need only a null check.
            if (!typeof(String).IsInstanceOfType(propertyValue) || String.IsNullOrEmpty((string)propertyValue))
            {
                return null;
            }

            return (string)propertyValue;
        }
    }
}
