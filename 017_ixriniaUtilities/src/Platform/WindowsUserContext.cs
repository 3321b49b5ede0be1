using System.Security.Principal;

namespace ixrinia.Utilities.Platform
{
	using System;

	public class WindowsUserContext : IUserContext
	{
        public string Name
        {
            get
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                if(windowsIdentity == null)
                {
                    //basically you shouldn't ever reach this point
                    return null;
                }
                // Strips a "DOMAIN\" prefix; when there is no backslash, LastIndexOf returns -1
                // and the whole name is kept.
                return windowsIdentity.Name.Substring(windowsIdentity.Name.LastIndexOf('\\') + 1);
            }
        }
	}
}
