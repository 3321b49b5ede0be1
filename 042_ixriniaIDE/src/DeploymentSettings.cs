/*
 * Holds the package output folder and the package list, defaulting the folder to
 * Newlook\Deployment Packages under the common documents directory, and validates both into one
 * error dictionary that ValidationOccurred listeners receive.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace ixrinia.IDE
{
    public class DeploymentSettings : IDeploymentSettings, IDataValidator
    {
        public string PackageOutputFolder { get; set; }

        public static string DefaultPackageOutputFolder
        {
            get
            {
                // Default path: <public documents>\Newlook\Deployment Packages
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                path = System.IO.Path.Combine(path, "Newlook");
                path = System.IO.Path.Combine(path, "Deployment Packages");
                return path;
            }
        }

        public List<DeploymentPackage> Packages { get; }

        public IDictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        public DeploymentSettings()
        {
            PackageOutputFolder = DefaultPackageOutputFolder;
            Packages = new List<DeploymentPackage>();
        }

        public event EventHandler<ValidationArgs> ValidationOccurred;

        public virtual bool Validate()
        {
            // Errors are rebuilt from scratch on each call, so entries from an earlier run do not
            // survive.
            Errors.Clear();
            if (string.IsNullOrWhiteSpace(PackageOutputFolder))
            {
                Errors["PackageOutputFolder"] = UIStrings.OutputFolderIsMandatory;
            }

            foreach (var package in Packages)
            {
                // Every package is validated even after one fails, and each package's errors come
                // from its own Validate call.
                if (!package.Validate())
                {
                    var pkgErrors = package.Errors;
                    foreach (var pair in pkgErrors)
                    {
                        // All package errors share the key Packages, so each one overwrites the
                        // last; two failing packages leave only the second one's final error.
                        Errors["Packages"] = pair.Value;
                    }
                }
            };

            // Trigger event
            var handler = ValidationOccurred;
            handler?.Invoke(this, new ValidationArgs(Errors));

            // Validity is judged by the collected errors, not by the package results directly.
            return Errors.Count == 0;
        }
    }
}
