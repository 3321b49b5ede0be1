/*
 * Opens a resource embedded in an assembly by a name relative to the assembly's file name, and can
 * also read that resource whole as text.
 */
using System;
using System.IO;
using System.Reflection;

namespace ixrinia.SmartFrame
{
    public static class EmbeddedResourceHelper
    {
        /// <summary>
        /// Finds the resource stream.
        /// </summary>
        /// <param name="resourceAssembly">The resource assembly.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public static Stream FindResourceStream(Assembly resourceAssembly, string resourceName)
        {
            var assemblyName = Path.GetFileNameWithoutExtension(resourceAssembly.ManifestModule.Name);
            // The manifest module name without its extension is put in front, so Foo.dll with
            // Scripts.a.js looks up Foo.Scripts.a.js; a missing resource throws ArgumentException
            // instead of returning null.
            var resourcePath = string.Join(".", assemblyName, resourceName);
            var stream = resourceAssembly.GetManifestResourceStream(resourcePath);
            if (stream is null)
                throw new ArgumentException($"The resource '{resourcePath}' either does not exist or its 'BuildAction' property is not set to 'Embedded Resource'.", nameof(resourceName));

            return stream;
        }

        public static string ReadResourceStream(Assembly resourceAssembly, string resourceName)
        {
            // The caller gets the full text, and both the stream and the reader are disposed
            // before returning.
            using (var fileStream = FindResourceStream(resourceAssembly, resourceName))
            using (var streamReader = new System.IO.StreamReader(fileStream))
                return streamReader.ReadToEnd();
        }
    }
}
