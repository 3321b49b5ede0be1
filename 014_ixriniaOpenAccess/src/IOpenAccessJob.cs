/*
 * Contract for an OpenAccess job: identity strings, the connection and region it uses, and the
 * current JobData. Screens are fetched with GetScreenAsync and sent back with PostScreen, and
 * commands go through PostCommand. Completion is raised through PostScreenFinished and
 * PostCommandFinished, and failures through OpenAccessError.
 */
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.OpenAccess;

public interface IOpenAccessJob
{
  JobData CurrentJobData { get; }

  Connection Connection { get; set; }

  RegionInfo RegionInfo { get; set; }

  string JobNumber { get; }

  string JobName { get; }

  string JobUser { get; }

  string SystemName { get; }

  string Version { get; }

  bool CheckForMarkerScreen(HostScreenData screenData, out bool isNewMarkerScreen);

  void ClearJobData();

  void ExitOpenAccessMode(bool mode);

  Task<JobData> GetScreenAsync(CancellationToken cancellationToken);

  void PostCommand(string jobNumber);

  bool PostScreen(HostScreen screen, VirtualKey virtualKey);

  void CancelOutstandingRequests();

  event PostScreenFinishedHandler PostScreenFinished;

  event PostCommandFinishedHandler PostCommandFinished;

  event OpenAccessErrorHandler OpenAccessError;
}
