using System;

namespace ixrinia.Images
{
    /// <summary>
    /// this is a dummy class for purpose of having a path to copy files from
    /// </summary>
    public static class DummyImport
    {
        /// <summary>
        /// Call from another project so its build keeps this assembly and copies its files.
        /// </summary>
        public static void CopyThisAssemblyReferencePlease()
        {
            // Does nothing when called.
            Action<Type> touch = _ => { };
            touch(typeof(string));
        }
    }
}
