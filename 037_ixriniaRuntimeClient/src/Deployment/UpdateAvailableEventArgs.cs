/*
 * Event data that carries a version string, fixed when the instance is constructed.
 */
using System;

namespace ixrinia.RuntimeClient.Deployment
{
   public class UpdateAvailableEventArgs : EventArgs
   {
      public string NewVersion { get; private set; }

      public UpdateAvailableEventArgs(string newVersion) { NewVersion = newVersion; }
   }
}
