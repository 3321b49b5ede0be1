namespace ixrinia.IDE
{
    /// <summary>
    /// Interface for publishing a deployment package
    /// </summary>
    public interface IDeploymentPublisher
    {
        /// <summary>
        /// Writes the given package into outputFolder.
        /// </summary>
        void Publish(DeploymentPackage package, string outputFolder);
    }
}
