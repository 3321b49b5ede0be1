namespace ixrinia.OpenAccess;

/// <summary>
/// Loads grid rows one page at a time. The requests are fire-and-forget, and the rows arrive later.
/// </summary>
public interface IDataGridSource
{
  // The currently loaded page in zero based index
  int ActivePage { get; set; }
    
  // Gets the currently loaded number of pages.
  int MaxPages { get; }

  // Request a specific page number, do not wait for result
  void Request(int fromRecord);

  // Request a specific page number where the size of the page is specified
  void Request(int fromRecord, int pageSize);
}
