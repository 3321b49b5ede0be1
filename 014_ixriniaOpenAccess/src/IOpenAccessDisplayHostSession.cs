/*
 * A display host session that also exposes its OpenAccess job and can send a screen with a key.
 */
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.OpenAccess;

public interface IOpenAccessDisplayHostSession :
  IDisplayHostSession
{
  /// <summary>
  /// Gets the OpenAccess job.
  /// </summary>
  IOpenAccessJob OpenAccessJob { get; }

  bool SendInput(HostScreen hostScreen, VirtualKey hostKey);
}
