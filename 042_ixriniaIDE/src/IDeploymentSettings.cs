namespace ixrinia.IDE
{
    /// <summary>
    /// Interface for the deployment settings
    /// </summary>
    public interface IDeploymentSettings
    {
        /// <summary>
        /// Gets or sets the path for the package output folder
        /// </summary>
        /// <value>The package output folder.</value>
        string PackageOutputFolder { get; set; }
    }
}
