using System.Collections.Generic;
using System.IO;
using NuGet;

namespace ixrinia.IDE
{
    /// <summary>
    /// Wraps building a NuGet package: file and manifest details are supplied through PopulateFiles
    /// and Populate, and then Save writes the package to a stream.
    /// </summary>
    public interface IPackageBuilder
    {
        /// <summary>
        /// Populate the file information within the package builder.
        /// </summary>
        /// <param name="path">The base path.</param>
        /// <param name="manifestFiles">The manifest file list to process.</param>
        void PopulateFiles(string path, IEnumerable<ManifestFile> manifestFiles);
        
        /// <summary>
        /// Populate the manifest metadata within the package builder.
        /// </summary>
        /// <param name="manifestMetaData">Metadata for the manifest.</param>
        void Populate(ManifestMetadata manifestMetaData);
        
        /// <summary>
        /// Saves the nuget package.
        /// </summary>
        /// <param name="stream">The stream the nuget package is written to.</param>
        void Save(Stream stream);
    }
}
