using System;
using System.Resources;
using ixrinia.Resources;

namespace ixrinia.Utilities
{
    public partial class StringResource
    {
        /// <summary>
        /// The text of a resource id (a member of Strings, RuntimeErrors, ...). The text is the
        /// ResourceStrings entry named like the id, else the UIStrings entry, else
        /// <paramref name="defaultText"/>.
        /// </summary>
        public static string Load<TResourceEnumType>(TResourceEnumType resourceId, string defaultText) where TResourceEnumType : IConvertible
        {
            var name = resourceId?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return defaultText;
            }

            try
            {
                return ResourceStrings.ResourceManager.GetString(name, ResourceStrings.Culture)
                       ?? UIStrings.ResourceManager.GetString(name, UIStrings.Culture)
                       ?? defaultText;
            }
            catch (MissingManifestResourceException)
            {
                return defaultText;
            }
        }
    }
}
