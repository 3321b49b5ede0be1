using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ixrinia.Objects;
using ixrinia.Utilities.COM;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Wraps a live COM instance together with the class ID it was created from, and names dynamic
    /// properties and events so they do not collide with the fixed ActiveXField members.
    /// </summary>
    public class FieldComObject : ComObjectWrapper
    {
        string CLSID { get; }

        public FieldComObject(string clsid, object comObject)
            : base(comObject)
        {
            CLSID = clsid;
        }

        // The COM members join the fixed ActiveXField properties in one meta info.
        protected override Type MetaInfoType => typeof(ActiveXField);

        protected override void BuildObjectMetaInfo(object comObject, ObjectMetaInfo.Builder objectMetaInfoBuilder)
        {
            base.BuildObjectMetaInfo(comObject, objectMetaInfoBuilder);

            // An empty class ID leaves the display name from the base meta info; a non-empty one
            // must parse as a GUID, or the constructor throws FormatException.
            if (!string.IsNullOrEmpty(CLSID)) {
                var guid = new Guid(CLSID);
                objectMetaInfoBuilder.DisplayName = ComHelper.GetUserType(ref guid);
            }
        }

        protected override PropertyMetaInfo CreateEventPropertyMetaInfo(ComMemberInfo member, List<System.Attribute> attributes)
        {
            // A COM event "Click" becomes the string property "OnClick", which holds the handler
            // text in the bag.
            string metaInfoName = "On" + member.Name;

            var predefinedPopertyMetaInfo = ObjectMetaInfoRegistry.Get(typeof(ActiveXField)).Properties.Find(metaInfoName);
            if (predefinedPopertyMetaInfo != null) {
                // Name mangling - see ActiveXField.GetComPropertyValue and ActiveXField.SetComPropertyValue
                // This is done to avoid property name clashes between properties of the windows com object and fixed ActiveXField properties.
                metaInfoName = "AX_" + metaInfoName;
            }

            // Event properties exist only in the property bag and are never forwarded to the COM
            // object.
            return new PropertyMetaInfo(metaInfoName, typeof(string), attributes.ToArray(),
                ActiveXField.GetPropertyBagValue, ActiveXField.SetPropertyBagValue);
        }

        protected override PropertyMetaInfo CreatePropertiesPropertyMetaInfo(ComMemberInfo member, List<System.Attribute> attributes)
        {
            string metaInfoName = member.Name;
            // A COM property whose name matches a fixed member, for example "TabStop", is exposed
            // as "AX_TabStop".
            var predefinedPopertyMetaInfo = ObjectMetaInfoRegistry.Get(typeof(ActiveXField)).Properties.Find(member.Name);
            if (predefinedPopertyMetaInfo != null) {
                // Name mangling - see ActiveXField.GetComPropertyValue and ActiveXField.SetComPropertyValue
                // This is done to avoid property name clashes between properties of the windows com object and fixed ActiveXField properties.
                metaInfoName = "AX_" + metaInfoName;
            }

            // Reads and writes of these properties go to the live COM object through ActiveXField.
            return new PropertyMetaInfo(metaInfoName, member.Type, attributes.ToArray(),
                ActiveXField.GetComPropertyValue, ActiveXField.SetComPropertyValue);
        }
    }
}
