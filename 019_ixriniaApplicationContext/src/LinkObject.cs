/*
 * Describes a link object with read-only source, topic and ANSI-flag properties, each tagged with
 * a property code and a default of empty string or false.
 */
using System.ComponentModel;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Link)]
    public class LinkObject
    {
        [PropertyCode(LinkObjectPropertyCodes.SOURCE)]
        [ReadOnly(true)]
        [DefaultValue("")]
        public string Source { get; private set; }

        [PropertyCode(LinkObjectPropertyCodes.TOPIC)]
        [ReadOnly(true)]
        [DefaultValue("")]
        public string Topic { get; private set; }
        
        [PropertyCode(LinkObjectPropertyCodes.ANSI)]
        [ReadOnly(true)]
        [DefaultValue(false)]
        public bool Ansi { get; private set; }
    }
}
