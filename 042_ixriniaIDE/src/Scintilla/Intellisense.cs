using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ixrinia.Objects;

namespace ixrinia.Scintilla
{
    /// <summary>
    /// The member list of the script editor: the properties and methods of the object an
    /// expression such as "App.Screen" or "Fields(1)" stands for, found through the object
    /// meta-information registry. The first name is an object type's name; each further name is a
    /// property of the type before it.
    /// </summary>
    public static class Intellisense
    {
        /// <summary>
        /// The member names joined with '.', or an empty string when the object is unknown.
        /// </summary>
        public static string AutoComplete(string language, string objectName)
        {
            if (string.IsNullOrWhiteSpace(objectName) || ObjectMetaInfoRegistry.Current == null)
                return string.Empty;
            // Call arguments and indexes do not change the type: "Fields(1).Text" is "Fields.Text".
            string path = Regex.Replace(objectName, @"\([^()]*\)", string.Empty);
            while (path.Contains("("))
                path = Regex.Replace(path, @"\([^()]*\)", string.Empty);
            var names = path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToList();
            if (names.Count == 0)
                return string.Empty;

            ObjectMetaInfo type = FindType(names[0]);
            foreach (var name in names.Skip(1))
            {
                if (type == null)
                    break;
                var property = type.Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                type = property == null ? null : ObjectMetaInfoRegistry.Get(property.PropertyType);
            }
            if (type == null)
                return string.Empty;

            var members = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in type.Properties)
            {
                if (property.IsBrowsable && !property.DesignTimeOnly)
                    members.Add(property.Name);
            }
            foreach (var method in type.Methods)
                members.Add(method.Name);
            return string.Join(".", members);
        }

        private static ObjectMetaInfo FindType(string name)
        {
            return ObjectMetaInfoRegistry.Get(name) ??
                ObjectMetaInfoRegistry.Names.FirstOrDefault(type =>
                    string.Equals(type.ObjectName, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(type.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
