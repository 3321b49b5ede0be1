using System.Runtime.InteropServices;

namespace ixrinia.RuntimeClient.Deployment
{
	public partial class DeploymentClientHandler
	{
		/// <summary>
		/// The Windows shell link object (CLSID_ShellLink); it implements IShellLink and IPersistFile.
		/// </summary>
		[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
		internal class ShellLink
		{
		}
	}
}
