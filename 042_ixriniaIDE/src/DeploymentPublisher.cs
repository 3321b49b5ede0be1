using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Platform;
using NuGet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ixrinia.IDE
{
    public class DeploymentPublisher : IDeploymentPublisher
    {
        #region PackageBuilderWrapper

        /// <summary>
        /// NuGet package publish implementation
        /// </summary>
        public class PackageBuilderWrapper : IPackageBuilder
        {
            /// <summary>
            /// Each wrapper holds one NuGet PackageBuilder per package; a fresh builder is
            /// started after each save, so repeated publishes do not share content.
            /// </summary>
            private PackageBuilder InternalPackageBuilder { get; set; } = new PackageBuilder();

            /// <summary>
            /// Apply package metadata
            /// </summary>
            public void Populate(ManifestMetadata manifestMetaData)
            {
                InternalPackageBuilder.Populate(manifestMetaData);
            }

            /// <summary>
            /// Publish the NuGet package
            ///  from a given relative path and set of files
            /// </summary>
            public void PopulateFiles(string path, IEnumerable<ManifestFile> manifestFiles)
            {
                InternalPackageBuilder.PopulateFiles(path, manifestFiles);
            }

            /// <summary>
            /// Save the on disk
            /// </summary>
            public void Save(Stream stream)
            {
                InternalPackageBuilder.Save(stream);
                InternalPackageBuilder = new PackageBuilder();
            }
        }
        #endregion

        #region Properties

        private IPackageBuilder PackageBuilder { get; }

        private IFileHelper FileHelper { get; }

        private IUserContext UserContext { get; }

        /// <summary>
        /// The installed-app path is used when it can be found in the registry; otherwise the
        /// application base path is the fallback.
        /// </summary>
        public static string InstallFolderDefault
        {
            get
            {
                var registry = new Registry();
                if (DataPathResolver.TryGetInstallAppPath(registry, out var path))
                {
                    return path;
                }
                else
                {
                    return Utilities.AppPathResolver.BasePath;
                }
            }
        }

        public string InstallFolder { get; set; } = InstallFolderDefault;

        public string SourceFolder { get; set; } = DataPathResolver.BasePath;

        /// <summary>
        /// Note: Why embedded resource and not a PCL option, the PCL client load does not filter out the Publisher dll and some of its dependencies
        /// Dependencies
        /// - Nuget.core (20nk)
        /// </summary>
        private static IEnumerable<string> GetDeploymentFilesFromResource()
        {
            //get stream of file names from embedded resource
            var currentAssembly = typeof(DeploymentPublisher).Assembly;
            // The resource name is built from the module file name, which assumes it matches the
            // default namespace, e.g. "ixrinia.IDE.Resources.DeploymentFiles.txt".
            var defaultNamespace = Path.GetFileNameWithoutExtension(currentAssembly.ManifestModule.Name);
            var resourceName = string.Join(".", defaultNamespace, "Resources", "DeploymentFiles.txt");
            var stream = currentAssembly.GetManifestResourceStream(resourceName);

            if (stream == null)
            {
                Console.WriteLine(string.Format("The resource '{0}' either does not exist or its 'BuildAction' property is not set to 'Embedded Resource'.", resourceName));
                throw new InvalidOperationException(String.Format("Resource '{0}' could not be loaded from assembly '{1}'.", resourceName, currentAssembly.FullName));
            }

            using (var reader = new StreamReader(stream))
            {
                // This iterator runs lazily, so a missing resource throws only when the list is
                // first enumerated.
                while (!reader.EndOfStream)
                {
                    // skip comments (//) and blank lines
                    var line = reader.ReadLine();

                    if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("//"))
                    {
                        yield return line;
                    }
                }
            }
        }

        /// <summary>
        /// Collection of required shared files for distribution
        /// </summary>
        public static IEnumerable<string> DeploymentFiles { get; } = GetDeploymentFilesFromResource();

        #endregion

        #region Constructors

        public DeploymentPublisher(IPackageBuilder builder, IFileHelper fileHelper, IUserContext userContext)
        {
            PackageBuilder = builder ?? throw new ArgumentNullException(nameof(builder));
            FileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create the metadata, collect all the required files
        /// </summary>
        public void Publish(DeploymentPackage package, string outputFolder)
        {
            var manifest = new ManifestMetadata
            {
                Authors = UserContext.Name,
                Version = package.Version,
                Id = package.Name,
                Description = package.Description
            };

            var applicationFiles = package.Files.Select(pair => new ManifestFile
            {
                Source = Path.Combine(pair.RootPath, pair.Filename),
                Target = Path.Combine(@"lib\net45", Path.GetDirectoryName(pair.Filename))
            });

            var sharedFiles = DeploymentFiles.Select(value => new ManifestFile
            {
                Source = ResolvePackageSourcePath(InstallFolder, value),
                Target = ResolvePackageTargetPath(value)
            });

            PackageBuilder.Populate(manifest);
            PackageBuilder.PopulateFiles(SourceFolder, applicationFiles);
            // Shared files are added after the application files into the same builder, both
            // resolved against SourceFolder.
            PackageBuilder.PopulateFiles(SourceFolder, sharedFiles);

            // FileMode.Create overwrites an existing package of the same name.
            using (var stream = FileHelper.Open(Path.Combine(outputFolder, package.Name + ".nupkg"), FileMode.Create))
            {
                PackageBuilder.Save(stream);
            }
        }

        /// <summary>
        /// Resolve a relative folder with respect to a root path
        /// </summary>
        public static string ResolvePackageSourcePath(string installFolder, string path)
        {
            // Relative entries are resolved against the install folder; rooted entries are used as
            // is.
            if (!Path.IsPathRooted(path))
            {
                // base folder + relative path
                return Path.Combine(installFolder, path);
            }

            return path;
        }

        /// <summary>
        /// Resolve a path to any relative folder
        /// </summary>
        public static string ResolvePackageTargetPath(string path)
        {
            // Relative entries keep their folder, so "x\y.dll" goes into lib\net45\x. Rooted
            // entries go flat into lib\net45 under their file name only.
            if (!Path.IsPathRooted(path))
            {
                return Path.Combine(@"lib\net45", Path.GetDirectoryName(path));
            }

            return Path.Combine(@"lib\net45", Path.GetFileName(path));
        }

        #endregion
    }
}
